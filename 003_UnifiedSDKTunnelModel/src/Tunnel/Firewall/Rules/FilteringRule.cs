/*
 * Mutable description of one firewall filtering rule: where it came from, its weight, protocol,
 * address family, direction, process, address prefixes, port lists and flags. FilteringRuleBuilder
 * fills it in. ToString uses reflection over every instance property to print a one-line summary
 * that leaves out unset values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class FilteringRule
    {
        /// <summary>
        /// Named weights for Build. In ascending order they are ZERO, allow private networks 50,
        /// kill-switch block 100, kill-switch allow 150, DNS protection 200, block 500, permit
        /// 1000, and MAXIMUMWEIGHT, which equals int.MaxValue.
        /// </summary>
        internal const int DNSPROTECTIONWEIGHT = 200;
        internal const int KILLSWITCHBLOCKWEIGHT = 100;
        internal const int KILLSWITCHALLOWPRIVATENETWORKSWEIGHT = 50;
        internal const int KILLSWITCHALLOWWEIGHT = 150;
        internal const int MAXIMUMWEIGHT = 2147483647;
        internal const int PERMITWEIGHT = 1000;
        internal const int BLOCKWEIGHT = 500;
        internal const int ZERO = 0;

        /// <summary>
        /// Initialised to Empty rather than the default struct value, on which members such as
        /// IsEmpty throw.
        /// </summary>
        internal ImmutableArray<int> LocalPorts { get; set; } = ImmutableArray<int>.Empty;
        internal ImmutableArray<int> RemotePorts { get; set; } = ImmutableArray<int>.Empty;

        internal FilteringRule(string source, string description)
        {
            Description = description;
            Source = source;
        }

        internal string Source { get; }
        internal int Weight { get; set; }
        internal string Description { get; }
        internal AddressFamily AddressFamily { get; set; }
        internal ProtocolType ProtocolType { get; set; }
        internal FilteringRuleDirection Direction { get; set; }
        internal int ProcessId { get; set; }
        internal string? ProcessName { get; set; }
        internal IPNetworkPrefix LocalNetworkPrefix { get; set; }
        internal IPNetworkPrefix RemoteNetworkPrefix { get; set; }
        internal FilteringFlags FilteringFlags { get; set; }

        /// <summary>
        /// Output starts with the bracketed Source. Each property that is null or at its unset
        /// value is omitted.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"[{Source}]: ");

            // NonPublic is required because every property here is internal. Public alone would
            // find none.
            var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (var property in properties)
            {
                if (property.Name == nameof(Source)) continue;

                var value = property.GetValue(this, null);
                if (value == null) continue;

                var isDefaultValue = false;

                try
                {
                    // Unknown counts as unset because default(ProtocolType) is IP (0), while the
                    // builder starts at Unknown (-1).
                    if (value is ProtocolType type)
                    {
                        var protocolType = type;
                        isDefaultValue = protocolType == ProtocolType.Unknown;
                    }
                    else
                    {
                        // FilteringFlags is printed even when zero. Strings skip the default check
                        // because Activator cannot construct a string.
                        if (property.Name == nameof(FilteringFlags) || value is string)
                        {
                            isDefaultValue = false;
                        }
                        else
                        {
                            // Compares value types with their default, so a Weight or ProcessId of
                            // 0 is omitted. If CreateInstance throws, the catch leaves the value
                            // printed.
                            isDefaultValue = value.Equals(Activator.CreateInstance(value.GetType()));
                        }
                    }
                }
                catch
                {
                    
                }

                if (isDefaultValue) continue;

                // Collections print as lists, for example LocalPorts [80, 443] gives "LocalPorts:
                // [80, 443], ". Empty collections print nothing.
                if (value is IEnumerable enumerable && value is not string)
                {
                    var enumerator = enumerable.GetEnumerator();

                    if (enumerator.MoveNext())
                    {
                        sb.Append($"{property.Name}: [{enumerator.Current}");
                        while (enumerator.MoveNext())
                        {
                            sb.Append(", ");
                            sb.Append(enumerator.Current);
                        }
                        sb.Append("], ");
                    }

                    continue;
                }

                sb.Append($"{property.Name}: {value}, ");
            }
            // Trim removes the final space but keeps the trailing comma.
            return sb.ToString().Trim();
        }
    }
}
