using System;
using System.Runtime.Serialization;

namespace Backend.UserApi.Responses;

/// <summary>
/// Base class for all responses.
/// </summary>
[DataContract]
public abstract class BaseResponse
{
    /// <summary>
    /// Gets the metadata of the response.
    /// </summary>
    public HttpMetadata Metadata { get; internal set; }

    /// <summary>
    /// Gets the exception that occurred while processing the request, if any.
    /// </summary>
    public Exception Exception { get; internal set; }
}
