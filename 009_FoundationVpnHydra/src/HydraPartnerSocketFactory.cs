/*
 * Supplies sockets to networking code through ISocketFactory by asking the tunnel provider for
 * protected sockets. DestroySocket hands a socket back to the same provider through
 * ReleaseProtectedSocket. External-process failures in either direction are logged and then
 * rethrown.
 */
using System.Net.Sockets;
using Foundation.Common.Interop;
using Foundation.Networking.Sockets;
using NLog;
using UnifiedSDK.Tunnel.Model.Tunnel;

namespace Foundation.Vpn.Hydra
{
    class HydraPartnerSocketFactory : ISocketFactory
    {
        private static readonly ILogger log = LogManager.GetCurrentClassLogger();

        private readonly ITunnelProvider tunnel;

        internal HydraPartnerSocketFactory(ITunnelProvider tunnel)
        {
            this.tunnel = tunnel;
        }

        public Socket CreateSocket()
        {
            try
            {
                var socket = tunnel.CreateProtectedSocket();

                // A null result becomes an ExtProcException, so the catch below logs it and
                // callers get the same exception type as for a provider failure instead of a null
                // socket.
                if (socket == null)
                {
                    throw new ExtProcException("Partner tunnel can't create socket object");
                }

                return socket;
            }
            catch (ExtProcException ex)
            {
                log.Error(ex, "{0}", "[PARTNER TUNNEL] External process error starting HydraSocketFactory");

                // The bare throw keeps the original stack trace; exceptions of any other type skip
                // this log and propagate unchanged.
                throw;
            }
        }

        public void DestroySocket(Socket socket)
        {
            try
            {
                tunnel.ReleaseProtectedSocket(socket);
            }
            catch (ExtProcException ex)
            {
                log.Error(ex, "{0}", "[PARTNER TUNNEL] External process error stopping HydraSocketFactory");

                throw;
            }
        }
    }
}
