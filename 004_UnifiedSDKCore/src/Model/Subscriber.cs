/*
 * Subscriber account data: carrier, purchases, device and session counts, registration and
 * connection times, and the bundle.
 */
using UnifiedSDK.Core.Model.Attributes;
using System;
using System.Collections.Generic;

namespace UnifiedSDK.Core.Model
{
    /// <summary>
    /// Describes a subscribers information.
    /// </summary>
    [Serializable]
    public class Subscriber
    {
        public string Locale { get; set; }
        public string CarrierId { get; set; }
        public string CarrierName { get; set; }
        public string AuthenticationMethod { get; set; }
        /// <summary>
        /// StringifyExcluded makes StringifyContractResolver drop this member, so
        /// JsonHelper.SerializeObjectForLogging omits it; regular serialization still writes it.
        /// </summary>
        [StringifyExcluded]
        public string GivenName { get; set; }
        public int Condition { get; set; }
        public List<Purchase> Purchases { get; set; }
        public string ExtRef { get; set; }
        public DateTime RegistrationTime { get; set; }
        public DateTime ConnectionTime { get; set; }
        /// <summary>
        /// Left out of logging output in the same way as GivenName.
        /// </summary>
        [StringifyExcluded]
        public Social Social { get; set; }
        public string Name { get; set; }
        public long Id { get; set; }
        public int ActivatedDevices { get; set; }
        public int ActiveSessions { get; set; }
        /// <summary>
        /// The details of the bundle this user belongs to.
        /// </summary>
        public Bundle Bundle { get; set; }
    }
}
