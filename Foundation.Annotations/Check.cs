// Written for the callers in the Foundation parts (no file held it): an argument check that returns the
// checked value, so it can be used inside expressions and as extensions.
using System;

namespace Foundation.Annotations
{
    internal static class Check
    {
        [NotNull]
        public static T NotNull<T>(this T value, [NotNull] string name)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }
    }
}
