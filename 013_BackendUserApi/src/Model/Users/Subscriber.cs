/*
 * Data contract for the account that the current-user endpoint returns, with nested types for its
 * bundle, purchases and social sign-in. Each DataMember name is the JSON key, and members can be
 * set only inside this assembly. CurrentResponse carries a Subscriber alongside its own flat
 * copies of the carrier and device counters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Backend.UserApi.Model.Users
{
    /// <summary>
    /// The account behind an access token, as the current-user endpoint returns it.
    /// </summary>
    [DataContract]
    public class Subscriber
    {
        /// <summary>
        /// This Id is a 64-bit number, while Bundle.Id and Purchase.Id are strings.
        /// </summary>
        [DataMember(Name = "id")]
        public long Id { get; internal set; }

        [DataMember(Name = "name")]
        public string Name { get; internal set; }

        [DataMember(Name = "given_name")]
        public string GivenName { get; internal set; }

        [DataMember(Name = "locale")]
        public string Locale { get; internal set; }

        [DataMember(Name = "carrier_id")]
        public string CarrierId { get; internal set; }

        [DataMember(Name = "carrier_name")]
        public string CarrierName { get; internal set; }

        /// <summary>
        /// Holds the raw name the backend sends. The AuthenticationMethod property wraps it through
        /// the internal constructor and bypasses Parse, so a name outside the known list is kept as
        /// sent rather than rejected. Each read builds a new wrapper.
        /// </summary>
        [DataMember(Name = "auth_method")]
        internal string AuthMethod { get; set; }

        /// <summary>
        /// Null when the backend names no method.
        /// </summary>
        public AuthenticationMethod AuthenticationMethod => AuthMethod == null ? null : new AuthenticationMethod(AuthMethod);

        [DataMember(Name = "condition")]
        public int Condition { get; internal set; }

        [DataMember(Name = "extref")]
        public string ExtRef { get; internal set; }

        [DataMember(Name = "registration_time")]
        public DateTime RegistrationTime { get; internal set; }

        [DataMember(Name = "connection_time")]
        public DateTime ConnectionTime { get; internal set; }

        [DataMember(Name = "activated_devices")]
        public int ActivatedDevices { get; internal set; }

        [DataMember(Name = "active_sessions")]
        public int ActiveSessions { get; internal set; }

        [DataMember(Name = "bundle")]
        public Bundle Bundle { get; internal set; }

        /// <summary>
        /// Starts as an empty list when a Subscriber is built with new, so code that enumerates it
        /// needs no null check in that case.
        /// </summary>
        [DataMember(Name = "purchases")]
        public List<Purchase> Purchases { get; internal set; } = new();

        /// <summary>
        /// Bundle and Social have no initializer, so they stay null when nothing sets them. Under
        /// social, only the firebase key has a member.
        /// </summary>
        [DataMember(Name = "social")]
        public Social Social { get; internal set; }
    }

    [DataContract]
    public class Bundle
    {
        [DataMember(Name = "id")]
        public string Id { get; internal set; }

        [DataMember(Name = "name")]
        public string Name { get; internal set; }

        [DataMember(Name = "devices_limit")]
        public int DevicesLimit { get; internal set; }

        [DataMember(Name = "sessions_limit")]
        public int SessionsLimit { get; internal set; }
    }

    [DataContract]
    public class Purchase
    {
        [DataMember(Name = "id")]
        public string Id { get; internal set; }

        [DataMember(Name = "type")]
        public string Type { get; internal set; }

        /// <summary>
        /// CheckTime stays a string, unlike the DateTime times of Subscriber, so any parsing is
        /// left to the caller.
        /// </summary>
        [DataMember(Name = "check_time")]
        public string CheckTime { get; internal set; }

        [DataMember(Name = "active")]
        public bool ActivePurchase { get; internal set; }
    }

    [DataContract]
    public class Social
    {
        [DataMember(Name = "firebase")]
        public Firebase Firebase { get; internal set; }
    }

    [DataContract]
    public class Firebase
    {
        [DataMember(Name = "display_name")]
        public string DisplayName { get; internal set; }

        [DataMember(Name = "email")]
        public string Email { get; internal set; }

        [DataMember(Name = "local_id")]
        public string LocalId { get; internal set; }

        [DataMember(Name = "photo_url")]
        public string PhotoUrl { get; internal set; }
    }
}
