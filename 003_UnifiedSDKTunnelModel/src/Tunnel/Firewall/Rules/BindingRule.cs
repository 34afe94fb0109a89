/*
 * Holds the settings of one binding rule: which sockets match (process, family, protocol, local
 * prefix and ports) and what they are rebound to (new local address or port). All values except
 * Source are settable and are filled by BindingRuleBuilder. ToString prints every field on one
 * line, prefixed with Source.
 */
using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules
{
    /// <summary>
    /// Rebinds the matching sockets of a process to a new local address or port.
    /// </summary>
    internal sealed class BindingRule
    {
        /// <summary>
        /// Source is the only value fixed at construction.
        /// </summary>
        internal BindingRule(string source)
        {
            Source = source;
        }

        internal string Source { get; }
        /// <summary>
        /// Starts as an empty array rather than default(ImmutableArray), because enumerating a
        /// default ImmutableArray throws; string.Join in ToString therefore works even when no port
        /// was set.
        /// </summary>
        internal ImmutableArray<int> LocalPorts { get; set; } = ImmutableArray<int>.Empty;
        internal AddressFamily AddressFamily { get; set; }
        internal ProtocolType ProtocolType { get; set; }
        internal int ProcessId { get; set; }
        internal string? ProcessName { get; set; }
        internal IPNetworkPrefix LocalNetworkPrefix { get; set; }
        internal int NewLocalPort { get; set; }
        internal IPAddress? NewLocalIPAddress { get; set; }
        internal FilteringFlags FilteringFlags { get; set; }

        public override string ToString()
        {
            return $"[{Source}]: ProcessName: {ProcessName}, ProcessId: {ProcessId}, AddressFamily: {AddressFamily}, ProtocolType: {ProtocolType}, " +
                $"LocalNetworkPrefix: {LocalNetworkPrefix}, LocalPorts: [{string.Join(", ", LocalPorts)}], NewLocalIPAddress: {NewLocalIPAddress}, " +
                $"NewLocalPort: {NewLocalPort}, FilteringFlags: {FilteringFlags}";
        }
    }
}
