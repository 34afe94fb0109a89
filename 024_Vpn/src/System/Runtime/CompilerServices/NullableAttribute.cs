/*
 * Attribute that stores nullability flags as a byte array, allowed once per target and not
 * inherited by derived types.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable CS0169 // The field is never used
#pragma warning disable IDE0051 // Remove unused private members
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// The single-byte form wraps the value in a one-element array, so NullableFlags is always
        /// an array here.
        /// </summary>
        public NullableAttribute(byte e)
        {
            NullableFlags = new byte[] { e };
        }

        /// <summary>
        /// The array form stores the caller's array as given, without copying it.
        /// </summary>
        public NullableAttribute(byte[] e)
        {
            NullableFlags = e;
        }
    }
}
#pragma warning restore IDE0051 // Remove unused private members
#pragma warning restore CS0169 // The field is never used
