// Written for the callers in 014 (no file held it): a call to the VPN service failed.
using System;

namespace Foundation.Rpc.Client
{
    public class ServiceCommunicationException : Exception
    {
        public ServiceCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
