// Written for the callers in 014 (no file held it): a failure of the settings or data store.
using System;

namespace Foundation.Common.Data.Persistence
{
    public class DataAccessException : Exception
    {
        public DataAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
