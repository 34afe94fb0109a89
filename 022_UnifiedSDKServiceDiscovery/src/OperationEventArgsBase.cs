/*
 * Abstract event data shared by the start and end notifications of an operation attempt: attempt
 * ID, operation name, API content and a domain-specific context, all read-only after construction.
 */
using System;

namespace UnifiedSDK.ServiceDiscovery 
{
    public abstract class OperationEventArgsBase : EventArgs
    {
        private readonly Guid _attemptID;
        private readonly string _operationName;
        private readonly string _apiContent;
        private readonly ServiceDiscoveryOperationContext _operationContext;

        /// <summary>
        /// Protected, so instances come only from derived types such as the started and ended
        /// events; values are stored without validation.
        /// </summary>
        protected OperationEventArgsBase(Guid attemptID, string operationName, string apiContent, ServiceDiscoveryOperationContext operationContext)
        {
            _attemptID = attemptID;
            _operationName = operationName;
            _apiContent = apiContent;
            _operationContext = operationContext;
        }

        public Guid AttemptID
        {
            get { return _attemptID; }
        }

        public string OperationName
        {
            get { return _operationName; }
        }

        public string ApiContent
        {
            get { return _apiContent; }
        }

        public ServiceDiscoveryOperationContext OperationContext
        {
            get { return _operationContext; }
        }

    }
}
