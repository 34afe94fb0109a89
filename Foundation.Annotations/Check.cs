// Written for the callers in the Foundation parts (no file held it): argument checks (NotNull returns
// the checked value, so it can be used inside expressions and as an extension).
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

        public static void NotEmpty(string value, [NotNull] string name)
        {
            if (NotNull(value, name).Length == 0)
            {
                throw new ArgumentException("Value cannot be empty.", name);
            }
        }
    }
}
