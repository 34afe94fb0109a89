using System;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;
using UnifiedSDK.Tunnel.Model.Wfp;
using RuleAction = UnifiedSDK.Tunnel.Model.Common.RuleAction;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// Local-network rules exist only while the module is enabled; Action decides whether they
    /// allow or block, and Nothing means no rules are created.
    /// </summary>
    internal sealed class UltimateGuardLocalNetworkFirewallModule : FirewallModuleBase, ILocalNetworkModule
    {
        /// <summary>Reference to the WFP Ultimate Guard instance.</summary>
        private readonly UltimateGuard guard;
        private RuleAction action;
        private OperationalState tunnelState;

        /// <summary>
        /// Describes rule for the local network traffic while the tunnel is up.
        /// </summary>
        public RuleAction Action
        {
            get { return action; }
            set
            {
                if (action != value)
                {
                    action = value;
                    // A change made while enabled drops the old rules; the module comes back with
                    // the new action below while the tunnel is On, else at the next Enable.
                    if (IsEnabled)
                    {
                        Disable();
                    }
                    // Enabling from the setter happens only while the tunnel is On, which Update
                    // records.
                    if (!IsEnabled && tunnelState == OperationalState.TunnelConnected)
                    {
                        Enable();
                    }
                }
            }
        }

        internal override bool IsNetFilterModule => false;

        public UltimateGuardLocalNetworkFirewallModule(UltimateGuard guard, IFirewallModuleContext context) : base(context)
        {
            this.guard = guard;
            action = RuleAction.Nothing;
        }

        /// <summary>
        /// Updates module state with respect to an external condition.
        /// </summary>
        /// <param name="state">Desired state.</param>
        public override void Update(OperationalState state, Firewall firewall)
        {
            // Only the state is stored here; enabling or disabling is left to the caller or to the
            // Action setter.
            tunnelState = state;
        }

        protected override void OnDisable()
        {
            guard.RemoveLocalNetworkRules();
        }

        protected override void OnEnable()
        {
            if (action != RuleAction.Nothing)
            {
                guard.CreateLocalNetworkRules(action.ToFilterAction());
            }
        }
    }
}
