/*
 * Mutable event data describing one operation invocation; unlike the started and ended events it
 * does not derive from the shared base, and most of its network details are read through the
 * attached ResponseMetadata rather than stored here.
 */
using System;
using System.Net;

namespace UnifiedSDK.ServiceDiscovery 
{
    public sealed class OperationInvokedEventArgs : EventArgs
    {
        private Exception _exception;
        private string _operationName;
        private string _resource;
        private ResponseMetadata _metadata;
        private object _tag;
        private ServiceDiscoveryOperationContext _operationContext;
        
        public string OperationName 
        {
            get 
            {
                return _operationName;
            }

            set
            {
                _operationName = value;
            }
        }

        public string Resource
        {
            get 
            {
                return _resource;
            }

            set
            {
                _resource = value;
            }
        }

        /// <summary>
        /// RemoteEndPoint, Address, Duration and StatusCode all read through Metadata with ?., so
        /// each returns null while Metadata is unset instead of throwing.
        /// </summary>
        public IPEndPoint RemoteEndPoint 
        {
            get { return this.Metadata?.RemoteEndPoint; }
        }

        public Uri Address
        {
            get { return this.Metadata?.RequestUri; }
        }

        public TimeSpan? Duration 
        {
            get { return Metadata?.Duration; }
        }

        public Exception Exception 
        {
            get 
            {
                // An explicitly assigned exception takes precedence; Metadata's exception shows
                // only while that one is null, so setting Exception back to null brings the
                // metadata exception back.
                return _exception 
                    ?? Metadata?.Exception;
            } 
            set 
            {
                _exception = value;
            }
        }

        public HttpStatusCode? StatusCode 
        {
            get { return Metadata?.StatusCode; }   
        }

        public ResponseMetadata Metadata
        {
            get 
            {
                return _metadata;
            }

            set
            {
                _metadata = value;
            }
        }

        /// <summary>
        /// Free slot for caller data; nothing here reads it.
        /// </summary>
        public object Tag
        {
            get 
            {
                return _tag;
            }

            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// Get domain-specific operation context.
        /// </summary>
        public ServiceDiscoveryOperationContext OperationContext
        {
            get 
            {
                return _operationContext;
            }

            set
            {
                _operationContext = value;
            }
        }
    }
}
