/*
 * A WFP provider that can be configured until Seal binds it to a session, after which it is
 * sealed. Sublayers can be added only after sealing, and they are forwarded to that session.
 */
using System;
using UnifiedSDK.Core.Properties;

namespace UnifiedSDK.Tunnel.Model.WfpInterop
{
    internal sealed class WfpProvider : WfpObject
    {
        internal Session Session { get; set; }

        internal Guid Key
        {
            get => this.key;
            set
            {
                // The key is fixed once the provider has been registered.
                if (this.IsSealed())
                    throw new InvalidOperationException(ErrorMessages.YouCantModifyProviderKeyAfterItHasBeenRegistered);

                this.key = value;
            }
        }

        internal void AddSubLayer(SubLayer subLayer)
        {
            this.ThrowIfNotSealed();
            // Requires Seal to have been called, because the session does the actual add.
            this.Session.AddSubLayer(this, subLayer);
        }

        internal void Seal(Session session)
        {
            this.ThrowIfSealed();
            this.Session = session;
        }

        protected override bool IsSealed()
        {
            return this.Session != null;
        }

        /// <summary>
        /// Each provider starts with its own random key unless one is set before sealing.
        /// </summary>
        private Guid key = Guid.NewGuid();
    }
}
