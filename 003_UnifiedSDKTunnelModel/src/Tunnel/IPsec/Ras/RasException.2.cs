/*
 * Exception for RAS error codes. Constructors that take a code store it in both ErrorCode and
 * HResult, while the others leave ErrorCode at 0. Serialization writes ErrorCode under its own
 * name, and the deserializing constructor reads it back into both properties, so that key must be
 * present.
 */
using System;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
	[Serializable]
	public class RasException : Exception
	{
		public RasException()
		{
		}

		public RasException(string message) : base(message)
		{
		}

		public RasException(string message, int errorCode) : base(message)
		{
			HResult = ErrorCode = errorCode;
		}

		public RasException(string message, int errorCode, Exception innerException) : base(message, innerException)
		{
			HResult = ErrorCode = errorCode;
		}

		public RasException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected RasException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			HResult = ErrorCode = (int)info.GetValue(nameof(ErrorCode), typeof(int));
		}

		public int ErrorCode { get; }

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(ErrorCode), ErrorCode, typeof(int));
		}
	}
}
