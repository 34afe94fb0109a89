namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Fireshield;

/// <summary>
/// Represents a fireshield configuration type.
/// </summary>
internal enum FireshieldConfigurationType
{
    /// <summary>
    /// Configuration is stored in boulder_remote.json view in connection manager.
    /// </summary>
    Remote,

    /// <summary>
    /// Configuration is stored in client_fs_categories.json view in connection manager.
    /// </summary>
    Client
}
