namespace Velbelor.Client.Interface.Properties
{
    /// <summary>
    /// Common tracking application screens
    /// </summary>
    internal static class ScreenNames
    {
        /// <summary> Notification Icon </summary>
        public const string NotifyIcon = "scn_notify_icon";

        /// <summary>Data Consent</summary>
        public const string DataConsent = "scn_data_consent";

        /// <summary> Onboarding 'What's New'</summary>
        public const string Onboarding = "scn_onboarding";

        /// <summary>Privacy Policy was updated</summary>
        public const string PrivacyUpdate = "scn_privacy_policy_updated";

        /// <summary>First time free Premium promotion</summary>
        public const string Promotion = "scn_promo";

        /// <summary>Application Dashboard</summary>
        public const string Dashboard = "scn_dashboard";

        /// <summary>Purchase Paywall</summary>
        public const string Paywall = "scn_paywall";

        /// <summary>Purchase process</summary>
        public const string Purchase = "scn_payment";

        /// <summary> Account</summary>
        public const string Account = "scn_account";

        /// <summary>Locations: country select</summary>
        public const string LocationsCountrySelect = "scn_vl_country_select";

        /// <summary>Locations: city select</summary>
        public const string LocationsCitySelect = "scn_vl_city_{0}_select";

        /// <summary> Support</summary>
        public const string Support = "scn_support";

        /// <summary> Settings </summary>
        public const string Settings = "scn_settings";

        /// <summary>General Settings</summary>
        public const string GeneralSettings = "scn_general_settings";

        /// <summary>Advanced Settings</summary>
        public const string AdvancedSettings = "scn_advanced_settings";

        /// <summary>Locations: vg protocol select</summary>
        public const string Protocols = "scn_vpn_protocol";

        /// <summary>Split Tunneling</summary>
        public const string SplitTunneling = "scn_split_tunneling";

        /// <summary>Split Tunneling (Selected App)</summary>
        public const string SplitTunnelingSelection = "scn_split_tunneling_selection";

        /// <summary>Update is available page</summary>
        public const string UpdateWall = "scn_update_wall";

        /// <summary>VPN settings: VPN features list</summary>
        public const string VpnFeatures = "scn_vpn_features";

        /// <summary>VPN settings: VPN bypass settings</summary>
        public const string ByPassVPN = "scn_bypass";

        /// <summary>VPN settings: Domain Route settings</summary>
        public const string RouteViaVpn = "scn_route_via";

        /// <summary>VPN settings: location info</summary>
        public const string LocationInfo = "scn_location_info";


        /// <summary>VPN: Bandwidth limit dialog event</summary>
        public const string BandwidthLimitDialog = "dlg_bandwidth_limit";
        /// <summary>VPN: Rate VPN connection dialog event</summary>
        public const string ConnectionRatingDialog = "dlg_connection_rate";
        /// <summary>VPN: Reconnect VPN dialog event</summary>
        public const string ReconnectDialog = "dlg_reconnect";
        /// <summary>VPN: Add Domain for Domain Routing dialog event</summary>
        public const string AddDomainDialog = "dlg_add_domain";

        /// <summary>VPN: Sign In screen event </summary>
        public const string SignInEmail = "scn_sign_in";

        /// <summary>VPN: Check Email screen event</summary>
        public const string CheckEmail = "scn_check_email";

        /// <summary>VPN: Log Out Dialog event</summary>
        public const string SignOutDialog = "dlg_sign_out";
        

        //-- Free Locations --------------------------------

        /// <summary>Free Locations: free locations intro.</summary>
        public const string FreeLocationsIntro = "scn_vl_free_locations_intro";
        
        /// <summary>Old-Like Sign In screen event. </summary>
        public const string SignIn = "scn_signin";

    }
}
