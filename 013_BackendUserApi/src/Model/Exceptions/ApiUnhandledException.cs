using System;

namespace Backend.UserApi.Model.Exceptions
{
    /// <summary>
    /// An API failure that has no result code of its own; ApiAddress is the address it came from.
    /// </summary>
    [Serializable]
    public class ApiUnhandledException : Exception
    {
        public ApiUnhandledException(string message, Uri apiAddress, Exception innerException)
            : base(message, innerException)
        {
            ApiAddress = apiAddress;
        }

        public Uri ApiAddress { get; }
    }
}
