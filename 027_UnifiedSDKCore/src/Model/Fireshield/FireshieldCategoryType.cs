/*
 * Defines a closed set of five Fireshield category kinds as static instances, each pairing a
 * lowercase display name with a numeric string value. The private constructor means no other kinds
 * can be created elsewhere. Equality, hashing and the == and != operators compare only Value,
 * using ordinal comparison. ToString returns the display name, and GetAll yields the five
 * instances in declaration order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace UnifiedSDK.Core.Model.Fireshield
{
    public class FireshieldCategoryType : IEquatable<FireshieldCategoryType>
    {
        private readonly string _displayName;
        private readonly string _value;

        public string Value => this._value;
        public string DisplayName => this._displayName;

        /// <summary>
        /// Under C# rules, an explicit static constructor makes the static field initializers below
        /// run when the type is first accessed rather than at an earlier, unspecified time.
        /// </summary>
        static FireshieldCategoryType()
        {

        }

        private FireshieldCategoryType(string name, string value)
        {
            this._displayName = name;
            this._value = value;
        }

        /// <summary>
        /// Value is what FireshieldService writes as a category's "type". For example, Vpn is
        /// stored as "7" and ProxyPeer as "3".
        /// </summary>
        public static readonly FireshieldCategoryType ProxyPeer = new FireshieldCategoryType("proxy_peer", "3");
        public static readonly FireshieldCategoryType BlockAlertPage = new FireshieldCategoryType("block_alert_page", "4");
        public static readonly FireshieldCategoryType BlockDns = new FireshieldCategoryType("block_dns", "5");
        public static readonly FireshieldCategoryType Bypass = new FireshieldCategoryType("bypass", "6");
        public static readonly FireshieldCategoryType Vpn = new FireshieldCategoryType("vpn", "7");

        /// <summary>
        /// Two nulls compare equal, and a null left side with a non-null right side compares
        /// unequal. Otherwise the typed Equals decides by Value.
        /// </summary>
        public static bool operator ==(FireshieldCategoryType left, FireshieldCategoryType right)
        {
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
        /// Lazy iterator: each enumeration yields the same shared instances, ProxyPeer first and
        /// Vpn last.
        /// </summary>
        public static IEnumerable<FireshieldCategoryType> GetAll()
        {
            yield return FireshieldCategoryType.ProxyPeer;
            yield return FireshieldCategoryType.BlockAlertPage;
            yield return FireshieldCategoryType.BlockDns;
            yield return FireshieldCategoryType.Bypass;
            yield return FireshieldCategoryType.Vpn;
        }

        public override string ToString()
        {
            return this.DisplayName;
        }

        /// <summary>
        /// The display name takes no part in equality, so only Value identifies a kind.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is FireshieldCategoryType other)
            {
                result = this.Value.Equals(other.Value, StringComparison.Ordinal);
            }

            return result;
        }

        public bool Equals(FireshieldCategoryType other)
        {
            bool result = false;

            if (other != null)
            {
                result = this.Value.Equals(other.Value, StringComparison.Ordinal);
            }

            return result;
        }

        /// <summary>
        /// Hashing Value alone matches Equals, so two instances with the same Value hash the same
        /// in dictionaries and sets.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Value).GetHashCode();
        }
    }
}
