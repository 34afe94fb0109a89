/*
 * Exception for network interface failures whose equality rests on its message text alone.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class NetworkInterfaceException : Exception
{
    public NetworkInterfaceException()
        : base("Cannot get Network Interface member")
    {
    }

    public NetworkInterfaceException(string message)
        : base(message)
    {
    }

    public NetworkInterfaceException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Two instances with the same Message are equal whatever their inner exceptions, so two
    /// results of GetNoInternetConnectionException compare equal; GetHashCode also uses Message to
    /// match.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is NetworkInterfaceException nix && nix.Message == this.Message;
    }

    public override int GetHashCode()
    {
        return this.Message.GetHashCode();
    }

    internal static NetworkInterfaceException GetNoInternetConnectionException()
    {
        return new NetworkInterfaceException("No internet connection");
    }
}
