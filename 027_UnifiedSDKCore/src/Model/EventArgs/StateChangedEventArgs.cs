/*
 * Event arguments for a state change: timestamp, new operational state, error and message. Each
 * property reads through to the wrapped RPC event at access time.
 */
using System;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class StateChangedEventArgs : System.EventArgs
    {
        private readonly StateChanged _stateChanged;

        public StateChangedEventArgs(StateChanged state)
        {
            _stateChanged = state;
        }

        public DateTime TimeStamp => _stateChanged.TimeStamp;

        public OperationalState State => _stateChanged.State;

        public OperationalError Error => _stateChanged.Error;

        public string Message => _stateChanged.Message;
    }
}
