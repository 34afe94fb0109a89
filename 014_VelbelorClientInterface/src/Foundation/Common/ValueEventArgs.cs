// Written for the callers in 014 (no file held it): event data carrying one value.
using System;

namespace Foundation.Common
{
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
