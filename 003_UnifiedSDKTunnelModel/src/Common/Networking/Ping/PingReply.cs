using System.Net;
using System.Net.NetworkInformation;

namespace UnifiedSDK.Tunnel.Model.Common.Networking.Ping;

/// <summary>
///     Represents the details of a remote ping request and its <see cref="Status" />
/// </summary>
internal sealed class PingReply
{
    /// <summary>
    /// Casts the raw status straight to IPStatus and keeps no reply buffer.
    /// </summary>
    internal PingReply(
        uint nativeCode, int replystatus, IPAddress? ipAddress, TimeSpan roundTripTime)
        : this(
            nativeCode,
            (IPStatus)replystatus,
            ipAddress,
            roundTripTime,
            (byte[]?)null)
    {
    }

    /// <summary>
    /// The round-trip time arrives in whole milliseconds, so 42 becomes a TimeSpan of 42 ms.
    /// </summary>
    internal PingReply(
        uint nativeCode, int replystatus, IPAddress? ipAddress, int roundTripTime, byte[]? buffer)
        : this(
            nativeCode,
            (IPStatus)replystatus,
            ipAddress,
            TimeSpan.FromMilliseconds(roundTripTime),
            buffer)
    {
    }

    internal PingReply(IPStatus replystatus, IPAddress? ipAddress, TimeSpan roundTripTime)
        : this(replystatus, ipAddress, roundTripTime, null)
    {
    }

    internal PingReply(
        IPStatus replystatus, IPAddress? ipAddress, long roundTripTime)
        : this(replystatus, ipAddress, TimeSpan.FromMilliseconds(roundTripTime), null)
    {
    }

    internal PingReply(
        IPStatus replystatus, IPAddress? ipAddress, long roundTripTime, byte[] buffer)
        : this(replystatus, ipAddress, TimeSpan.FromMilliseconds(roundTripTime), buffer)
    {
    }

    /// <summary>
    /// With no native code given, one is derived from the status: 1 for Success and 0 for anything
    /// else.
    /// </summary>
    internal PingReply(
        IPStatus replystatus, IPAddress? ipAddress, TimeSpan roundTripTime, byte[]? buffer)
        : this((uint)(replystatus == IPStatus.Success ? 1 : 0), replystatus, ipAddress, roundTripTime, buffer)
    {
    }

    internal PingReply(
        uint nativeCode, IPStatus replystatus, IPAddress? ipAddress, TimeSpan roundTripTime, byte[]? buffer)
    {
        NativeCode = nativeCode;
        IpAddress = ipAddress;
        RoundTripTime = roundTripTime;
        Status = replystatus;
        Buffer = buffer;
    }

    /// <summary>
    /// Holds either the code the caller passed in or, when none was given, 1 for Success and 0
    /// otherwise.
    /// </summary>
    internal uint NativeCode { get; }

    ///     Gets the <see cref="IPStatus" /> of a <see cref="System.Net.NetworkInformation.Ping" /> request.
    internal IPStatus Status { get; }


    ///     Gets the remote <see cref="IPAddress" />.
    internal IPAddress? IpAddress { get; }


    ///     Gets the buffer of reply data.
    internal byte[]? Buffer { get; }


    ///     Gets the time it took to send the ping request and receive the reply.
    internal TimeSpan RoundTripTime { get; }
}
