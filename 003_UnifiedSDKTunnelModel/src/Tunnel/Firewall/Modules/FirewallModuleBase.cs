/*
 * Keeps a firewall module's Active/Inactive state and turns Enable and Disable into one call each
 * of the subclass's OnEnable and OnDisable hooks. Both take stateLock, so concurrent calls run the
 * hooks one at a time and a repeated call does nothing. StateChanged is raised only after the lock
 * is released. Subclasses fill FilteringRules and BindingRules and call OnRulesChanged to raise
 * RulesChanged. Disposing disables the module.
 */
using System;
using System.Collections.Generic;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Rules;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Modules
{
    /// <summary>
    /// Common switch, state and rule lists of the firewall modules. The firewall collects the
    /// rules of every module when one of them reports a change.
    /// </summary>
    internal abstract class FirewallModuleBase : IFirewallModule, IDisposable
    {
        /// <summary>
        /// Serialises Enable and Disable so a state check and the hook it triggers run as one step.
        /// </summary>
        private readonly object stateLock = new();

        protected FirewallModuleBase(IFirewallModuleContext context)
        {
            Context = context;
        }

        public event EventHandler<ModuleStateChangedEventArgs> StateChanged;

        internal event EventHandler RulesChanged;

        public State State { get; private set; } = State.Inactive;

        public bool IsEnabled => State == State.Active;

        internal List<FilteringRule> FilteringRules { get; } = [];

        internal List<BindingRule> BindingRules { get; } = [];

        internal abstract bool IsNetFilterModule { get; }

        protected IFirewallModuleContext Context { get; }

        /// <summary>
        /// The state is Active while OnEnable runs, so the module's own IsEnabled checks pass.
        /// </summary>
        public virtual void Enable()
        {
            lock (stateLock)
            {
                // Returning early makes Enable idempotent: a second call neither reruns OnEnable
                // nor raises StateChanged.
                if (IsEnabled)
                {
                    return;
                }

                State = State.Active;
                // If OnEnable throws, State stays Active, the lock is released and StateChanged is
                // not raised.
                OnEnable();
            }

            // Raised after the lock is released, so handlers run without holding stateLock.
            StateChanged?.Invoke(this, new ModuleStateChangedEventArgs(State.Active));
        }

        public virtual void Disable()
        {
            lock (stateLock)
            {
                if (!IsEnabled)
                {
                    return;
                }

                // State flips before OnDisable runs, so IsEnabled is already false inside
                // OnDisable.
                State = State.Inactive;
                OnDisable();
            }

            StateChanged?.Invoke(this, new ModuleStateChangedEventArgs(State.Inactive));
        }

        public abstract void Update(OperationalState state, Firewall firewall);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void OnEnable();

        protected abstract void OnDisable();

        protected void OnRulesChanged()
        {
            RulesChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path runs Disable, which calls OnDisable only if the module is
            // still enabled; Dispose(false) does nothing here.
            if (disposing)
            {
                Disable();
            }
        }
    }
}
