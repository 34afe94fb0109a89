namespace UnifiedSDK.Core.Model.Enums
{
    /// <summary>
    /// Nothing is zero, so an unset rule acts like no rule: traffic follows the VPN state.
    /// </summary>
    public enum RuleAction
    {
        /// <summary>
        /// Use VPN or as VPN is OFF -  connect directly
        /// </summary>
        Nothing = 0, //Use VPN or as VPN is OFF -  connect directly

        /// <summary>
        /// Rule Block - connect directly - do not use tunnel 
        /// </summary>
        Block,  // Rule Block 

        /// <summary>
        /// Rule Permit -  connect using Tunnel OR VPN is OFF - connect directly
        /// </summary>
        Permit
    }
}
