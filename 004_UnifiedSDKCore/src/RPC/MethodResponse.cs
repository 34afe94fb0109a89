/*
 * Result code with an optional message, returned for a service call. The static properties build
 * ready-made results for common outcomes, and ServiceMethodResponse extends the type with a
 * service error.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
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

        /// <summary>
        /// A null message falls back to the enum name, so OK carries the message "Ok".
        /// </summary>
        public MethodResponse(ResponseResult result, string message)
        {
            this.Result = result;
            this.Message = message ?? result.ToString();
        }

        public ResponseResult Result { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>
        /// Copies both members from source; a null source throws NullReferenceException.
        /// </summary>
        public void CopyFrom(MethodResponse source)
        {
            this.Result = source.Result;
            this.Message = source.Message;
        }

        /// <summary>
        /// Each static property builds a new instance on every read, so a caller may change the one
        /// it got without affecting anyone else.
        /// </summary>
        public static MethodResponse OK
        {
            get
            {
                return new MethodResponse(ResponseResult.Ok, null);
            }
        }

        public static MethodResponse NotInitialized
        {
            get
            {
                return new MethodResponse(
                    ResponseResult.ServiceNotInitialized,
                    "Service is not initialized. Please to call Vpn.Initialize method first.");
            }
        }

        public static MethodResponse NotAuthorized
        {
            get
            {
                return new MethodResponse(
                    ResponseResult.NotAuthorized,
                    "This operation is not authorized. Please provide a valid access token.");
            }
        }

        public static MethodResponse Timeout
        {
            get
            {
                return new MethodResponse(ResponseResult.Timeout, "Service is not answering.");
            }
        }

        public static MethodResponse ConnectionTimeout
        {
            get
            {
                return new MethodResponse(ResponseResult.ConnectionTimeout, "Service is not available.");
            }
        }
    }
}
