/*
 * Marker attribute for properties; it carries no data, and its internal constructor limits its use
 * to this assembly.
 */
using System;

namespace Backend.UserApi.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	internal sealed class StringifyIncludedAttribute : Attribute
	{
		internal StringifyIncludedAttribute()
		{
		}
	}
}
