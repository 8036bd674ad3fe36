/*
 * Registers empty Java package tables with the type manager and resolves Java type names to
 * managed types through a mapping array.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

namespace Java.Interop {
	internal class __TypeRegistrations {

		public static void RegisterPackages() {
			TypeManager.RegisterPackages (new string[0], new Converter<string, Type>[0]);
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			// Gives null when no mapping exists; GetType then gives null instead of throwing if
			// the named type cannot load.
			var name  = TypeManager.LookupTypeMapping (mappings, javaType);
			if (name == null)
				return null;
			return Type.GetType (name, throwOnError: false);
		}
	}
}
