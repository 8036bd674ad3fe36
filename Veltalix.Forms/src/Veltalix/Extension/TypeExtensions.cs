using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;

namespace Veltalix.Extension
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True when the object's class derives from a closed form of the open generic class, for
        /// example a HomeComponent from TabComponent&lt;&gt;.
        /// </summary>
        public static bool IsSubclassOfRawGeneric(this object instance, Type openGenericType)
        {
            for (var type = instance?.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == openGenericType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The property of that name, public or not, of the object's class or its bases; null when
        /// there is none.
        /// </summary>
        public static PropertyInfo GetPropertyInfo(this object instance, string propertyName)
        {
            for (var type = instance?.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }

            return null;
        }

        /// <summary>
        /// An empty array for a null sequence.
        /// </summary>
        public static ImmutableArray<T> ToSafeImmutableArray<T>(this IEnumerable<T> items) =>
            items == null ? ImmutableArray<T>.Empty : items.ToImmutableArray();
    }
}
