// Written for the callers in 014 (no file held it): a failed call to the account backend.
using System;

namespace Foundation.UnifiedApi
{
    public class UnifiedApiException : Exception
    {
        public UnifiedApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
