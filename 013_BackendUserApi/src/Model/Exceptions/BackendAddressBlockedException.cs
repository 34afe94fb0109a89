using System;

namespace Backend.UserApi.Model.Exceptions
{
    /// <summary>
    /// Every address of a backend host failed, or the host resolved to none.
    /// </summary>
    [Serializable]
    public class BackendAddressBlockedException : Exception
    {
        public BackendAddressBlockedException(string message, Uri address)
            : base(message)
        {
            Address = address;
        }

        public BackendAddressBlockedException(string message, Uri address, Exception innerException)
            : base(message, innerException)
        {
            Address = address;
        }

        public Uri Address { get; }
    }
}
