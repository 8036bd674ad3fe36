/*
 * Lets code mark assemblies, types and members with a platform name without keeping that mark in
 * the build.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;


namespace System.Runtime.Versioning {
	/// <summary>
	/// Each use is dropped unless a NEVER symbol is defined where it is applied.
	/// </summary>
	[Conditional ("NEVER")]
	[AttributeUsage (
		AttributeTargets.Assembly |
		AttributeTargets.Class |
		AttributeTargets.Constructor |
		AttributeTargets.Event |
		AttributeTargets.Method |
		AttributeTargets.Module |
		AttributeTargets.Property |
		AttributeTargets.Struct,
		AllowMultiple = true,
		Inherited = false)]
	sealed class SupportedOSPlatformAttribute : Attribute {
		public SupportedOSPlatformAttribute (string platformName)
		{
		}
	}
}
