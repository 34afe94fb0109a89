/*
 * Base exception for the service discovery code, with the usual constructors including a protected
 * serialization constructor that passes SerializationInfo on to Exception;
 * ServiceDiscoveryWebException derives from it.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class ServiceDiscoveryException : Exception
    {
        public ServiceDiscoveryException()
        {
        }

        public ServiceDiscoveryException(string message)
            : base(message)
        {
        }

        public ServiceDiscoveryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ServiceDiscoveryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
