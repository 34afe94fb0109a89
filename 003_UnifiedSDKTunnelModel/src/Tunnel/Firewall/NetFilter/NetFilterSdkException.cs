/*
 * Wraps NetFilter SDK failures in an exception that can carry a status. The internal constructor
 * turns a native status code into the managed status enum. The other constructors leave Status at
 * the enum's default value.
 */
using System;
using System.Runtime.Serialization;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  [Serializable]
  public class NetFilterSdkException : Exception
  {
    public NetFilterSdkException()
    {
    }

    public NetFilterSdkException(string message) : base(message)
    {
    }

    public NetFilterSdkException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// The status is mapped before the constructor returns, so an unknown native status makes
    /// MapStatus throw ArgumentOutOfRangeException instead of creating this exception.
    /// </summary>
    internal NetFilterSdkException(string message, NF_STATUS status) : base(message) => Status = MapStatus(status);

    protected NetFilterSdkException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    internal NetFilterSdkStatus Status { get; }

    /// <summary>
    /// Maps exactly five native codes one-to-one, and any other value is rejected.
    /// </summary>
    private static NetFilterSdkStatus MapStatus(NF_STATUS status) => status switch
    {
      NF_STATUS.NF_STATUS_SUCCESS => NetFilterSdkStatus.Success,
      NF_STATUS.NF_STATUS_FAIL => NetFilterSdkStatus.Fail,
      NF_STATUS.NF_STATUS_INVALID_ENDPOINT_ID => NetFilterSdkStatus.InvalidEndpointID,
      NF_STATUS.NF_STATUS_NOT_INITIALIZED => NetFilterSdkStatus.NotInitialized,
      NF_STATUS.NF_STATUS_IO_ERROR => NetFilterSdkStatus.IOError,
      _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown NetFilter SDK status!")
    };
  }
}
