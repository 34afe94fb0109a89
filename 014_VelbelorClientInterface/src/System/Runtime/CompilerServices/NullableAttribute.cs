/*
 * Attribute carrying nullability flag bytes in NullableFlags; both constructors call
 * ModuleBootstrap.Initialize before storing the flags.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableAttribute : Attribute
	{
		public NullableAttribute(byte flag)
		{
			Velbelor.Client.Interface.Bootstrap.ModuleBootstrap.Initialize();
			// A single flag is wrapped in a one-element array, so NullableFlags has the same shape
			// for both constructors.
			NullableFlags = new byte[]
			{
				flag
			};
		}

		public NullableAttribute(byte[] flags)
		{
			Velbelor.Client.Interface.Bootstrap.ModuleBootstrap.Initialize();
			NullableFlags = flags;
		}
	}
}
