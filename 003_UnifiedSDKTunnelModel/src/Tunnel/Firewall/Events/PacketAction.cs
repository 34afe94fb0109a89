/*
 * Is the verdict assigned to the Action of an IP, TCP or UDP data event. Post has the value 0, so
 * an unset PacketAction means Post.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal enum PacketAction
    {
        Post,
        Ignore,
        Postpone
    }
}
