/*
 * Wraps a partner HTTP API behind typed async calls for fetching the current user, discovering VPN
 * nodes and logging in. Each public method builds a string parameter dictionary and sends it
 * through one shared path, InvokePartnerApiInternal, which calls the HTTP channel, checks the
 * response's result code and turns any failure into PartnerApiException. After every call that
 * path raises OperationInvoked if a response arrived, or OperationInvocationFailed if none did.
 * The public methods then check that the fields they need are present and map them to result
 * objects.
 */
using Foundation.Annotations;
using Foundation.Backend.Common;
using Foundation.Bcl;
using Foundation.Common.Data;
using Foundation.Common.Rpc.Authentication.Partner;
using Foundation.Common.Runtime;
using Foundation.Common.Web;
using Foundation.PartnerApi.Response;
using Foundation.PartnerApi.RoutesConfiguration;
using Foundation.PartnerApi.Serialization;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.PartnerApi
{
    public sealed class PartnerApiClient : IDisposable, IApiInvocationFailureObservable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly PartnerApiHttpChannel _httpChannel;
        private readonly PartnerApiClientChangePropagator _changePropagator;
        private readonly ClientMetadata _metadata;
        /// <summary>
        /// Virtual location names listed in the constructor; ProvideVpnNodes uses it to decide
        /// whether to send the location parameter. Ordinal comparison makes matching
        /// case-sensitive.
        /// </summary>
        private readonly HashSet<string> _knownVirtualLocations;
        
        /// <summary>
        /// Raised when a response was received, even if its result code was an error; in that case
        /// the args also carry the exception.
        /// </summary>
        public event EventHandler<ApiOperationInvokedEventArgs>? OperationInvoked;
        /// <summary>
        /// Raised only when no response object was obtained, for example when the channel itself
        /// threw.
        /// </summary>
        public event EventHandler<ApiOperationInvocationFailedEventArgs>? OperationInvocationFailed;

        public PartnerApiClient(IValueProvider<Uri> baseEndpoint, IHttpChannelFactory channelFactory,
            ClientMetadata metadata)
        {
            // This set is filled before the argument checks, so it exists even when a check below
            // throws.
            _knownVirtualLocations = new HashSet<string>(new[]
            {
                "anvilcloud-pv-ohg-1",
                "anvilcloud-nv-lvs-1",
                "anvilcloud-nv-lv3-1",
                "anvilcloud-nv-tok-1",
                "anvilcloud-nv-chi-2",
                "anvilcloud-nv-mrs-1"
            }, StringComparer.Ordinal);
            Check.NotNull(baseEndpoint, nameof(baseEndpoint));
            Check.NotNull(channelFactory, nameof(channelFactory));
            Check.NotNull(metadata, nameof(metadata));

            // The channel and the change propagator share the same base endpoint provider, and the
            // propagator is also given the channel.
            _httpChannel = new PartnerApiHttpChannel(baseEndpoint, channelFactory);
            _changePropagator = new PartnerApiClientChangePropagator(baseEndpoint, _httpChannel);
            _metadata = metadata;
        }

        public void Dispose()
        {
            // The propagator was built over the channel, so it is disposed first, while the
            // channel is still alive.
            _changePropagator.Dispose();
            _httpChannel.Dispose();
        }

        public async Task<PartnerUserInfo> GetCurrentUser(string accessToken, object? tag, CancellationToken cancellationToken)
        {
            var requestParameters = new Dictionary<string, string>
            {
                { PartnerApiParameterName.AccessToken, accessToken }
            };

            var response = await InvokePartnerApiInternal<GetCurrentUserResponseDto>(
                PartnerApiResourceName.GetCurrentUser,
                requestParameters,
                HttpMethod.Get,
                tag, cancellationToken).ConfigureAwait(false);

            // A success result code does not ensure the subscriber block is present, so its
            // absence is reported as PartnerApiException tagged with the resource.
            var subscriber = response.Data.Subscriber;
            if (subscriber == null)
            {
                throw new PartnerApiException("Expected subscriber data to be present")
                {
                    Resource = PartnerApiResourceName.GetCurrentUser
                };
            }

            return new PartnerUserInfo
            {
                Name = subscriber.Name,
                AuthenticationMethod = ParsePartnerApiAuthenticationMethod(subscriber.AuthMethod)
            };
        }

        public async Task<VpnNodeDiscoveryResult> ProvideVpnNodes(string accessToken,  string virtualLocation,
            object? tag, CancellationToken cancellationToken)
        {
            var requestParameters = new Dictionary<string, string>
            {
                { PartnerApiParameterName.AccessToken, accessToken },
                { PartnerApiParameterName.AccessTokenType, PartnerAccessTokenType.HashedDeviceInfo },
                { PartnerApiParameterName.HydraRoutes, PartnerApiParameterValue.Enabled },
                { PartnerApiParameterName.ClientVersion, _metadata.ProductVersion.ToString(3) }
            };

            // The location is sent only when it is not in the known set. For a name in the set,
            // the request carries no location parameter at all.
            if (_knownVirtualLocations.Contains(virtualLocation) == false)
                requestParameters.Add(PartnerApiParameterName.VirtualLocation, virtualLocation);

            var response = await InvokePartnerApiInternal<ProvideVpnNodesResponseDto>(
                PartnerApiResourceName.ProvideVpnNodes,
                requestParameters, HttpMethod.Get, tag, cancellationToken).ConfigureAwait(false);

            // Throws PartnerApiException for the first missing field, checked in the order
            // username, password, routes. The tuple it returns holds only non-null values.
            var (username, password, hydraRoutesList) = ValidateProvideVpnNodesResponse(response.Data,
                PartnerApiResourceName.ProvideVpnNodes);
            
            // The same JToken is both parsed into a routes configuration and serialized back to
            // compact JSON, so the result carries the parsed form and the exact text the server
            // sent.
            var hydraRoutesConfiguration = HydraRoutesConfigurationLoader.Load(hydraRoutesList);

            var hydraRoutesSerializedString = hydraRoutesList.ToString(Newtonsoft.Json.Formatting.None);

            return new VpnNodeDiscoveryResult(username, password, hydraRoutesConfiguration, hydraRoutesSerializedString);
        }

        /// <summary>
        /// Only presence is checked here; empty strings and an empty routes token pass. The
        /// resource argument only tags the exceptions.
        /// </summary>
        private static (string username, string password, JToken hydraRoutesList) ValidateProvideVpnNodesResponse(
            ProvideVpnNodesResponseDto responseData, string resource)
        {
            string? username;
            string? password;
            JToken? hydraRoutesList;

            username = responseData.Username;
            if (username == null)
                throw new PartnerApiException(nameof(username) + " is null")
                {
                    Resource = resource
                };

            password = responseData.Password;
            if (password == null)
                throw new PartnerApiException(nameof(password) + " is null")
                {
                    Resource = resource
                };

            hydraRoutesList = responseData.HydraRoutes;
            if (hydraRoutesList == null)
                throw new PartnerApiException(PartnerApiParameterName.HydraRoutes + " is null")
                {
                    Resource = resource
                };

            return (username, password, hydraRoutesList);
        }

        public async Task<PartnerAuthenticationResult> QueryVpnAuthentication(PartnerAuthenticationParameters parameters,
            object? tag, CancellationToken cancellationToken)
        {
            Check.NotNull(parameters, nameof(parameters));

            var requestParameters = new Dictionary<string, string>
            {
                { PartnerApiParameterName.AuthMethod, PartnerApiAuthenticationMethodToString(parameters.AuthenticationMethod) },
                { PartnerApiParameterName.AccessToken, parameters.AccessToken},
                { PartnerApiParameterName.DeviceId, GetUniqueDeviceId() },
                { PartnerApiParameterName.AccessTokenType, PartnerAccessTokenType.HashedDeviceInfo },
                { PartnerApiParameterName.AppVersion, GetAppVersion() },
                { PartnerApiParameterName.CarrierId, CarrierID },
                { PartnerApiParameterName.TimeZone, _metadata.TimeZone.Value }
            };

            var response = await InvokePartnerApiInternal<LoginResponseDto>(PartnerApiResourceName.Login,
                    requestParameters, HttpMethod.Post, tag, cancellationToken).ConfigureAwait(false);

            var accessToken = response.Data.AccessToken;
            if (accessToken == null)
            {
                throw new PartnerApiException(nameof(accessToken) + " is null")
                {
                    Resource = PartnerApiResourceName.Login
                };
            }

            return new PartnerAuthenticationResult
            {
                AccessToken = accessToken
            };
        }

        /// <summary>
        /// The path is built as "api/v1/" plus the resource name. CallerMemberName fills
        /// operationName with the public method's name, such as "QueryVpnAuthentication", which the
        /// events then report.
        /// </summary>
        private async Task<PartnerApiResponse<TResponseData>> InvokePartnerApiInternal<TResponseData>(string resource, 
            Dictionary<string, string> requestParameters, HttpMethod method, object? tag, CancellationToken cancellationToken,
            [CallerMemberName] string operationName = "") where TResponseData : PartnerApiResponseDto
        {
            PartnerApiResponse<TResponseData>? result = null;
            Exception? exception = null;
            try
            {
                result = await _httpChannel.Invoke<TResponseData>(method, $"api/v1/{resource}", requestParameters,
                    cancellationToken);

                // A response whose result code is not Ok throws here. In that case result is
                // already set, so the finally block still reports it through OperationInvoked.
                ValidatePartnerApiResult(result.Data, resource);

                return result;
            }
            catch (PartnerApiException e)
            {
                exception = e;
                // A PartnerApiException from the channel or from validation is rethrown as is,
                // keeping the original stack.
                throw;
            }
            catch (Exception e)
            {
                exception = e;
                // Any other exception, including cancellation, is wrapped so callers only see
                // PartnerApiException tagged with the resource. The events receive the original
                // exception, not this wrapper.
                throw new PartnerApiException(e.Message, e)
                {
                    Resource = resource
                };
            }
            finally
            {
                // There are three outcomes: a response with Ok gives OperationInvoked with no
                // exception; a response with an error code gives OperationInvoked with the
                // exception; no response gives OperationInvocationFailed.
                if (result != null)
                {
                    var eventArgs = new ApiOperationInvokedEventArgs
                    {
                        Metadata = result.Metadata,
                        OperationName = operationName,
                        Tag = tag
                    };

                    if (exception != null)
                    {
                        eventArgs.Exception = exception;
                    }

                    OnOperationInvoked(eventArgs);
                }
                else
                {
                    if (exception != null)
                    {
                        OnOperationInvocationFailed(new ApiOperationInvocationFailedEventArgs(exception, operationName, tag));
                    }
                }
            }
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed. This runs inside the finally block, so an
        /// exception here would otherwise replace the call's own result or exception.
        /// </summary>
        private void OnOperationInvoked(ApiOperationInvokedEventArgs e)
        {
            try
            {
                OperationInvoked?.Invoke(this, e);
            }
            catch (Exception e1)
            {
                Logger.Error(e1, "An exception was thrown while handling the {0} event", nameof(OperationInvoked));
            }
        }

        private void OnOperationInvocationFailed(ApiOperationInvocationFailedEventArgs e)
        {
            try
            {
                OperationInvocationFailed?.Invoke(this, e);
            }
            catch (Exception e1)
            {
                Logger.Error(e1, "An exception was thrown while handling the {0} event", nameof(OperationInvocationFailed));
            }
        }

        /// <summary>
        /// These wire strings must match the ones ParsePartnerApiAuthenticationMethod accepts, so a
        /// round trip keeps the method.
        /// </summary>
        private static string PartnerApiAuthenticationMethodToString(PartnerAuthenticationMethod method)
        {
            switch (method)
            {
                case PartnerAuthenticationMethod.Email: return "email";
                case PartnerAuthenticationMethod.PhoneNumber: return "phone_number";
                default: throw new InvalidOperationException("Unsupported partner authentication method");
            }
        }

        private static PartnerAuthenticationMethod ParsePartnerApiAuthenticationMethod(string method)
        {
            switch (method)
            {
                case "email": return PartnerAuthenticationMethod.Email;
                case "phone_number": return PartnerAuthenticationMethod.PhoneNumber;
            }

            // Unlike the reverse mapping, this one is reached for any string not matched above,
            // and null gives a message with nothing after the colon.
            throw new InvalidOperationException("Unknown authentication method: " + method);
        }

        private static void ValidatePartnerApiResult(PartnerApiResponseDto result, string resource)
        {
            // The message joins the code and the server's error text, and both are also passed as
            // separate values for callers that inspect them.
            if (result.Result != PartnerApiResultCode.Ok)
                throw new PartnerApiException($"Partner API returned error code {result.Result}: {result.Error}", result.Result, result.Error)
                {
                    Resource = resource
                };
        }

        private string GetUniqueDeviceId()
        {
            // Combines the carrier id and the device hash with a hyphen, for example "c1" and "ab"
            // give "c1-ab". The hash provider is read on every call.
            return CarrierID + "-" + _metadata.DeviceHash.Value;
        }

        private string CarrierID => _metadata.PartnerApiCarrierID;

        private static string GetAppVersion()
        {
            // The value is the OS major.minor.build, a hyphen, then whatever
            // OsVersion.Architecture formats to.
            var version = Environment.OSVersion.Version.ToString(3);
            var result = string.Format("{0}-{1}", version, OsVersion.Architecture);
            // The result is capped at 15 characters. A 10-character version plus the hyphen plus a
            // 5-character architecture makes 16 characters, so the last character of the
            // architecture is dropped.
            return result.Length > 15 ? result.Substring(0, 15) : result;
        }
    }
}
