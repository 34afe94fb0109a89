/*
 * Attaches a parameter name string to a property, exposed read-only through ParamName.
 */
using System;

namespace Backend.UserApi.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParamNameAttribute : Attribute
	{
		public string ParamName { get; }

		public ParamNameAttribute(string paramName)
		{
			ParamName = paramName;
		}
	}
}
