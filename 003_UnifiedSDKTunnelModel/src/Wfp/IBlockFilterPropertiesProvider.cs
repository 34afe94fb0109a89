/*
 * Two settable flags: whether the kill switch is enabled and whether a connection happened.
 */
namespace UnifiedSDK.Tunnel.Model.Wfp
{
    internal interface IBlockFilterPropertiesProvider
    {
        bool IsKillSwitchEnabled { get; set; }

        bool WasConnected { get; set; }
    }
}
