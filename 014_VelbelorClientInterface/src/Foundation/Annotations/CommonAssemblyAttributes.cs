/*
 * Declares four internal marker attributes that hold at most one Type and have no behavior. Two
 * are conditional on DEBUG, so uses of them reach the compiled metadata only in builds that define
 * DEBUG.
 */
using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class ForceAssemblyReferenceAttribute : Attribute
    {
        private readonly Type forcedType;

        public ForceAssemblyReferenceAttribute(Type forcedType)
        {
            this.forcedType = forcedType;
            // Touch has an empty body, so this call changes nothing; the constructor's only
            // lasting effect is storing the type.
            Touch(ForcedType);
        }

        public Type ForcedType
        {
            get { return forcedType; }
        }

        internal static void Touch(Type dummy)
        {
        }
    }

    /// <summary>
    /// Uses of this attribute are dropped from compiled code unless DEBUG is defined where it is
    /// applied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("DEBUG")]
    internal sealed class InstanceInitializerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    [Conditional("DEBUG")]
    internal sealed class KeepNamespaceImportAttribute : Attribute
    {
        private readonly Type namespaceType;

        public KeepNamespaceImportAttribute(Type namespaceType)
        {
            this.namespaceType = namespaceType;
        }

        public Type NamespaceType
        {
            get { return namespaceType; }
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
