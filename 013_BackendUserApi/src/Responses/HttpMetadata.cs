using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Backend.UserApi.Model.Enums;

namespace Backend.UserApi.Responses;

/// <summary>
/// Metadata from an HTTP request/response.
/// </summary>
[Serializable]
public class HttpMetadata
{
    /// <summary>
    /// Initializes a new instance of <see cref="HttpMetadata"/>.
    /// </summary>
    public HttpMetadata()
    {
        // Starting with an empty dictionary lets callers add entries without a null check, because
        // the setter is internal and outside code cannot replace it.
        this.Properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// Gets a <see cref="Dictionary{TKey,TValue}"/> of custom properties.
    /// </summary>
    public Dictionary<string, string> Properties { get; internal set; }

    /// <summary>
    /// Gets the <see cref="HttpStatusCode"/> of the request, if it reached the server.
    /// </summary>
    public HttpStatusCode? StatusCode { get; set; }

    /// <summary>
    /// Gets the <see cref="SocketError"/> code of the request.
    /// </summary>
    public SocketError? SocketCode { get; set; }

    /// <summary>
    /// Gets the unique ID of the request.
    /// </summary>
    public string RequestId { get; set; }

    /// <summary>
    /// Gets the URI of the request we generated and sent.
    /// </summary>
    public Uri RequestUri { get; set; }

    /// <summary>
    /// Gets the total duration of the request (including the deserialization of the response).
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Gets the raw result of the error response from Backend.API.
    /// </summary>
    public string RawError { get; set; }
}
