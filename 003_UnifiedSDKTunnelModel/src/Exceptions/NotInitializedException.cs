/*
 * Exception for an object used before it was initialized, with a default message when none is
 * given.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class NotInitializedException : Exception
{
    public NotInitializedException()
        : base("Object is not initialized")
    {
    }

    public NotInitializedException(string message)
        : base(message)
    {
    }

    public NotInitializedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
