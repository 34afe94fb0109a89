/*
 * Attribute holding one nullability flag byte in Flag; its constructor first calls
 * ModuleBootstrap.Initialize, then stores the flag unchanged.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	internal sealed partial class NullableContextAttribute : Attribute
	{
		public NullableContextAttribute(byte flag)
		{
			Velbelor.Client.Interface.Bootstrap.ModuleBootstrap.Initialize();
			Flag = flag;
		}
	}
}
