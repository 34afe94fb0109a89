using System;
using System.Collections.Generic;

namespace Backend.UserApi.Model.Exceptions
{
    /// <summary>
    /// A backend address that cannot be used; Uri holds the address as given.
    /// </summary>
    [Serializable]
    public class UriValidationException : Exception
    {
        public UriValidationException(string uri, string message)
            : base(message)
        {
            Uri = uri;
        }

        public UriValidationException(string uri, string message, Exception innerException)
            : base(message, innerException)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }

    /// <summary>
    /// All the validation failures of one set of addresses, in InnerExceptions.
    /// </summary>
    [Serializable]
    public class AggregateUriValidationException : AggregateException
    {
        public AggregateUriValidationException(string message, IEnumerable<Exception> innerExceptions)
            : base(message, innerExceptions)
        {
        }
    }
}
