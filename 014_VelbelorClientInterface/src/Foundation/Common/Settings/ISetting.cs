// Written for the callers in 014 (no file held it): one stored setting; ValueChanged is raised when
// Value changes.
using System;

namespace Foundation.Common.Settings
{
    public interface ISetting<T>
    {
        T Value { get; set; }

        event EventHandler<ValueEventArgs<T>> ValueChanged;
    }
}
