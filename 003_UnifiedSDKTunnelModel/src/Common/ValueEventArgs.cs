/*
 * Event payload holding one value fixed at construction and read through IValueProvider. Only this
 * assembly can create it, and debuggers step over its getter.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Common
{
    public sealed class ValueEventArgs<T> : EventArgs, IValueProvider<T>
    {
        private readonly T value;

        internal ValueEventArgs(T value)
        {
            this.value = value;
        }

        public T Value
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return value;
            }
        }
    }
}
