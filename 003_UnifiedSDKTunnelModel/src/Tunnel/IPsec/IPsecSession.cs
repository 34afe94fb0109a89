/*
 * Carries an IPsec session's endpoint and port, set only inside this assembly, and a session id
 * defaulting to Guid.Empty.
 */
using System;
using System.Net;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec
{
    public class IPsecSession : ISessionInfo
    {
        public IPAddress Endpoint { get; internal set; }

        public int Port { get; internal set; }

        public Guid SessionId { get; set; } = Guid.Empty;
    }
}
