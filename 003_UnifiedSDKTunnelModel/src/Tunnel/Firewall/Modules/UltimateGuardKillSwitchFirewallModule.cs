using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Wfp;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// This module manages WFP rules and provides interface to manipulate exceptions for Kill Switch functionality.
    /// </summary>
    internal sealed class UltimateGuardKillSwitchFirewallModule : FirewallModuleBase, IKillSwitchModule
    {
        /// <summary>
        /// The guard outlives individual enable and disable calls; permits added here stay until
        /// they are removed explicitly.
        /// </summary>
        private readonly UltimateGuard guard;

        /// <summary>
        /// Marks the module as required. It is set when the module is enabled and cleared when it is disabled.
        /// </summary>
        public bool IsRequired { get; set; }

        internal override bool IsNetFilterModule => false;

        public UltimateGuardKillSwitchFirewallModule(UltimateGuard guard, IFirewallModuleContext context) : base(context)
        {
            // The current process is permitted once, at construction, so the tunnel app keeps
            // connectivity for the module's whole lifetime, including while the kill switch blocks
            // other traffic.
            this.guard = guard;
            // Original tunnel app must be permitted for whole session of this module.
            this.guard.PermitProcess(Process.GetCurrentProcess().MainModule.FileName);
        }

        /// <summary>
        /// Updates module's states with respect to an external condition.
        /// </summary>
        /// <param name="state">Desired state.</param>
        public override void Update(OperationalState state, Firewall firewall)
        {
        }

        /// <summary>
        /// Creates a traffic exception for the particular adapter
        /// </summary>
        /// <param name="adapterIndex"></param>
        /// <exception cref="UltimateGuardException">In the case when WFP filter could not been created.</exception>
        public void PermitAdapter(int adapterIndex)
        {
            // Adapter, port and address permits go straight to the guard, whatever the module's
            // enabled state.
            guard.PermitAdapter(adapterIndex);
        }

        /// <summary>
        /// Removes the particular traffic permittance.
        /// </summary>
        /// <param name="adapterIndex">Index of the adapter to remove.</param>
        public void RemoveAdapterPermit(int adapterIndex)
        {
            guard.RemoveAdapterPermit(adapterIndex);
        }

        /// <summary>
        /// Permits traffic from the particular process. Note: this method reinitializes WFP session.
        /// </summary>
        /// <param name="processPath">Path to the *.exe file</param>
        /// <exception cref="UltimateGuardException">WFP failed to initialize the network filter for the particular process,
        /// for instance the invalid process path cannot be resolved to an app path.</exception>
        /// <exception cref="NycteriaException">Ultimate Guard cannot reinitialize WFP filter.</exception>
        public void PermitProcess(string processPath)
        {
            // This method recreates WFP session before the new process is added.
            guard.ReCreateSession();
            // The session is recreated before the process is permitted, so the existing session is
            // rebuilt on every process permit.
            guard.PermitProcess(processPath);
        }

        /// <summary>
        /// Permits traffic through the particular port number on the local endpoint.
        /// </summary>
        /// <param name="port">Port number.</param>
        /// <param name="protocol">Protocol (TCP or UDP).</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="protocol">protocol</paramref> 
        /// is neither TCP nor Udp.</exception>
        /// <exception cref="UltimateGuardException">WFP failed to add the rule.</exception>
        public void PermitPort(int port, ProtocolType protocol)
        {
            guard.PermitLocalPort(port, protocol);
        }

        /// <summary>
        /// Removes the port permit the pair/protocol number.
        /// </summary>
        /// <param name="port">Port number.</param>
        /// <param name="protocol">Protocol (TCP or UDP).</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="protocol">protocol</paramref> 
        /// is neither TCP nor Udp.</exception>
        public void RemovePortPermit(int port, ProtocolType protocol)
        {
            guard.RemovePortPermit(port, protocol);
        }

        /// <summary>
        /// Removes process path from the set of permitted applications. 
        /// </summary>
        /// <param name="processPath">Path to the *.exe file.</param>
        public void RemoveProcessPermit(string processPath)
        {
            guard.RemoveProcessPermit(processPath);
        }

        /// <summary>
        /// Permits traffic through the particular remote endpoint.
        /// </summary>
        /// <param name="address"></param>
        public void PermitAddress(IPAddress address)
        {
            guard.PermitRemoteAddress(address);
        }

        /// <summary>
        /// Remote address from permitted list.
        /// </summary>
        /// <param name="address"></param>
        public void RemoveAddressPermit(IPAddress address)
        {
            guard.RemoveRemoteAddressPermit(address);
        }

        /// <summary>
        /// Clears permitted remote addresses list.
        /// </summary>
        public void RemoveAllPermitAddresses()
        {
            guard.ClearPermitRemoteAddresses();
        }

        public override void Disable()
        {
            // IsRequired is cleared before base.Disable runs OnDisable, so observers see the
            // module as no longer required while the kill switch is being removed.
            if (IsRequired)
            {
                IsRequired = false;
            }
            base.Disable();
        }

        protected override void OnDisable()
        {
            guard.DisableKillSwitchSynch();
        }

        protected override void OnEnable()
        {
            // IsRequired is set before the kill switch is engaged, so it stays true even if
            // EnableKillSwitchSynch throws.
            IsRequired = true;
            guard.EnableKillSwitchSynch();
        }
    }
}
