/*
 * Key/value string pair with value semantics: two instances are equal when both Key and Value
 * match ordinally. They sort by Key first and then by Value, so a sorted list of parameters is
 * deterministic. The operators, CompareTo, Equals and GetHashCode all follow these same ordinal
 * rules.
 */
using System;

namespace UnifiedSDK.Core.Model.Configuration
{
    [System.Serializable]
    public class ConfigRequestParameter : IComparable<ConfigRequestParameter>, IEquatable<ConfigRequestParameter>
    {
        private string _key;
        private string _value;

        public ConfigRequestParameter()
        {
        }

        public ConfigRequestParameter(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Casting to object compares references, so testing for null does not call this operator
        /// again. Two nulls are equal; null and a non-null instance are not.
        /// </summary>
        public static bool operator ==(ConfigRequestParameter left, ConfigRequestParameter right)
        {
            if ((object)left == null)
            {
                return (object)right == null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(ConfigRequestParameter left, ConfigRequestParameter right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A null left operand counts as smaller than any non-null right operand, and null &lt;
        /// null is false.
        /// </summary>
        public static bool operator <(ConfigRequestParameter left, ConfigRequestParameter right)
        {
            if ((object)left != null)
            {
                return left.CompareTo(right) < 0;
            }
            return (object)right != null;
        }

        /// <summary>
        /// A null left operand is always less than or equal, including when the right operand is
        /// also null.
        /// </summary>
        public static bool operator <=(ConfigRequestParameter left, ConfigRequestParameter right)
        {
            return (object)left == null || !(left.CompareTo(right) > 0);
        }

        /// <summary>
        /// A null left operand is never greater, whatever the right operand is.
        /// </summary>
        public static bool operator >(ConfigRequestParameter left, ConfigRequestParameter right)
        {
            return (object)left != null && left.CompareTo(right) > 0;
        }

        /// <summary>
        /// A null left operand is greater than or equal only when the right operand is also null.
        /// </summary>
        public static bool operator >=(ConfigRequestParameter left, ConfigRequestParameter right)
        {
            if ((object)left != null)
            {
                return left.CompareTo(right) >= 0;
            }
            return (object)right == null;
        }

        /// <summary>
        /// Ordinal comparison orders by raw character codes with no culture rules. Example:
        /// ("a","z") against ("b","a") gives a negative result from the keys alone, and the values
        /// are never compared.
        /// </summary>
        public int CompareTo(ConfigRequestParameter other)
        {
            // Goes through operator ==, which ends in Equals(null) and returns true only for a
            // null other. Any non-null instance therefore sorts after null.
            if (other == (ConfigRequestParameter)null)
                return 1;

            int keyComparison = string.Compare(Key, other.Key, StringComparison.Ordinal);
            if (keyComparison != 0)
                return keyComparison;

            return string.Compare(Value, other.Value, StringComparison.Ordinal);
        }

        public bool Equals(ConfigRequestParameter other)
        {
            if (other == (ConfigRequestParameter)null)
                return false;

            return string.Equals(Key, other.Key, StringComparison.Ordinal)
                   && string.Equals(Value, other.Value, StringComparison.Ordinal);
        }

        /// <summary>
        /// Uses the same fields as Equals, so equal pairs get equal hashes. A null Key or Value
        /// adds 0, and unchecked lets the multiply-add wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + (Key?.GetHashCode() ?? 0);
                hash = hash * 23 + (Value?.GetHashCode() ?? 0);
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a ConfigRequestParameter becomes null through the as cast, so
            // the result is false.
            return Equals(obj as ConfigRequestParameter);
        }

        public override string ToString()
        {
            // A null Key or Value concatenates as empty text, so a null value gives "key=".
            return Key + "=" + Value;
        }
    }
}
