namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Net;

    /// <summary>
    /// Provides data for the OperationEnded event.
    /// </summary>
    public sealed class OperationEndedEventArgs : OperationEventArgsBase
    {
        /// <summary>
        /// Exception may be null when the operation ended without error, as the nullable property
        /// declares.
        /// </summary>
        public OperationEndedEventArgs(Guid attemptID, string operationName, string apiContent, Exception exception, ServiceDiscoveryOperationContext operationContext) : base(attemptID, operationName, apiContent, operationContext)
        {
            this.Exception = exception;
        }

        public Exception? Exception { get; }
    }

    /// <summary>
    /// Provides data for operation-specific events invoked by the UnifiedSDK ServiceDiscovery API.
    /// </summary>
    public abstract class OperationEventArgsBase : EventArgs
    {
        protected OperationEventArgsBase(
            Guid attemptID,
            string operationName,
            string apiContent,
            ServiceDiscoveryOperationContext operationContext)
        {
            this.AttemptID = attemptID;
            this.OperationName = operationName;
            this.ApiContent = apiContent;
            this.OperationContext = operationContext;
        }

        /// <summary>
        /// Gets the attempt ID.
        /// </summary>
        public Guid AttemptID { get; }

        public string OperationName { get; }

        public string ApiContent { get; }

        public ServiceDiscoveryOperationContext OperationContext { get; }
    }

    /// <summary>
    /// Provides data for the completed event, invoked when the results of the Unified SD ServiceDiscovery API are used.
    /// </summary>
    public sealed class OperationInvokedEventArgs : EventArgs
    {
        /// <summary>
        /// Set explicitly, this takes precedence over the exception recorded in Metadata.
        /// </summary>
        private Exception? _exceptionOverride;

        /// <summary>
        /// Gets or sets the name of the operation that this instance is tracking.
        /// </summary>
        public string? OperationName { get; set; }

        public string? Resource { get; set; }

        /// <summary>
        /// Gets the remote endpoint associated with the operation.
        /// </summary>
        /// <value>
        /// A <see cref="IPEndPoint"/> representing the endpoint of the remote host of the operation, or <c>null</c> if the current instance does not
        /// track a network operation.
        /// </value>
        public IPEndPoint? RemoteEndPoint => this.Metadata?.RemoteEndPoint;

        /// <summary>
        /// Gets the address associated with the operation.
        /// </summary>
        /// <value>
        /// A <see cref="Uri"/> representing the address of the operation, or <c>null</c> if the current instance does not track a network operation.
        /// </value>
        public Uri? Address => this.Metadata?.RequestUri;

        /// <summary>
        /// Gets the duration of the operation.
        /// </summary>
        /// <value>
        /// A <see cref="TimeSpan"/> representing the elapsed time of the operation, or <c>null</c> if the operation has not ended.
        /// </value>
        public TimeSpan? Duration => this.Metadata?.Duration;

        /// <summary>
        /// Gets or sets the exception associated with the operation.
        /// </summary>
        /// <value>
        /// A <see cref="Exception"/> representing any errors that ended the operation.
        /// </value>
        public Exception? Exception
        {
            // An override wins; otherwise fall back to Metadata, which yields null when no
            // metadata is attached.
            get => this._exceptionOverride ?? this.Metadata?.Exception;
            set => this._exceptionOverride = value;
        }

        /// <summary>
        /// Gets the status of the operation.
        /// </summary>
        /// <value>
        /// A <see cref="HttpStatusCode"/> representing the HTTP response code corresponding to the operation, or <c>null</c> if the current instance does not track a network operation.
        /// </value>
        public HttpStatusCode? StatusCode => this.Metadata?.StatusCode;

        /// <summary>
        /// Gets or sets the metadata associated with the operation.
        /// </summary>
        public ResponseMetadata? Metadata { get; set; }

        /// <summary>
        /// Gets or sets the tag associated with this request.
        /// </summary>
        public object? Tag { get; set; }

        /// <summary>
        /// Null when the operation carries no context.
        /// </summary>
        public ServiceDiscoveryOperationContext? OperationContext { get; set; }
    }

    /// <summary>
    /// Provides data for the OperationStarted event.
    /// </summary>
    public sealed class OperationStartedEventArgs : OperationEventArgsBase
    {
        public OperationStartedEventArgs(Guid attemptID, string operationName, string apiContent, Uri uri, ServiceDiscoveryOperationContext operationContext) : base(attemptID, operationName, apiContent, operationContext)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; }
    }
}
