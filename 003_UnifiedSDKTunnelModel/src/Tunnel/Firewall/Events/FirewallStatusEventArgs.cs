/*
 * Event argument that carries a single read-only flag, IsEnabled, which is fixed when the object
 * is constructed.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.Events
{
    internal sealed class FirewallStatusEventArgs : EventArgs
    {
        internal FirewallStatusEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        internal bool IsEnabled { get; }
    }
}
