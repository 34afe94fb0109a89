using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Foundation.Vpn
{
    /// <summary>
    /// A virtual location of the VPN, as carried by the location callbacks.
    /// </summary>
    [DataContract]
    public class VpnLocation : IEquatable<VpnLocation>
    {
        // Members written for the callers in 014 (the class held none): the location code and the
        // locations inside it, built from their codes.
        public VpnLocation(string code, string[] subLocations)
        {
            Code = code;
            SubLocations = subLocations.Select(subLocation => new VpnLocation(subLocation, Array.Empty<string>())).ToList();
        }

        [DataMember]
        public string Code { get; private set; }

        [DataMember]
        public IList<VpnLocation> SubLocations { get; private set; }

        /// <summary>
        /// A special location is one that stands for a choice rather than a country: "ZZ" (the
        /// optimal location) or a country's own optimal location ("usZZ").
        /// </summary>
        public static bool IsSpecial(string code) =>
            code != null && code.EndsWith("ZZ", StringComparison.OrdinalIgnoreCase);

        public bool Equals(VpnLocation other) =>
            other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as VpnLocation);

        public override int GetHashCode() => Code == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Code);
    }
}
