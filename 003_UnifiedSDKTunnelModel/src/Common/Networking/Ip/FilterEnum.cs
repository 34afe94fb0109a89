/*
 * Two-valued choice between all items and only usable ones.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Ip
{
    internal enum FilterEnum
    {
        All,
        Usable
    }
}
