/*
 * Records one request and its response: remote endpoint, URI, status code, exception, duration and
 * a property bag. It supports ISerializable by writing and reading each value under a fixed name.
 * RequestHandler sets StatusCode and may add an ApiRequestID entry.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Runtime.Serialization;

    /// <summary>
    /// Stores metadata about a unified SD API request and its response.
    /// </summary>
    [Serializable]
    public sealed class ResponseMetadata : ISerializable
    {
        /// <summary>
        /// Stays null until Properties is first read or deserialization restores it.
        /// </summary>
        private Dictionary<string, object> _properties;

        public ResponseMetadata()
        {
        }

        /// <summary>
        /// Deserialization constructor paired with GetObjectData; each name read here must match
        /// one written there, or GetValue throws.
        /// </summary>
        private ResponseMetadata(SerializationInfo info, StreamingContext context)
        {
            this.RemoteEndPoint = (IPEndPoint)info.GetValue("RemoteEndPoint", typeof(IPEndPoint));
            this.RequestUri = (Uri)info.GetValue("RequestUri", typeof(Uri));
            this.StatusCode = (HttpStatusCode?)info.GetValue("StatusCode", typeof(HttpStatusCode?));
            this.Exception = (Exception)info.GetValue("Exception", typeof(Exception));
            this.Duration = (TimeSpan)info.GetValue("Duration", typeof(TimeSpan));
            this._properties = (Dictionary<string, object>)info.GetValue("Properties", typeof(Dictionary<string, object>));
        }

        public IPEndPoint RemoteEndPoint { get; internal set; }

        public Uri RequestUri { get; internal set; }

        public HttpStatusCode? StatusCode { get; internal set; }

        public Exception Exception { get; internal set; }

        public TimeSpan Duration { get; internal set; }

        public IDictionary<string, object> Properties
        {
            get
            {
                // Created lazily with ordinal comparison, so "ApiRequestID" and "apirequestid" are
                // different keys.
                if (this._properties == null)
                {
                    this._properties = new Dictionary<string, object>(StringComparer.Ordinal);
                }

                return this._properties;
            }
        }

        /// <summary>
        /// Leaves out Duration and Properties and shows only the exception's type, not its message.
        /// </summary>
        public override string ToString()
        {
            string[] components =
            {
                $"{nameof(this.RemoteEndPoint)}: {this.RemoteEndPoint}",
                $"{nameof(this.RequestUri)}: {this.RequestUri}",
                $"{nameof(this.StatusCode)}: {this.StatusCode}",
                $"{nameof(this.Exception)}: {this.Exception?.GetType()}",
            };
            return string.Join(", ", components);
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RemoteEndPoint", this.RemoteEndPoint);
            info.AddValue("RequestUri", this.RequestUri);
            info.AddValue("StatusCode", this.StatusCode);
            info.AddValue("Exception", this.Exception);
            info.AddValue("Duration", this.Duration);
            // Reads Properties rather than the field, so a bag that was never used is created and
            // written as an empty dictionary instead of null.
            info.AddValue("Properties", this.Properties);
        }
    }
}
