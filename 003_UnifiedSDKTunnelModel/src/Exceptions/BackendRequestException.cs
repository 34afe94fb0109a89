/*
 * Exception for a failed backend request, built either from a ResponseResult with a message or
 * from a BaseBackendResponse. When a response is given, the message defaults to the response's
 * Error, or to its RawResult when Error is null. An explicit non-null message takes precedence
 * over both.
 */
using System;
using Backend.UserApi.Responses;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Exceptions
{
    [Serializable]
    public class BackendRequestException : Exception
    {
        /// <summary>
        /// Set only by the first constructor; it is read only when no BaseBackendResponse is
        /// present.
        /// </summary>
        private readonly ResponseResult result;

        public BackendRequestException(ResponseResult result, string message)
            : base(message)
        {
            this.result = result;
        }

        public BackendRequestException(BaseBackendResponse response)
            : base(response.Error ?? response.RawResult)
        {
            Check.NotNull(response, nameof(response));
            this.BaseBackendResponse = response;
        }

        public BackendRequestException(BaseBackendResponse response, Exception innerException)
            : base(response.Error ?? response.RawResult, innerException)
        {
            Check.NotNull(response, nameof(response));
            this.BaseBackendResponse = response;
        }

        public BackendRequestException(string message, BaseBackendResponse response)
            : base(message ?? response.Error ?? response.RawResult)
        {
            Check.NotNull(response, nameof(response));
            this.BaseBackendResponse = response;
        }

        public BackendRequestException(string message, BaseBackendResponse response, Exception innerException)
            : base(message ?? response.Error ?? response.RawResult, innerException)
        {
            Check.NotNull(response, nameof(response));
            this.BaseBackendResponse = response;
        }

        /// <summary>
        /// With a response, this is its Result converted by ToCore; otherwise it is the stored
        /// ResponseResult.
        /// </summary>
        public ResponseResult Result => this.BaseBackendResponse?.Result.ToCore() ?? result;

        public BaseBackendResponse BaseBackendResponse { get; }
    }
}
