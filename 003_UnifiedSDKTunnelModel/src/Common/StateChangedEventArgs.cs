/*
 * Immutable event payload carrying an operational state, an optional error and message, and the
 * tunnel adapter index; only code in this assembly can create it.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Common
{
    public class StateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Error defaults to None and Message to null; virtualAdapterIndex is exposed as
        /// TunnelAdapterIndex.
        /// </summary>
        internal StateChangedEventArgs(OperationalState state, int virtualAdapterIndex, OperationalError error = OperationalError.None, string? message = null)
        {
            State = state;
            Error = error;
            Message = message;
            TunnelAdapterIndex = virtualAdapterIndex;
        }

        public OperationalState State { get; }
        public OperationalError Error { get; }
        public string? Message { get; }

        public int TunnelAdapterIndex { get; }
    }
}
