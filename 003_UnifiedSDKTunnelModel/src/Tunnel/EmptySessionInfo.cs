/*
 * Session info that carries only an identifier, a fresh random Guid per instance.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel
{
    internal sealed class EmptySessionInfo : ISessionInfo
    {
        public Guid SessionId { get; set; } = Guid.NewGuid();
    }
}
