namespace Backend.UserApi.ServiceDiscovery {

    /// <inheritdoc />
    /// <summary>Represents a problem with a web request, from a particular web response.</summary>
    [global::System.Serializable]
    public class ServiceDiscoveryWebException : ServiceDiscoveryException {
        /// <summary>Stores the value of the HttpStatusCode property.</summary>
        private readonly global::System.Net.HttpStatusCode _httpStatusCode;

        /// <summary>Stores the value of the RequestUri property.</summary>
        private readonly global::System.Uri _requestUri;

        /// <summary>Stores the value of the ResponseMetadata property.</summary>
        private readonly ResponseMetadata _responseMetadata;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDiscoveryWebException"/> class.
        /// </summary>
        public ServiceDiscoveryWebException() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDiscoveryWebException"/> class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="httpStatusCode">The HTTP status code of the web response.</param>
        /// <param name="requestUri">The URI of the web request.</param>
        /// <param name="responseMetadata">The metadata of the web response, if available; otherwise, <c>null</c>.</param>
        public ServiceDiscoveryWebException(
            string message,
            global::System.Net.HttpStatusCode httpStatusCode,
            global::System.Uri requestUri,
            ResponseMetadata responseMetadata)
            : base(message) {
            // The fields are readonly, so a constructor is the only place they can be set.
            // Constructors that take only a message leave the status code at 0, which no
            // HttpStatusCode member names, and leave the URI and metadata null.
            _httpStatusCode = httpStatusCode;
            _requestUri = requestUri;
            // A null value is accepted and kept as given. It is how callers show that no response
            // metadata was available.
            _responseMetadata = responseMetadata;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDiscoveryWebException"/> class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="httpStatusCode">The HTTP status code of the web response.</param>
        /// <param name="requestUri">The URI of the web request.</param>
        /// <param name="responseMetadata">The metadata of the web response, if available; otherwise, <c>null</c>.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If <paramref name="innerException"/> is not a null reference, the current exception is raised in a <see langword="catch"/> block that handles the inner exception.</param>
        public ServiceDiscoveryWebException(
            string message,
            global::System.Net.HttpStatusCode httpStatusCode,
            global::System.Uri requestUri,
            ResponseMetadata responseMetadata,
            global::System.Exception innerException)
            : base(message, innerException) {
            // These assignments match the four-argument constructor. The only difference here is
            // that the inner exception is passed on to the base class.
            _httpStatusCode = httpStatusCode;
            _requestUri = requestUri;
            // This may be null when the failure left no usable response, as the parameter
            // documentation allows.
            _responseMetadata = responseMetadata;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDiscoveryWebException" /> class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ServiceDiscoveryWebException(string message)
            : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDiscoveryWebException" /> class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If <paramref name="innerException"/> is not a null reference, the current exception is raised in a <see langword="catch"/> block that handles the inner exception.</param>
        public ServiceDiscoveryWebException(string message, global::System.Exception innerException)
            : base(message, innerException) {
        }

        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceDiscoveryWebException"/> class.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected ServiceDiscoveryWebException(
            global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {
        }

        /// <summary>Gets the HTTP status code of the web response that led to this exception.</summary>
        public global::System.Net.HttpStatusCode HttpStatusCode {
            // Callers should not treat 0 as a real response code. It means the exception was built
            // without a status.
            get {
                return this._httpStatusCode;
            }
        }

        /// <summary>Gets the URI of the web request that led to this exception.</summary>
        public global::System.Uri RequestUri {
            // This is null for exceptions built without a URI. Callers that log it should allow
            // for that.
            get {
                return this._requestUri;
            }
        }

        /// <summary>Gets the metadata from the web response that led to this exception, if any; otherwise, <c>null</c>.</summary>
        public ResponseMetadata ResponseMetadata {
            // This returns null whenever no metadata was passed in, whichever constructor was
            // used.
            get {
                return this._responseMetadata;
            }
        }
    }
}
