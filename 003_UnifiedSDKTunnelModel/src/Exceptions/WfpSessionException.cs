/*
 * Exception for a failure to create a WFP session. Error is always WfpSessionCreationFailed, and
 * the parameterless constructor gives a default message.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class WfpSessionException : Exception
{
    public WfpSessionException()
        : base("Cannot create WFP session")
    {
    }

    public WfpSessionException(string message)
        : base(message)
    {
    }

    public WfpSessionException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public OperationalError Error => OperationalError.WfpSessionCreationFailed;
}
