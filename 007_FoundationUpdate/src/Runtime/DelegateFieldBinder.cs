/*
 * Fills each public field of a type, resolved from a metadata token in this assembly's manifest
 * module, with a delegate of that type to a method whose token is the field's token plus a fixed
 * offset. The static constructor captures the module before any binding runs.
 */
using System;
using System.Reflection;

namespace Foundation.Update.Runtime
{
    internal class DelegateFieldBinder
    {
        internal delegate void ObjectAction(
            Object o);

        internal static Module ManifestModule;

        internal static void BindDelegateFields(
            Int32 typemdt)
        {
            Type delegateType = ManifestModule.ResolveType(33554432 + typemdt);
            foreach (FieldInfo field in delegateType.GetFields())
            {
                MethodInfo methodInfo = (MethodInfo)ManifestModule.ResolveMethod(field.MetadataToken + 100663296);
                field.SetValue(null, Delegate.CreateDelegate(delegateType, methodInfo));
            }
        }

        static DelegateFieldBinder()
        {
            ManifestModule = typeof(DelegateFieldBinder).Assembly.ManifestModule;
        }
    }
}
