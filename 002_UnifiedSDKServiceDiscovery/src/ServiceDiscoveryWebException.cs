/*
 * Carries an HTTP status code, request URI and ResponseMetadata for a failed web request.
 * RequestHandler throws it with these filled in when a response status is not successful. Only the
 * two constructors that take these values set the properties.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Net;
    using System.Runtime.Serialization;

    [Serializable]
    public class ServiceDiscoveryWebException : ServiceDiscoveryException
    {
        public ServiceDiscoveryWebException()
        {
        }

        public ServiceDiscoveryWebException(string message, HttpStatusCode httpStatusCode, Uri requestUri, ResponseMetadata responseMetadata)
            : base(message)
        {
            this.HttpStatusCode = httpStatusCode;
            this.RequestUri = requestUri;
            this.ResponseMetadata = responseMetadata;
        }

        public ServiceDiscoveryWebException(
            string message, HttpStatusCode httpStatusCode, Uri requestUri, ResponseMetadata responseMetadata, Exception innerException)
            : base(message, innerException)
        {
            this.HttpStatusCode = httpStatusCode;
            this.RequestUri = requestUri;
            this.ResponseMetadata = responseMetadata;
        }

        /// <summary>
        /// Here, in the constructor below and in the parameterless one, HttpStatusCode stays 0 and
        /// RequestUri and ResponseMetadata stay null.
        /// </summary>
        public ServiceDiscoveryWebException(string message)
            : base(message)
        {
        }

        public ServiceDiscoveryWebException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores only what Exception serializes; the three properties are not read back, so
        /// after deserialization they hold their defaults.
        /// </summary>
        protected ServiceDiscoveryWebException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public HttpStatusCode HttpStatusCode { get; }

        public Uri RequestUri { get; }

        public ResponseMetadata ResponseMetadata { get; }
    }
}
