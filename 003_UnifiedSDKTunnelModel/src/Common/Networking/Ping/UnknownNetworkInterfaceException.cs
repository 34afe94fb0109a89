/*
 * Exception that can carry an interface index alongside its message and inner exception. Only the
 * two constructors that take an index set it.
 */
namespace UnifiedSDK.Tunnel.Model.Common.Networking.Ping;

[Serializable]
public class UnknownNetworkInterfaceException : Exception
{
    /// <summary>
    /// Stays -1 when one of the three constructors without an index is used.
    /// </summary>
    public int Index { get; } = -1;

    public UnknownNetworkInterfaceException()
    {
    }

    public UnknownNetworkInterfaceException(string message)
        : base(message)
    {
    }

    public UnknownNetworkInterfaceException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public UnknownNetworkInterfaceException(string message, int index)
        : base(message)
    {
        Index = index;
    }

    public UnknownNetworkInterfaceException(string message, int index, Exception innerException)
        : base(message, innerException)
    {
        Index = index;
    }
}
