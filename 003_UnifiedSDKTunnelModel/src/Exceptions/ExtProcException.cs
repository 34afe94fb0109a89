/*
 * Internal exception deriving from ExternalException, so it carries an ErrorCode that the
 * message-and-code constructor sets; the SerializationInfo constructor restores an instance during
 * deserialization.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
internal sealed class ExtProcException : ExternalException
{
    internal ExtProcException()
    {
    }

    internal ExtProcException(string message)
        : base(message)
    {
    }

    internal ExtProcException(string message, Exception inner)
        : base(message, inner)
    {
    }

    internal ExtProcException(string message, int errorCode)
        : base(message, errorCode)
    {
    }

    internal ExtProcException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
