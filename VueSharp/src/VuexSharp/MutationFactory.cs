using System;

namespace VuexSharp
{
    public interface MutationFactory
    {
        /// <summary>
        /// Returns an instance of the given type, which implements Mutation&lt;,&gt;.
        /// </summary>
        object CreateMutation(Type mutationType);
    }
}
