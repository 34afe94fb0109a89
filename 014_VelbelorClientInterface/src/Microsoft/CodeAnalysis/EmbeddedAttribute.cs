/*
 * Marker attribute; constructing an instance calls ModuleBootstrap.Initialize first.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
		public EmbeddedAttribute()
		{
			Velbelor.Client.Interface.Bootstrap.ModuleBootstrap.Initialize();
		}
	}
}
