/*
 * Defines the feature flag keys this client checks, each made once from a string by an explicit
 * FeatureKey conversion and shared as a static read-only field.
 */
using Foundation.Sdk.Features;

namespace Velbelor.Client.Interface.Services
{
    public static class VelbelorFeatureKeys
    {
        public static readonly FeatureKey PreventIPLeak = (FeatureKey)"prevent_ip_leak";
        public static readonly FeatureKey SmartVPN = (FeatureKey)"smart_vpn";
        public static readonly FeatureKey KillSwitch = (FeatureKey)"kill_switch";
        public static readonly FeatureKey VpnProtocolManualSelection = (FeatureKey)"vpn_protocol_manual_selection";
    }
}
