/*
 * Event data for the end of an operation attempt, adding to the shared base fields the exception
 * that ended it.
 */
using System;

namespace UnifiedSDK.ServiceDiscovery
{

    public sealed class OperationEndedEventArgs : OperationEventArgsBase
    {
        private readonly Exception _exception;

        public OperationEndedEventArgs(
            Guid attemptID,
            string operationName,
            string apiContent,
            Exception exception,
            ServiceDiscoveryOperationContext operationContext) 
            : base(
                attemptID, 
                operationName, 
                apiContent,
                operationContext)
        {
            // No check is made, so Exception returns whatever was passed, including null.
            _exception = exception;
        }

        public Exception Exception
        {
            get { return _exception; }
        }

    }

}
