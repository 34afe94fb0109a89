/*
 * Exposes an entry's GUID, profile name and phone book path, read-only.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras {
    public interface IEntry {
        System.Guid Id { get; }
        string ProfileName { get; }
        string PhoneBookPath { get; }
    }
}
