/*
 * Event data for the start of an operation attempt, adding the request URI to the shared base
 * fields.
 */
using System;

namespace UnifiedSDK.ServiceDiscovery
{

    public sealed class OperationStartedEventArgs : OperationEventArgsBase
    {
        private readonly Uri _uri;

        public OperationStartedEventArgs(
            Guid attemptID, 
            string operationName, 
            string apiContent, 
            Uri uri, 
            ServiceDiscoveryOperationContext operationContext) 
            : base(
                attemptID, 
                operationName, 
                apiContent,
                operationContext)
        {
            // Stored as given, with no check for null or for a relative URI.
            _uri = uri;
        }

        public Uri Uri
        {
            get { return _uri; }
        }

    }
}
