/*
 * Exception for RAS failures that carries an error code, mirrors it into HResult, and keeps that
 * code across serialization.
 */
using System;
using System.Runtime.Serialization;
using UnifiedSDK.Strings;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
    [Serializable]
    public class RasException : Exception
    {
        public RasException()
        { }

        public RasException(string message)
            : base(message)
        { }

        public RasException(string message, int errorCode)
            : base(message)
        {
            // ErrorCode and HResult receive the same value, while constructors without a code
            // leave ErrorCode at zero.
            this.HResult = this.ErrorCode = errorCode;
        }

        public RasException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            this.HResult = this.ErrorCode = errorCode;
        }

        public RasException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected RasException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Deserialization reads the code under the same table key that GetObjectData writes,
            // and a missing entry makes GetValue throw.
            HResult = ErrorCode = (int)info.GetValue(StringTable.Get(10262), typeof(int));
        }

        public int ErrorCode { get; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Not need.")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The code is stored after the base data so that the protected constructor can restore
            // it.
            info.AddValue(StringTable.Get(10262), ErrorCode, typeof(int));
        }
    }
}
