/*
 * Defines an exception for failed service discovery web requests that carries the HTTP status
 * code, the request URI and the response metadata alongside the message; the constructors set
 * these values once and read-only properties expose them.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace UnifiedSDK.ServiceDiscovery
{
    [Serializable]
    public class ServiceDiscoveryWebException : ServiceDiscoveryException
    {
        private readonly HttpStatusCode httpStatusCode;
        private readonly Uri requestUri;
        private readonly ResponseMetadata responseMetadata;

        /// <summary>
        /// Constructors without status, URI and metadata leave those fields at their defaults, so
        /// HttpStatusCode reads as 0 and RequestUri reads as null.
        /// </summary>
        public ServiceDiscoveryWebException() { }
        public ServiceDiscoveryWebException(string message, HttpStatusCode httpStatusCode, Uri requestUri, ResponseMetadata responseMetadata) : base(message)
        {
            this.httpStatusCode = httpStatusCode;
            this.requestUri = requestUri;
            this.responseMetadata = responseMetadata;
        }

        /// <summary>
        /// Works like the constructor above but also hands the underlying exception to the base
        /// constructor, where it becomes InnerException.
        /// </summary>
        public ServiceDiscoveryWebException(string message, HttpStatusCode httpStatusCode, Uri requestUri, ResponseMetadata responseMetadata, Exception innerException) : base(message, innerException)
        {
            this.httpStatusCode = httpStatusCode;
            this.requestUri = requestUri;
            this.responseMetadata = responseMetadata;
        }
        public ServiceDiscoveryWebException(string message) : base(message) { }
        public ServiceDiscoveryWebException(string message, Exception innerException) : base(message, innerException) { }
        protected ServiceDiscoveryWebException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public HttpStatusCode HttpStatusCode => this.httpStatusCode;
        public Uri RequestUri => this.requestUri;
        public ResponseMetadata ResponseMetadata => this.responseMetadata;
    }
}
