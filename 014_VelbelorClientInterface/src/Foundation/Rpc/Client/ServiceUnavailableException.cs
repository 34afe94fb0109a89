// Written for the callers in 014 (no file held it): the VPN service cannot be reached at all.
using System;

namespace Foundation.Rpc.Client
{
    public class ServiceUnavailableException : ServiceCommunicationException
    {
        public ServiceUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
