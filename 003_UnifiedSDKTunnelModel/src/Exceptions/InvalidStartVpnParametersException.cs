/*
 * Exception for invalid VPN start parameters. Error is InvalidConfiguration for every instance,
 * and the parameterless constructor gives a default message.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class InvalidStartVpnParametersException : Exception
{
    public InvalidStartVpnParametersException()
        : base("The parameters provided to start the VPN are invalid.")
    {
    }

    public InvalidStartVpnParametersException(string message)
        : base(message)
    {
    }

    public InvalidStartVpnParametersException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public OperationalError Error => OperationalError.InvalidConfiguration;
}
