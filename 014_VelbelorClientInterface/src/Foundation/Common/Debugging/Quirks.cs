// Written for the callers in 014 (no file held it): debugging switches ("quirks"), read by name from
// the process environment; a quirk that is not set has its type's default value.
using System;
using System.ComponentModel;

namespace Foundation.Common.Debugging
{
    public sealed class Quirks
    {
        public static Quirks Instance { get; } = new Quirks();

        private Quirks()
        {
        }

        public Quirk<T> Get<T>(string name)
        {
            string text = Environment.GetEnvironmentVariable(name);

            if (string.IsNullOrEmpty(text))
            {
                return new Quirk<T>(default);
            }

            return new Quirk<T>((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text));
        }
    }

    public sealed class Quirk<T>
    {
        public Quirk(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
