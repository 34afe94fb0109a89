using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC.Events;
using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents the arguments for the event which indicates an error has occurred in the service which the UI might not expect and indicating a problem with the service.
    /// </summary>
    public class ErrorOccurredEventArgs : System.EventArgs
    {
        /// <summary>
        /// Every property reads through to this object on access, so a null error fails on first
        /// property read rather than in the constructor, and later changes to it show through.
        /// </summary>
        private readonly ErrorOccurred error;

        /// <summary>
        /// Constructs the arguments for the event which indicates an error has occurred in the service which the UI might not expect and indicating a problem with the service.
        /// </summary>
        /// <param name="error">The error details.</param>
        public ErrorOccurredEventArgs(ErrorOccurred error)
        {
            this.error = error;
        }

        /// <summary>
        /// Gets the UTC time at which the event happened. ISO format e.g. 0yyyy-MM-dd'T'HH:mm:ss.fffzzzz
        /// </summary>
        public DateTime TimeStamp => this.error.TimeStamp;

        /// <summary>
        /// Gets more details about the error.
        /// </summary>
        public OperationalError Error => this.error.Error;

        /// <summary>
        /// Gets the message associated with the error.
        /// </summary>
        public string Message => this.error.Message;
    }
}
