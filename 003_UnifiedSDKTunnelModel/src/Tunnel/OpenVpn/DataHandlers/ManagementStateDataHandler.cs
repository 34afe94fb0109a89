/*
 * Turns OpenVPN '>STATE' notifications, which are comma-separated rows, into SDK state changes. It
 * maps the row's local address to a network interface index, raises an error for the two known
 * error texts, and then reports a state derived from the state name. Results go out through the
 * shared ManagementDataHandler, which raises them as events.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common.Networking;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn.DataHandlers
{
    internal sealed class ManagementStateDataHandler : DataHandler
    {
        private const string ConnectedState = "CONNECTED";
        private const string ExitingState = "EXITING";
        private const string ReconnectingState = "RECONNECTING";
        private const string IdentificationWord = ">STATE";
        private const string TlsError = "tls-error";
        private const string RemoteExitError = "remote-exit";
        private readonly ILogger<ManagementStateDataHandler> logger;

        internal ManagementStateDataHandler(ManagementDataHandler dataHandler, ILogger<ManagementStateDataHandler> logger) : base(dataHandler)
        {
            this.logger = logger;
        }

        internal override bool CanHandle(string data)
        {
            return data.StartsWith(IdentificationWord, StringComparison.OrdinalIgnoreCase);
        }

        internal override void Handle(string row)
        {
            try
            {
                logger.LogDebug($"Handling management data: " + row);
                var splittedRow = row.Split(',');
                var state = splittedRow[1];
                var error = splittedRow[2];
                var ip = splittedRow[3];
                var serverIp = splittedRow[4];
                int interfaceIndex;

                // An empty or unparsable local address gives the Unknown index without scanning
                // adapters.
                if (!IPAddress.TryParse(ip, out IPAddress ipAddress))
                {
                    interfaceIndex = NetworkInterfaceIndex.Unknown.Index;
                }
                else
                {
                    var foundIndex = NetworkInterfaceIndex.Unknown;

                    // Looks for the adapter that holds the tunnel address among its unicast
                    // addresses; if no adapter matches, the null-conditional skips TryGetIndex and
                    // foundIndex stays Unknown.
                    NetworkInterfaceCatalog
                        .GetAllNetworkInterfaces()
                        .FirstOrDefault(p => p.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ipAddress)))?
                        .TryGetIndex(out foundIndex);

                    interfaceIndex = foundIndex.Index;
                }

                // The error check runs before the state check, so listeners see ErrorOccurred and
                // an Error state before the state mapped from the same row. 'tls-error' maps to
                // ServerAuth and 'remote-exit' to DcnSrvSwitch; any other detail text raises no
                // error.
                if (error.Equals(TlsError, StringComparison.OrdinalIgnoreCase))
                {
                    Source.SetError(OperationalError.ServerAuth, $"OpenVpn error '{error}'");
                }
                else if (error.Equals(RemoteExitError, StringComparison.OrdinalIgnoreCase))
                {
                    Source.SetError(OperationalError.DcnSrvSwitch, $"OpenVpn error '{error}'");
                }

                if (state.Equals(ConnectedState, StringComparison.OrdinalIgnoreCase))
                {
                    // The server address is reported before TunnelConnected, so the address is
                    // already known when the connected state arrives.
                    Source.SetConnectedServer(serverIp);
                    Source.SetState(OperationalState.TunnelConnected, interfaceIndex);
                }
                else if (state.Equals(ExitingState, StringComparison.OrdinalIgnoreCase))
                {
                    Source.SetState(OperationalState.TunnelDisconnected, interfaceIndex);
                }
                else if (state.Equals(ReconnectingState, StringComparison.OrdinalIgnoreCase))
                {
                    Source.SetState(OperationalState.TunnelConnecting, interfaceIndex);
                }
                else // unexpected state
                {
                    // Every state name not matched above is reported as TunnelConnecting, the same
                    // as RECONNECTING.
                    Source.SetState(OperationalState.TunnelConnecting, interfaceIndex);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and swallows it, so a malformed state row does not stop
                // ProcessRaw from dispatching the rows that follow.
                logger.LogError(ex, $"[{nameof(Handle)}] Cannot process message '{row}'");
            }
        }
    }
}
