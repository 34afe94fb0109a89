/*
 * MethodResponse with an added ServiceError code. The parameterless constructor sets it to None,
 * and the copy constructor takes Result and Message from an existing response.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC
{
    [Serializable]
    public class ServiceMethodResponse : MethodResponse
    {
        public ServiceMethodResponse()
        {
            ServiceError = UnifiedSDK.Core.Model.Enums.ServiceError.None;
        }

        public ServiceMethodResponse(MethodResponse source, ServiceError error)
            : base(source)
        {
            ServiceError = error;
        }

        public ServiceMethodResponse(ResponseResult result, ServiceError error, string message) : base(result, message)
        {
            this.ServiceError = error;
        }

        /// <summary>
        /// Nullable, so code reading it must allow null even though each constructor here sets a
        /// value.
        /// </summary>
        public ServiceError? ServiceError { get; set; }
    }
}
