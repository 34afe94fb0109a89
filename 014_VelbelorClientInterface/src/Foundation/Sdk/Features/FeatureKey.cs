// Written for the callers in 014 (no file held it): the name of a feature flag.
using System;

namespace Foundation.Sdk.Features
{
    public readonly struct FeatureKey : IEquatable<FeatureKey>
    {
        private FeatureKey(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static explicit operator FeatureKey(string name) => new FeatureKey(name);

        public bool Equals(FeatureKey other) => string.Equals(Name, other.Name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is FeatureKey other && Equals(other);

        public override int GetHashCode() => Name?.GetHashCode(StringComparison.Ordinal) ?? 0;

        public override string ToString() => Name;
    }
}
