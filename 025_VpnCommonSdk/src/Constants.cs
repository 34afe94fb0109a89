// VPN Service SDK
// -------------
namespace Vpn.Common.Sdk
{
    /// <summary>
    /// VPN common constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// SDK bin folder.
        /// </summary>
        public const string SDKBin = "sdkbin";
    }
}
