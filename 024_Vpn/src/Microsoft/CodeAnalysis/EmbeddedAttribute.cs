/*
 * Empty marker attribute with no members, visible only inside this assembly.
 */
using System;

namespace Microsoft.CodeAnalysis
{
#pragma warning disable CS0436
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
