// Written for the callers in 014 (no file held it): why the VPN connects or disconnects.
using Foundation.Common;

namespace Foundation.Vpn
{
    public static class VpnConnectionReason
    {
        public static readonly Reason UI = new Reason(nameof(UI));

        public static readonly Reason AutomaticOther = new Reason(nameof(AutomaticOther));
    }
}
