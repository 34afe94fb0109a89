/*
 * Turns the guard's DNS protection on and off: Enable leads to EnableDnsProtection and Disable to
 * DisableDnsProtection. Update only records the tunnel state. Switching happens when IsRequired is
 * set: clearing it while enabled disables, and setting it while disabled and connected enables.
 */
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    internal sealed class UltimateGuardPreventIPLeakFirewallModule : FirewallModuleBase, 
         IDefenceModule
    {
        /// <summary>Reference to the WFP Ultimate Guard instance.</summary>
        private readonly UltimateGuard guard;
        private bool isRequired;
        private OperationalState tunnelState;

        /// <summary>
        /// Gets/sets whether protecting always-on IP setting is requried.
        /// </summary>
        public bool IsRequired
        {
            get { return isRequired; }
            set
            {
                // Setting true while the tunnel is not connected only stores the flag, because
                // Update does not enable the module later.
                if (!value && IsEnabled)
                {
                    Disable();
                }
                else if (value && !IsEnabled && tunnelState == OperationalState.TunnelConnected)
                {
                    Enable();
                }
                // Written after Enable or Disable, so during those calls IsRequired still returns
                // the previous value.
                isRequired = value;
            }
        }

        internal override bool IsNetFilterModule => false;

        public UltimateGuardPreventIPLeakFirewallModule(UltimateGuard guard, IFirewallModuleContext context) : base(context)
        {
            this.guard = guard;
        }

        /// <summary>
        /// Updates module state with respect to an external condition.
        /// </summary>
        /// <param name="state">Desired state.</param>
        public override void Update(OperationalState state, Firewall firewall)
        {
            // No Enable or Disable happens here, so protection stays as it was when the tunnel
            // state changes.
            tunnelState = state;
        }

        protected override void OnDisable()
        {
            guard.DisableDnsProtection();
        }

        protected override void OnEnable()
        {
            guard.EnableDnsProtection();
        }
    }
}
