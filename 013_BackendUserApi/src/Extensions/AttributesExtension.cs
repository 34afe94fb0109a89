using System;
using System.Linq;
using System.Reflection;
using Backend.UserApi.Attributes;

namespace Backend.UserApi.Extensions
{
	internal static class AttributesExtension
	{
		/// <summary>
		/// Lists the public properties marked StringifyIncluded as "Name=value" joined by ", ",
		/// e.g. "AccessToken=abc, Type=wireguard"; null shows as "null".
		/// </summary>
		internal static string AttributesToString(this object o)
		{
			var props = o.GetType().GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(StringifyIncludedAttribute)));
			return string.Join(", ", props.Select(p => p.Name + "=" + (p.GetValue(o)?.ToString() ?? "null")));
		}
	}
}
