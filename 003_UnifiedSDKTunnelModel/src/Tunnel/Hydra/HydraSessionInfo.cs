/*
 * Mutable session details returned through ISessionInfo; the string properties stay null until
 * assigned.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

public class HydraSessionInfo : ISessionInfo
{
    public Guid SessionId { get; set; }
    public string? ProtocolVersion { get; set; }
    public string? ConnectionLog { get; set; }
    public string? ConnectedServerInfo { get; set; }
}
