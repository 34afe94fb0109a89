/*
 * Turns OpenVPN '>BYTECOUNT:rx,tx' rows into TrafficCounters and hands them to the shared
 * dispatcher, which raises TrafficChanged.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using UnifiedSDK.Tunnel.Model.Common.Networking;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers
{
    internal sealed class ManagementTrafficDataHandler : DataHandler
    {
        private const string ByteCountKey = ">BYTECOUNT";
        private readonly ILogger<ManagementTrafficDataHandler> logger;

        internal ManagementTrafficDataHandler(ManagementDataHandler dataHandler, ILogger<ManagementTrafficDataHandler> logger) : base(dataHandler)
        {
            this.logger = logger;
        }

        internal override bool CanHandle(string data)
        {
            return data.StartsWith(ByteCountKey, StringComparison.OrdinalIgnoreCase);
        }

        internal override void Handle(string data)
        {
            logger.LogDebug("Handling management data: " + data);

            // This search is case-sensitive, while CanHandle is not; data without the upper-case
            // key throws, and unlike the state handler nothing here catches it.
            var i = data.IndexOf("BYTECOUNT:",StringComparison.Ordinal);

            if (i < 0)
            {
                throw new ArgumentException($"Data cannot be handled by {nameof(ManagementTrafficDataHandler)}");
            }

            // Takes everything after the first ':' and splits it on commas, e.g.
            // '>BYTECOUNT:1024,2048' gives Rx 1024 and Tx 2048. Parsing is culture-invariant, and
            // a missing or non-numeric field throws.
            var values = data[(data.IndexOf(':', StringComparison.Ordinal) + 1)..].Split(',');
            var rx = long.Parse(values[0], CultureInfo.InvariantCulture.NumberFormat);
            var tx = long.Parse(values[1], CultureInfo.InvariantCulture.NumberFormat);

            Source.InvokeTrafficChanged(new TrafficCounters { Rx = rx, Tx = tx });
        }
    }
}
