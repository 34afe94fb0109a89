/*
 * Names Fireshield categories, each tagged with a Description token.
 */
namespace UnifiedSDK.Core.Model.Enums
{
    using System.ComponentModel;

    public enum FireshieldCategoryType
    {
        [Description("vpn")]
        Vpn,
        [Description("proxy_peer")]
        Proxy,
        [Description("bypass")]
        Bypass,
        [Description("block_dns")]
        Block,
        /// <summary>
        /// Set to 4, the value it would take implicitly.
        /// </summary>
        [Description("block_alert_page")]
        BlockAlertPage = 4
    }
}
