/*
 * Type-safe enumeration of five fixed category kinds, each pairing a display name with the
 * snake_case value written to a config entry's "type" field. The private constructor means the
 * five static instances are the only ones that exist. Equality and hashing use only Value,
 * compared ordinally, so two references are equal exactly when their values match.
 */
namespace UnifiedSDK.Core.Model.Fireshield
{
    using System;
    using System.Collections.Generic;

    public class FireshieldCategoryType: IEquatable<FireshieldCategoryType>
    {
        public static readonly FireshieldCategoryType ProxyPeer = new FireshieldCategoryType("ProxyPeer", "proxy_peer");
        public static readonly FireshieldCategoryType BlockAlertPage = new FireshieldCategoryType("BlockAlertPage", "block_alert_page");
        public static readonly FireshieldCategoryType BlockDns = new FireshieldCategoryType("BlockDns", "block_dns");
        public static readonly FireshieldCategoryType Bypass = new FireshieldCategoryType("Bypass", "bypass");
        public static readonly FireshieldCategoryType Vpn = new FireshieldCategoryType("Vpn", "vpn");
        private FireshieldCategoryType(string name, string value)
        {
            DisplayName = name;
            Value = value;
        }

        public string Value { get; }
        public string DisplayName { get; }

        public static bool operator ==(FireshieldCategoryType left, FireshieldCategoryType right)
        {
            // Checking left for null first lets "x == null" work without calling Equals on a null
            // reference.
            if (left is null)
            {
                return right is null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(FireshieldCategoryType left, FireshieldCategoryType right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Yields lazily in declaration order, one item per static instance.
        /// </summary>
        public static IEnumerable<FireshieldCategoryType> GetAll()
        {
            yield return ProxyPeer;
            yield return BlockAlertPage;
            yield return BlockDns;
            yield return Bypass;
            yield return Vpn;
        }

        /// <summary>
        /// Returns the display name, such as "BlockDns", not the stored value "block_dns".
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            var other = obj as FireshieldCategoryType;
            if (other is null)
                return false;
            return Value.Equals(other.Value, StringComparison.Ordinal);
        }
        public bool Equals(FireshieldCategoryType other)
        {
            // This comparison goes through the overloaded operator, which returns true for null
            // through its left-is-null branch, so it does not recurse.
            if (other == null) return false;
            return Value.Equals(other.Value, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hashes the same Value that Equals compares, so equal instances share a hash code in
        /// dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }

}
