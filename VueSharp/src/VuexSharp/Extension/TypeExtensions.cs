/*
 * Reflection helper that finds an assembly's concrete classes built on an open generic type,
 * checking each class's base classes and interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VuexSharp.Extension
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The concrete classes of the assembly that implement or derive from a closed form of the
        /// given open generic type.
        /// </summary>
        public static IEnumerable<Type> GetAllImplementingTypes(this Type openGenericType, Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that loaded are kept and the null entries
                // dropped, so one broken dependency does not hide the rest.
                types = e.Types.Where(t => t != null).ToArray();
            }

            // Only classes that can be instantiated pass: abstract classes and open generic
            // definitions are left out.
            return types.Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition
                && t.GetClosedTypes().Any(c => c.IsGenericType && c.GetGenericTypeDefinition() == openGenericType));
        }

        /// <summary>
        /// Yields the whole base chain up to object, then every interface the type implements,
        /// inherited ones included.
        /// </summary>
        private static IEnumerable<Type> GetClosedTypes(this Type type)
        {
            for (var b = type.BaseType; b != null; b = b.BaseType)
            {
                yield return b;
            }
            foreach (var i in type.GetInterfaces())
            {
                yield return i;
            }
        }
    }
}
