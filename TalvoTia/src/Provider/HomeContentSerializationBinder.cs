/*
 * Maps JSON type names to and from the types of one namespace. Serialized type names carry neither
 * namespace nor assembly, and on reading they are resolved by putting the namespace in front.
 */
using System;
using Newtonsoft.Json.Serialization;

namespace TalvoTia.Provider
{
    public class HomeContentSerializationBinder : DefaultSerializationBinder
    {
        private string NamespaceToTypes { get; }

        public HomeContentSerializationBinder(string namespaceToTypes)
        {
            NamespaceToTypes = namespaceToTypes;
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            // With the namespace "TalvoTia.Dto", the type TalvoTia.Dto.Foo is written as "Foo".
            typeName = serializedType.FullName.Replace(NamespaceToTypes, string.Empty).Trim('.');
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType given a name that is not assembly-qualified searches only the current
            // assembly and the core library. It returns null when no type matches.
            return Type.GetType(NamespaceToTypes + "." + typeName);
        }
    }
}
