using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Backend.UserApi.Model.Enums;
using Newtonsoft.Json;

namespace Backend.UserApi.Responses;

/// <summary>
/// Class that contains the properties each response from the server should have.
/// </summary>
[Serializable]
[DataContract]
public abstract class BaseBackendResponse : BaseResponse
{
    /// <summary>
    /// Gets a boolean value that indicates if the deserializing the response has succeeded.
    /// </summary>
    public bool DeserializingSucceeded { get; internal set; }

    /// <summary>
    /// Gets the error from the server request, if any.
    /// </summary>
    [DataMember(Name = "error")]
    public string Error { get; internal set; }

    /// <summary>
    /// Gets the raw string result from key 'result' in the JSON response object.
    /// </summary>
    [DataMember(Name = "result")]
    public string RawResult { get; internal set; }

    /// <summary>
    /// Gets the result value of <see cref="RawResult"/>.
    /// </summary>
    public ResponseResult Result { get; internal set; }

    /// <summary>
    /// Gets a boolean value indicating if the request to the server has succeeded.
    /// </summary>
    /// <remarks>
    /// <para>The request succeeds if the server response code is 200, there is no <see cref="Error"/> and <see cref="Result"/> is an accepted result.</para>
    /// </remarks>
    public virtual bool RequestSucceeded
        => Metadata?.StatusCode == System.Net.HttpStatusCode.OK
            && string.IsNullOrEmpty(this.Error)
            && (this.Result <= ResponseResult.AlreadyChanged || this.Result == ResponseResult.Unlimited);

    /// <summary>
    /// The fluent return is often discarded, so the unused-return warning is silenced instead of
    /// splitting each call into two statements.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "This is so return any BaseBackendResponse implementation inline.")]
    internal BaseBackendResponse SetError(string errorMessage = null)
    {
        // Clearing the flag here keeps an error response from reading as a successful parse even
        // if deserialization started and set it to true.
        this.DeserializingSucceeded = false;
        // A null message leaves Error empty, so RequestSucceeded can still be true when the status
        // is 200 and the result is accepted.
        this.Error = errorMessage;

        return this;
    }

    /// <summary>
    /// Both fields are set together so RawResult and Result never disagree; the caller supplies the
    /// parsed enum and no conversion happens here.
    /// </summary>
    internal BaseBackendResponse SetResult(string rawResult, ResponseResult responseResult)
    {
        this.RawResult = rawResult;
        this.Result = responseResult;
        return this;
    }

    /// <summary>
    /// The flag is set before any members are read, so a partial or failed parse still reads as
    /// succeeded unless SetError runs afterwards.
    /// </summary>
    [OnDeserializing]
    internal void OnDeserializing(StreamingContext ctx)
    {
        this.DeserializingSucceeded = true;
    }
}
