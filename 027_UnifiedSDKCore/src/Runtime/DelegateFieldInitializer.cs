/*
 * Fills static delegate fields at runtime through reflection. A type is resolved from a metadata
 * token. Then each field's own metadata token, shifted by a fixed constant, is resolved to a
 * method, and a delegate bound to that method is stored in the field.
 */
using System;
using System.Reflection;

namespace UnifiedSDK.Core.Runtime
{
    internal class DelegateFieldInitializer
    {
        /// <summary>
        /// Resolved once by the static constructor, so every later call resolves tokens against
        /// this assembly's manifest module.
        /// </summary>
        internal static Module ManifestModule;

        static DelegateFieldInitializer()
        {
            ManifestModule = typeof(DelegateFieldInitializer).Assembly.ManifestModule;
        }

        internal static void InitializeDelegateFields(int typeToken)
        {
            // The argument is a row number; adding the constant turns it into a full TypeDef
            // metadata token.
            Type type = ManifestModule.ResolveType(0x2000000 + typeToken);
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo fieldInfo in fields)
            {
                MethodInfo method = (MethodInfo)ManifestModule.ResolveMethod(fieldInfo.MetadataToken + 0x6000000);
                // Passing null as the target means the fields must be static, and the resolved
                // type is used as the delegate type.
                fieldInfo.SetValue(null, Delegate.CreateDelegate(type, method));
            }
        }

        internal delegate void ObjectHandler(object value);
    }
}
