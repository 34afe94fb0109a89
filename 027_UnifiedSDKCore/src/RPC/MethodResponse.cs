/*
 * Carries the outcome code and text message of an RPC call and serializes with Newtonsoft.Json.
 * The static presets build a fresh instance on every access, so a caller can change one without
 * affecting others. The copy constructor and CopyFrom copy both fields.
 */
using Newtonsoft.Json;
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC
{
    [Serializable]
    public class MethodResponse
    {
        public MethodResponse()
        {
        }

        public MethodResponse(MethodResponse source)
        {
            this.CopyFrom(source);
        }

        public MethodResponse(ResponseResult result, string message)
        {
            this.Result = result;
            // A null message falls back to the enum name. For example, OK passes null and ends up
            // with the message "Ok".
            this.Message = message ?? result.ToString();
        }

        public static MethodResponse OK => new MethodResponse(ResponseResult.Ok, null);

        public static MethodResponse NotInitialized => new MethodResponse(ResponseResult.ServiceNotInitialized, "Not initialized");

        public static MethodResponse NotAuthorized => new MethodResponse(ResponseResult.NotAuthorized, "Not authorized");

        public static MethodResponse Timeout => new MethodResponse(ResponseResult.Timeout, "Timeout");

        public static MethodResponse ConnectionTimeout => new MethodResponse(ResponseResult.ConnectionTimeout, "Connection timeout");

        public ResponseResult Result { get; set; }

        /// <summary>
        /// Only the parameterless constructor or a direct assignment can leave Message null, and a
        /// null Message is left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>
        /// A null source throws NullReferenceException.
        /// </summary>
        public void CopyFrom(MethodResponse source)
        {
            this.Result = source.Result;
            this.Message = source.Message;
        }
    }
}
