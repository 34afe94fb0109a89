/*
 * Reflection helpers on enum values: they produce a lower-case name, or read the text of a
 * [Description] attribute from the enum field named by the value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class EnumExtensions
    {
        internal static string GetLowerName(this Enum enumVal)
        {
            return enumVal.ToString().ToLowerInvariant();
        }

        internal static string GetDescription(this Enum enumVal)
        {
            string description =
                enumVal
                    .GetAttributeOfType<DescriptionAttribute>()?.Description;
            // A missing attribute and an empty description both yield string.Empty, never null.
            return string.IsNullOrEmpty(description) ? string.Empty : description;
        }

        internal static T GetAttributeOfType<T>(this Enum enumVal)
            where T : Attribute
        {
            Type type;
            System.Reflection.MemberInfo[] memInfo;
            object[] attributes;

            try
            {
                type = enumVal.GetType();
                // For a value not defined in the enum, or a flags combination, ToString gives a
                // number or a comma list. GetMember then returns an empty array, memInfo[0]
                // throws, and the catch returns null.
                memInfo = type.GetMember(enumVal.ToString());
                // Passing false means attributes are read only from this field, not from any
                // inherited declaration.
                attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
                return (attributes.Length > 0) ? (T)attributes[0] : default(T);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
