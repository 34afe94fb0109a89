namespace TouchVPN.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strings of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ??= new ResourceManager("TouchVPN.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string SplitTunnelingControl_ByPassVpn => ResourceManager.GetString("SplitTunnelingControl_ByPassVpn", Culture);

        internal static string SplitTunnelingControl_RouteViaVpn => ResourceManager.GetString("SplitTunnelingControl_RouteViaVpn", Culture);

        internal static string SplitTunnelingSelectionView_AddWebsiteBypassVpn => ResourceManager.GetString("SplitTunnelingSelectionView_AddWebsiteBypassVpn", Culture);

        internal static string SplitTunnelingSelectionView_AddWebsiteRouteViaVpn => ResourceManager.GetString("SplitTunnelingSelectionView_AddWebsiteRouteViaVpn", Culture);

        internal static string SplitTunnelingSelectionView_AddWebsiteDialog_BypassDisclaimer => ResourceManager.GetString("SplitTunnelingSelectionView_AddWebsiteDialog_BypassDisclaimer", Culture);

        internal static string SplitTunnelingSelectionView_AddWebsiteDialog_RouteDisclaimer => ResourceManager.GetString("SplitTunnelingSelectionView_AddWebsiteDialog_RouteDisclaimer", Culture);

        internal static string SplitTunnelingSelectionView_InvalidDomain => ResourceManager.GetString("SplitTunnelingSelectionView_InvalidDomain", Culture);
    }
}
