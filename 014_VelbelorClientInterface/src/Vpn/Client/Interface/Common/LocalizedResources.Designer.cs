// The strongly typed class of LocalizedResources.resx (no file held either): one property per text
// the code names, read for the current UI culture.
using System.Globalization;
using System.Resources;

namespace Vpn.Client.Interface.Common
{
    internal static class LocalizedResources
    {
        internal static ResourceManager ResourceManager { get; } =
            new ResourceManager("Vpn.Client.Interface.Common.LocalizedResources", typeof(LocalizedResources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string Bandwidth_ConnectionRestoredText => ResourceManager.GetString("Bandwidth_ConnectionRestoredText", Culture);

        internal static string Bandwidth_ConnectionRestoredTitle => ResourceManager.GetString("Bandwidth_ConnectionRestoredTitle", Culture);

        internal static string Bandwidth_Limit100ReachedText => ResourceManager.GetString("Bandwidth_Limit100ReachedText", Culture);

        internal static string Bandwidth_Limit100ReachedTitle => ResourceManager.GetString("Bandwidth_Limit100ReachedTitle", Culture);

        internal static string Bandwidth_Limit50ReachedText => ResourceManager.GetString("Bandwidth_Limit50ReachedText", Culture);

        internal static string Bandwidth_Limit50ReachedTitle => ResourceManager.GetString("Bandwidth_Limit50ReachedTitle", Culture);

        internal static string Bandwidth_Limit80ReachedText => ResourceManager.GetString("Bandwidth_Limit80ReachedText", Culture);

        internal static string Bandwidth_Limit80ReachedTitle => ResourceManager.GetString("Bandwidth_Limit80ReachedTitle", Culture);

        internal static string ConnectionRating_GoodRating => ResourceManager.GetString("ConnectionRating_GoodRating", Culture);

        internal static string ConnectionRating_ThankYou => ResourceManager.GetString("ConnectionRating_ThankYou", Culture);

        internal static string ConnectionStatus_Connected => ResourceManager.GetString("ConnectionStatus_Connected", Culture);

        internal static string ConnectionStatus_Disconnected => ResourceManager.GetString("ConnectionStatus_Disconnected", Culture);

        internal static string Connection_CantConnect => ResourceManager.GetString("Connection_CantConnect", Culture);

        internal static string Connection_NoInternetConnection => ResourceManager.GetString("Connection_NoInternetConnection", Culture);

        internal static string Connection_RepairApp => ResourceManager.GetString("Connection_RepairApp", Culture);

        internal static string Connection_ServiceConnectionFailure => ResourceManager.GetString("Connection_ServiceConnectionFailure", Culture);

        internal static string Connection_TryingToConnect => ResourceManager.GetString("Connection_TryingToConnect", Culture);

        internal static string Dialog_Proceed => ResourceManager.GetString("Dialog_Proceed", Culture);

        internal static string FirstTime_Message => ResourceManager.GetString("FirstTime_Message", Culture);

        internal static string KillSwitchDialog_Text => ResourceManager.GetString("KillSwitchDialog_Text", Culture);

        internal static string KillSwitchDialog_Title => ResourceManager.GetString("KillSwitchDialog_Title", Culture);

        internal static string Linking_UnableToLink_BN => ResourceManager.GetString("Linking_UnableToLink_BN", Culture);

        internal static string Login_EmailEmpty => ResourceManager.GetString("Login_EmailEmpty", Culture);

        internal static string Login_EmailInvalid => ResourceManager.GetString("Login_EmailInvalid", Culture);

        internal static string Login_WrongEmail => ResourceManager.GetString("Login_WrongEmail", Culture);

        internal static string Notification_AdapterError => ResourceManager.GetString("Notification_AdapterError", Culture);

        internal static string Notification_AdapterHardwareIsDisabled => ResourceManager.GetString("Notification_AdapterHardwareIsDisabled", Culture);

        internal static string Notification_AdapterIsBusy => ResourceManager.GetString("Notification_AdapterIsBusy", Culture);

        internal static string Notification_AdapterIsDisabled => ResourceManager.GetString("Notification_AdapterIsDisabled", Culture);

        internal static string Notification_AdapterNotFound => ResourceManager.GetString("Notification_AdapterNotFound", Culture);

        internal static string Notification_IpCollision => ResourceManager.GetString("Notification_IpCollision", Culture);

        internal static string Notification_LocationUnavailable => ResourceManager.GetString("Notification_LocationUnavailable", Culture);

        internal static string Notification_ProtocolError => ResourceManager.GetString("Notification_ProtocolError", Culture);

        internal static string Notification_Settings => ResourceManager.GetString("Notification_Settings", Culture);

        internal static string Notification_TrafficExceeded => ResourceManager.GetString("Notification_TrafficExceeded", Culture);

        internal static string PaywallView_SubscriptionExpiredMessage => ResourceManager.GetString("PaywallView_SubscriptionExpiredMessage", Culture);

        internal static string PaywallView_SubscriptionExpiredTitle => ResourceManager.GetString("PaywallView_SubscriptionExpiredTitle", Culture);

        internal static string PaywallView_TrialExpiredMessage => ResourceManager.GetString("PaywallView_TrialExpiredMessage", Culture);

        internal static string SelectVl_Title => ResourceManager.GetString("SelectVl_Title", Culture);

        internal static string Settings_AdvancedSettings => ResourceManager.GetString("Settings_AdvancedSettings", Culture);

        internal static string Settings_GeneralSettings => ResourceManager.GetString("Settings_GeneralSettings", Culture);

        internal static string Settings_PreventIPLeak => ResourceManager.GetString("Settings_PreventIPLeak", Culture);

        internal static string Settings_Protocol => ResourceManager.GetString("Settings_Protocol", Culture);

        internal static string Settings_SplitTunneling => ResourceManager.GetString("Settings_SplitTunneling", Culture);

        internal static string SignInView_Google_Error_Text => ResourceManager.GetString("SignInView_Google_Error_Text", Culture);

        internal static string SignIn_SignedIn => ResourceManager.GetString("SignIn_SignedIn", Culture);

        internal static string SignOut_FailedToSignOut => ResourceManager.GetString("SignOut_FailedToSignOut", Culture);

        internal static string SignOut_SignedOut => ResourceManager.GetString("SignOut_SignedOut", Culture);

        internal static string SplitTunnelingSelection_AddWebsite_Bypass_Header => ResourceManager.GetString("SplitTunnelingSelection_AddWebsite_Bypass_Header", Culture);

        internal static string SplitTunnelingSelection_AddWebsite_Routevia_Header => ResourceManager.GetString("SplitTunnelingSelection_AddWebsite_Routevia_Header", Culture);

        internal static string SplitTunnelingSelection_InvalidDomain => ResourceManager.GetString("SplitTunnelingSelection_InvalidDomain", Culture);

        internal static string SplitTunnelingSelection_RouteViaVpn => ResourceManager.GetString("SplitTunnelingSelection_RouteViaVpn", Culture);

        internal static string SplitTunnelingSelection_RouteViaVpnConfirmationFormat => ResourceManager.GetString("SplitTunnelingSelection_RouteViaVpnConfirmationFormat", Culture);

        internal static string Stripe_NoInternet_CancelText => ResourceManager.GetString("Stripe_NoInternet_CancelText", Culture);

        internal static string Stripe_NoInternet_ConfirmText => ResourceManager.GetString("Stripe_NoInternet_ConfirmText", Culture);

        internal static string Stripe_NoInternet_Text => ResourceManager.GetString("Stripe_NoInternet_Text", Culture);

        internal static string Stripe_NoInternet_Title => ResourceManager.GetString("Stripe_NoInternet_Title", Culture);

        internal static string UiEvent_LabelBypassVpn => ResourceManager.GetString("UiEvent_LabelBypassVpn", Culture);

        internal static string UiEvent_LabelRouteViaVpn => ResourceManager.GetString("UiEvent_LabelRouteViaVpn", Culture);

        internal static string UiEvent_LabelSplitTunneling => ResourceManager.GetString("UiEvent_LabelSplitTunneling", Culture);
    }
}
