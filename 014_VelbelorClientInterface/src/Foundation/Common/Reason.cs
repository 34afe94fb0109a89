// Written for the callers in 014 (no file held it): why an operation (connect, disconnect) was
// started; the known reasons are static fields such as Foundation.Vpn.VpnConnectionReason.UI.
namespace Foundation.Common
{
    public class Reason
    {
        public Reason(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
