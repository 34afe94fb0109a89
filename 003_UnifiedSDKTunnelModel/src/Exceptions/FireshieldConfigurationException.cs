/*
 * Exception for an invalid Fireshield configuration. Whichever constructor is used, Error reports
 * InvalidFireshieldConfiguration, and the parameterless constructor supplies a default message.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class FireshieldConfigurationException : Exception
{
    public FireshieldConfigurationException()
        : base("Invalid Fireshield configuration")
    {
    }

    public FireshieldConfigurationException(string message)
        : base(message)
    {
    }

    public FireshieldConfigurationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public OperationalError Error => OperationalError.InvalidFireshieldConfiguration;
}
