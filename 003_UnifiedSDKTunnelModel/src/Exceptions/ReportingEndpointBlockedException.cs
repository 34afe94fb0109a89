/*
 * Exception raised when the reporting endpoint is blocked. It carries the endpoint's Uri so a
 * handler can see which address failed, and the single-argument constructor supplies a default
 * message.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Exceptions;

[Serializable]
public class ReportingEndpointBlockedException : Exception
{
    public ReportingEndpointBlockedException(Uri reportingEndpoint)
        : base("Reporting endpoint was blocked")
    {
        this.ReportingEndpoint = reportingEndpoint;
    }

    public ReportingEndpointBlockedException(string message, Uri reportingEndpoint)
        : base(message)
    {
        this.ReportingEndpoint = reportingEndpoint;
    }

    public ReportingEndpointBlockedException(string message, Uri reportingEndpoint, Exception innerException)
        : base(message, innerException)
    {
        this.ReportingEndpoint = reportingEndpoint;
    }

    public Uri ReportingEndpoint { get; }
}
