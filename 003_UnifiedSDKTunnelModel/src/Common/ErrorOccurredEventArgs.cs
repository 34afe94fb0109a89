using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Common;

/// <summary>
/// Event data for an operational error.
/// </summary>
public class ErrorOccurredEventArgs : EventArgs
{
    internal ErrorOccurredEventArgs(OperationalError error, string? message)
    {
        Error   = error;
        Message = message;
    }

    /// <summary>
    /// Gets the error that occurred.
    /// </summary>
    public OperationalError Error { get; }
        
    /// <summary>
    /// Gets the error message.
    /// </summary>
    public string? Message { get; }

    public override bool Equals(object? obj)
    {
        return obj is ErrorOccurredEventArgs e && e.Error == Error     &&
               e.Message == Message;
    }

    public override int GetHashCode()
    {
        // Joins the enum's name with the message, a null message counting as empty. Equal Error
        // and Message therefore always give equal hashes, matching Equals.
        return (Error + (Message ?? string.Empty) ?? string.Empty).GetHashCode();
    }
}
