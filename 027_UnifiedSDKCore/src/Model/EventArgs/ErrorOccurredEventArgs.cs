/*
 * Wraps an RPC ErrorOccurred event for .NET event handlers; its timestamp, error kind and message
 * read straight through to the wrapped object on each access.
 */
using System;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class ErrorOccurredEventArgs : System.EventArgs
    {
        private readonly Core.RPC.Events.ErrorOccurred _error;

        public ErrorOccurredEventArgs(Core.RPC.Events.ErrorOccurred error)
        {
            _error = error;
        }

        public DateTime TimeStamp => _error.TimeStamp;

        public OperationalError Error => _error.Error;

        public string Message => _error.Message;
    }
}
