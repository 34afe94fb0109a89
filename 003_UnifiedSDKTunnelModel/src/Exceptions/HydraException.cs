/*
 * Exception type for Hydra errors with the standard constructors, including the protected one that
 * restores an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class HydraException : Exception
{
    public HydraException()
    {
    }

    public HydraException(string message)
        : base(message)
    {
    }

    public HydraException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected HydraException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
