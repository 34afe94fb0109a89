// Written for the callers in 014 (no file held it).
namespace Vpn.Client.Interface.Tracking.VL
{
    public interface IVirtualLocationSelected
    {
        string Location { get; set; }
    }
}
