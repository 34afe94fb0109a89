// Written for the callers in 014 (no file held it): page names of the tracked screen views.
namespace Vpn.Client.Interface.Tracking
{
    /// <summary>
    /// Holds the names sent as the placement of tracked screen views. The value of each constant
    /// repeats its name, so renaming a constant does not change the tracked text unless the string
    /// is edited too.
    /// </summary>
    public static class UIPageNames
    {
        public static class Title
        {
            public const string GateScreen = "GateScreen";
            public const string GateScreenE = "GateScreenE";
            public const string GateScreen_Connecting = "GateScreen_Connecting";
            public const string GateScreen_Disconnecting = "GateScreen_Disconnecting";
            public const string GateScreen_BeforeDisconnecting = "GateScreen_BeforeDisconnecting";
            public const string GateScreen_Paywall = "GateScreen_Paywall";
            public const string GateScreen_Regions = "GateScreen_Regions";
            public const string GateScreen_TimeLimitReached = "GateScreen_TimeLimitReached";
            public const string ConnectionFailure = "ConnectionFailure";
            public const string DisconnectionFailureE = "DisconnectionFailureE";
            public const string NoInternetConnectionMessage = "NoInternetConnectionMessage";
            public const string RepairAppClick = "RepairAppClick";
        }
    }

    /// <summary>
    /// Has one member, DataConsentView, whose underlying value is zero, the enum's default.
    /// </summary>
    public enum UIViews
    {
        DataConsentView
    }

    /// <summary>
    /// Holds a single button constant whose value, like the page names, repeats its name.
    /// </summary>
    public static class TrackingConstants_BTN
    {
        public const string AddDomain_Open = "AddDomain_Open";
    }
}
