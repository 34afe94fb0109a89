using System;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    /// <summary>
    /// Exception class to wrap RasErrors returned by RAS methods.
    /// </summary>
    [Serializable]
    public class RasException : Exception
    {
        /// <summary>
        /// Constructor for RasException.
        /// </summary>
        public RasException() { }

        /// <summary>
        /// Constructor for RasException.
        /// </summary>
        /// <param name="message">error message</param>
        public RasException(string message) : base(message) { }

        /// <summary>
        /// Constructor for RasException.
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="errorCode">RAS_ERROR code</param>
        public RasException(string message, int errorCode) : base(message)
        {
            // HResult mirrors the RAS error code so callers reading either property see the same
            // value.
            this.HResult = this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor for RasException
        /// </summary>
        public RasException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            this.HResult = this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Constructor for RasException
        /// </summary>
        public RasException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor for RasException.
        /// </summary>
        protected RasException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
            // Reads back the value written by GetObjectData; throws if the serialized data lacks
            // it.
            this.HResult = this.ErrorCode = (int)info.GetValue("ErrorCode", typeof(int));
        }

        /// <summary>
        /// Gets the error code associated with this exception.
        /// </summary>
        public int ErrorCode { get; }

        /// <summary>
        /// Sets the serialization info associated with this exception.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", ErrorCode, typeof(int));
        }
    }
}
