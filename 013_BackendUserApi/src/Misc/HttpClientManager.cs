/*
 * Sends HTTP GET and POST requests to a backend whose base addresses sit in a static, ordered
 * list, and checks whether the internet or the backend can be reached. InitializeWithBaseAddress
 * or InitializeWithReserveAddresses must run first, because they validate the addresses, store the
 * IDnsResolver that every resolving method dereferences, and resolve all stored hosts. With
 * UseCustomHttpClientHandler off, requests use a plain HttpClientHandler. With it on, PostAsync
 * and the token-taking GetAsync walk a Rotator over the base addresses, pin each connection to one
 * resolved IP, and go on to the next base address once every IP of the current one has failed.
 * Running out of base addresses resets the current index to 0 and throws an AggregateException of
 * the collected failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Backend.UserApi.Model;
using Backend.UserApi.Model.Exceptions;
using Backend.UserApi.Model.Network;
using Backend.UserApi.Responses;

#pragma warning disable CS8632

namespace Backend.UserApi.Misc
{
    public static class HttpClientManager
    {
        /// <summary>
        /// Ordered list of backend base addresses with no duplicates added by the methods here;
        /// InitializeWithReserveAddresses puts the caller's base address at index 0, and
        /// CurrentBaseUriIndex points into this list.
        /// </summary>
        internal static readonly List<Uri> BaseAddressesCollection;

        /// <summary>
        /// Used only to turn the percent-decoded user info of a URI into bytes for the Basic
        /// authorization header.
        /// </summary>
        private static readonly Encoding Encoding;

        /// <summary>
        /// Applied to every HttpClient built here, so each single attempt, not a whole rotation, is
        /// bounded by this value.
        /// </summary>
        private static readonly TimeSpan Timeout;

        /// <summary>
        /// Hosts resolved by CheckInternetConnection to decide that name resolution, and thus the
        /// internet, works at all.
        /// </summary>
        private static readonly List<Uri> DefaultInternetCheckAddresses;

        /// <summary>
        /// Reserve list that InitializeWithBaseAddress appends after the caller's base address.
        /// </summary>
        private static readonly List<Uri> BackendReserveAddresses;

        /// <summary>
        /// AsReadOnly returns a read-only view over the live list, not a copy.
        /// </summary>
        public static IReadOnlyCollection<Uri> InternetCheckAddresses => DefaultInternetCheckAddresses.AsReadOnly();

        /// <summary>
        /// Returns a snapshot copy in the order a Rotator built from the current index yields, so
        /// later changes to the list do not show in the returned collection.
        /// </summary>
        public static IReadOnlyCollection<Uri> BackendAddresses
        {
            get
            {
                var urlList = new List<Uri>();

                foreach (var uri in new Rotator<Uri>(BaseAddressesCollection, CurrentBaseUriIndex))
                {
                    urlList.Add(uri);
                }

                return urlList.AsReadOnly();
            }
        }

        /// <summary>
        /// When true, requests are retried across base addresses and resolved IPs; when false, each
        /// request is a single attempt through the default handler.
        /// </summary>
        internal static bool UseCustomHttpClientHandler { get; set; }

        /// <summary>
        /// Copied onto every handler built by BuildHttpClientHandler.
        /// </summary>
        internal static bool UseProxy { get; set; }

        /// <summary>
        /// Interlocked keeps reads and writes of the shared index atomic across threads;
        /// CompareExchange with 0, 0 writes back only a 0 that is already there, so it acts as a
        /// plain atomic read.
        /// </summary>
        internal static int CurrentBaseUriIndex
        {
            get => Interlocked.CompareExchange(ref CurrentUriIndex, 0, 0);
            set => Interlocked.Exchange(ref CurrentUriIndex, value);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException while the list is empty, that is before
        /// initialization.
        /// </summary>
        internal static Uri CurrentBaseUri => BaseAddressesCollection[CurrentBaseUriIndex];

        /// <summary>
        /// Stays null until RegisterLogger runs; every log call uses the null-conditional operator,
        /// so logging is simply skipped until then.
        /// </summary>
        private static ILogger? Logger = default;

        private static int CurrentUriIndex = 0;

        /// <summary>
        /// Assigned only in InitializeWithReserveAddresses; every method that resolves uses it with
        /// the null-forgiving operator and so depends on that call having run.
        /// </summary>
        private static IDnsResolver? Resolver = default;

        public static void RegisterLogger(ILoggerFactory factory)
        {
            // A null factory leaves Logger null, which turns logging off. The category is the full
            // type name.
            Logger = factory?.CreateLogger(typeof(HttpClientManager).FullName ?? string.Empty);
        }

        /// <summary>
        /// Post with a body and no bearer token.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content, CancellationToken token)
        {
            return PostAsync(uri, null, content, token);
        }

        /// <summary>
        /// Post with a bearer token and no body.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(Uri uri, string accessToken, CancellationToken token)
        {
            return PostAsync(uri, accessToken, null, token);
        }

        /// <summary>
        /// Starts a fresh rotation: passing null for the rotator and the exception list makes
        /// PostAsyncInternal create both.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(Uri uri, string? accessToken, HttpContent? content, CancellationToken token)
        {
            return PostAsyncInternal(uri, accessToken, content, null, null, token);
        }

        /// <summary>
        /// The GET counterpart of PostAsync, with rotation across base addresses when the custom
        /// handler is on.
        /// </summary>
        public static Task<HttpResponseMessage> GetAsync(Uri uri, string accessToken, CancellationToken token)
        {
            return GetAsyncInternal(uri, accessToken, null, null, token);
        }

        /// <summary>
        /// Goes straight to the default handler with no rotation and no pinned IP, whatever
        /// UseCustomHttpClientHandler says.
        /// </summary>
        public static async Task<HttpResponseMessage> GetAsync(Uri uri, CancellationToken token)
        {
            return await GetWithAddressAsyncInternal(uri, null, null, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns as soon as one check succeeds and throws only the last recorded failure. If
        /// nothing fails and nothing succeeds, for example with an empty base list or resolutions
        /// that return no addresses, it returns normally.
        /// </summary>
        public static void CheckInternetConnection()
        {
            Exception? exception = null;

            // The public DNS check runs only in default-handler mode. In custom mode the code goes
            // straight to probing the backend addresses.
            if (!UseCustomHttpClientHandler)
            {
                foreach (var uri in DefaultInternetCheckAddresses)
                {
                    try
                    {
                        // A successful resolution of any one check host counts as a working
                        // connection. A failure here is logged but not stored in exception, so it
                        // can never be the one rethrown.
                        Resolver!.Resolve(uri.Host, true, null, null);
                        return;
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex) // system dns server busy
                    {
                        Logger?.LogDebug(ex, $"Excetion occurred when resolving host name {uri.Host}");
                    }
                }
            }

            // Second stage: resolve each base host and probe every address it resolves to with
            // Ping, stopping at the first address that answers.
            foreach (var uri in new Rotator<Uri>(BaseAddressesCollection, CurrentBaseUriIndex))
            {
                try
                {
                    var resolvingResult = Resolver!.Resolve(uri.Host, false, null, null);

                    foreach (var address in resolvingResult.AllResolvedAddressList)
                    {
                        try
                        {
                            Ping(uri, address);
                            return;
                        }
                        catch (Exception ex)
                        {
                            Logger?.LogDebug(ex, $"Ping failed for address {address}");
                            // Only the most recent failure is kept, so the exception thrown at the
                            // end belongs to the last address or host tried.
                            exception = ex;
                        }
                    }
                }
                catch (Exception ex) // system dns server busy
                {
                    Logger?.LogDebug(ex, $"Excetion occurred when resolving base uri {uri.Host}");
                    exception = ex;
                }
            }

            if (exception != null)
            {
                // Rethrows with the original stack trace kept, rather than starting a new one
                // here.
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }

        /// <summary>
        /// Checks every URI before it throws, so the caller gets all the bad ones at once. For
        /// example, two invalid URIs out of three give one AggregateUriValidationException holding
        /// two inner exceptions.
        /// </summary>
        public static void ValidateUris(IEnumerable<Uri> uris)
        {
            var aggregateExceptions = new List<Exception>();

            foreach (var uri in uris)
            {
                try
                {
                    try
                    {
                        ValidateUri(uri);
                    }
                    catch (UriValidationException ex)
                    {
                        // Expected validation failures are collected as they are.
                        aggregateExceptions.Add(ex);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is wrapped so that it names the URI. If building that
                        // wrapper throws too, as with a null entry, the outer catch still records
                        // it and the loop goes on.
                        throw new UriValidationException(uri.ToString(), ex.Message, ex);
                    }
                }
                catch (Exception ex)
                {
                    aggregateExceptions.Add(ex);
                }
            }

            if (aggregateExceptions.Count > 0)
            {
                throw new AggregateUriValidationException($"{nameof(UriValidationException)}s found.", aggregateExceptions);
            }
        }

        public static void ValidateUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                throw new UriValidationException(uri.ToString(), "The URI provided is not an absolute URI.");
            }

            switch (uri.Scheme)
            {
                case "http":
                case "https":
                    break;
                default:
                    throw new UriValidationException(uri.ToString(), $"Only http and https schemes are acceptable. The scheme in provided URI is {uri.Scheme}");
            }
        }

        internal static void InitializeWithBaseAddress(Uri baseUri, IDnsResolver resolver)
        {
            // Uses the static reserve list as the fallback addresses.
            InitializeWithReserveAddresses(baseUri, BackendReserveAddresses, resolver);
        }

        internal static void InitializeWithReserveAddresses(Uri baseUri, IEnumerable<Uri> reserveUris, IDnsResolver resolver)
        {
            // The caller's base address comes first and Distinct drops repeats, so a base address
            // that is also a reserve is stored only once, at index 0.
            var uris = new[] { baseUri }.Concat(reserveUris).Distinct();

            // Validates before any shared state changes, so an invalid list leaves the previous
            // addresses, index and resolver in place.
            ValidateUris(uris);

            // The resolver must be set before ResolveAllStoredAddresses, which dereferences it.
            Resolver = resolver;
            BaseAddressesCollection.Clear();
            // Reset before the list is refilled, so the index can never point past the new
            // contents.
            CurrentBaseUriIndex = 0;
            BaseAddressesCollection.AddRange(uris);
            ResolveAllStoredAddresses();
        }

        /// <summary>
        /// Resolves every stored backend host and internet check host in one bulk call. Failures
        /// are only logged, so this never throws.
        /// </summary>
        internal static void ResolveAllStoredAddresses()
        {
            // The union is taken over whole URIs, so two base addresses on the same host with
            // different paths still send that host name twice.
            BulkResolve(BaseAddressesCollection
                                .Union(DefaultInternetCheckAddresses)
                                .Select(x => x.Host)
                                .ToList());
        }

        /// <summary>
        /// A new address is inserted at index 0 and becomes current. An address already in the list
        /// keeps its position, and the current index does not move to it.
        /// </summary>
        internal static void UpdateBaseAddress(Uri baseUri)
        {
            ValidateUri(baseUri);

            if (BaseAddressesCollection.IndexOf(baseUri) < 0)
            {
                CurrentBaseUriIndex = 0;
                BaseAddressesCollection.Insert(CurrentBaseUriIndex, baseUri);
            }

            ResolveWithoutException(baseUri.Host);
        }

        /// <summary>
        /// Validates all reserves first, so an invalid entry adds none of them, then appends only
        /// those not already stored. Because IndexOf sees earlier additions, duplicates within the
        /// argument are added once.
        /// </summary>
        internal static void UpdateReserveBackendAddresses(IEnumerable<Uri> reserveUris)
        {
            ValidateUris(reserveUris);
            BulkResolve(reserveUris.Select(x => x.Host).ToList());

            foreach (var uri in reserveUris)
            {
                if (BaseAddressesCollection.IndexOf(uri) < 0)
                {
                    BaseAddressesCollection.Add(uri);
                }
            }
        }

        /// <summary>
        /// Sends one POST to the URI's own host with no rotation over base addresses. Custom mode
        /// tries each IP the resolver returns for that host. An empty result, or failure on every
        /// IP, becomes BackendAddressBlockedException, with the last failure as its inner exception
        /// when there is one.
        /// </summary>
        internal static async Task<HttpResponseMessage> PostWithAddressAsync(Uri uri, HttpContent? content, CancellationToken token)
        {
            if (UseCustomHttpClientHandler)
            {
                var hostResolvingResult = await Resolver!
                    .ResolveAsync(uri.Host, false, null, null).ConfigureAwait(false);

                using var backendAddressEnumerator = hostResolvingResult.AllResolvedAddressList.GetEnumerator();

                Exception? innerException = null;

                while (backendAddressEnumerator.MoveNext())
                {
                    var address = backendAddressEnumerator.Current;

                    try
                    {
                        return await PostWithAddressAsyncInternal(uri, null, address, content, token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        innerException = ex;
                    }
                }

                if (innerException != null)
                    throw new BackendAddressBlockedException($"Backend address {uri.Host} is determined to be blocked.", uri, innerException);

                throw new BackendAddressBlockedException($"Backend address {uri.Host} is determined to be blocked.", uri);
            }

            // Default mode starts a background resolution of the host without awaiting it, so the
            // request itself does not wait for it.
            Task.Run(() => ResolveWithoutException(uri.Host));

            return await PostWithAddressAsyncInternal(uri, null, null, content, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolution for its side effect only. Cancellation is ignored without logging and any
        /// other failure is logged at debug level, so callers never see an exception.
        /// </summary>
        private static void ResolveWithoutException(string host)
        {
            try
            {
                Resolver!.Resolve(host, false, null, null);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger?.LogDebug(ex, $"Excetion occurred when resolving host name {host}");
            }
        }

        /// <summary>
        /// The bulk counterpart of ResolveWithoutException, with the same swallowing of exceptions.
        /// </summary>
        private static void BulkResolve(List<string> hostnames)
        {
            try
            {
                Resolver!.Resolve(hostnames, false, null);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Logger?.LogDebug(ex, $"Excetion occurred when resolving multiple host names {string.Join(", ", hostnames)}");
            }
        }

        /// <summary>
        /// Each call takes one more base address from the rotator and tries every IP of that host.
        /// Failing on all of them, it records the last error and calls itself with the same
        /// rotator, so the depth is at most the number of base addresses. It ends in a response or
        /// in the exception thrown by GetNextHostEntry once the rotator runs out.
        /// </summary>
        private static async Task<HttpResponseMessage> PostAsyncInternal(Uri uri, string? accessToken, HttpContent? content,
            Rotator<Uri>? backendAddressRotator, List<Exception>? aggregateExceptions, CancellationToken token)
        {
            // The flag is read once, so a change made by another thread during the rotation does
            // not switch modes halfway through.
            var useCustomHandler = UseCustomHttpClientHandler;

            if (!useCustomHandler)
            {
                return await PostWithAddressAsyncInternal(uri, accessToken, null, content, token).ConfigureAwait(false);
            }

            // Only the first call of a rotation gets here with nulls. Recursive calls pass the
            // same rotator and list, so progress and errors carry over.
            if (backendAddressRotator == null || aggregateExceptions == null)
            {
                backendAddressRotator = new Rotator<Uri>(BaseAddressesCollection, CurrentBaseUriIndex);
                aggregateExceptions = new List<Exception>();
            }

            // The IPs come from the rotator's current base host, while the request still targets
            // the given URI. The pinned handler connects that URI's host to each of these IPs in
            // turn.
            var hostResolvingResult = GetNextHostEntry(uri, backendAddressRotator, ref aggregateExceptions, useCustomHandler);

            using (var backendAddressEnumerator = hostResolvingResult.AllResolvedAddressList.GetEnumerator())
            {
                Exception? innerException = null;

                while (backendAddressEnumerator.MoveNext())
                {
                    var address = backendAddressEnumerator.Current;

                    try
                    {
                        return await PostWithAddressAsyncInternal(uri, accessToken, address, content, token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        innerException = ex;
                    }
                }

                if (innerException != null)
                    aggregateExceptions!.Add(innerException);
            }

            return
                await PostAsyncInternal(uri, accessToken, content, backendAddressRotator, aggregateExceptions, token)
                    .ConfigureAwait(false);
        }

        /// <summary>
        /// Advances the rotator until some base host yields a host entry. A host whose lookup
        /// throws, or returns null, is skipped. Each throwing lookup adds a
        /// BackendApiRequestException to aggregateExceptions, which is passed by ref so that a list
        /// created here reaches the caller.
        /// </summary>
        private static HostEntry GetNextHostEntry(Uri uri, Rotator<Uri> backendAddressRotator, ref List<Exception>? aggregateExceptions, bool useCustomHandler)
        {
            HostEntry? hostResolvingResult = null;

            do
            {
                if (!backendAddressRotator.MoveNext())
                {
                    // Running out of addresses resets the shared index to 0 before throwing.
                    CurrentBaseUriIndex = 0;

                    var exceptionMsg = string.Format("Backend server {0} might be blocked. (UseCustomHttpClientHandler={1})",
                        string.Join(", ", BaseAddressesCollection), useCustomHandler);
                    Logger?.LogDebug(exceptionMsg);

                    // Both callers pass a non-null list, so from them this throws
                    // AggregateException. BackendAddressBlockedException is reached only when the
                    // list is null.
                    if (aggregateExceptions != null)
                        throw new AggregateException(exceptionMsg, aggregateExceptions);
                    throw new BackendAddressBlockedException(exceptionMsg, uri);
                }

                try
                {
                    // Custom mode reads the resolver's cache rather than resolving afresh. That is
                    // why the initialization and update methods resolve their hosts up front.
                    hostResolvingResult = useCustomHandler
                        ? Resolver!.FromCache(backendAddressRotator.Current.Host)
                        : Resolver!.Resolve(backendAddressRotator.Current.Host, false, null, null);
                }
                catch (Exception ex)
                {
                    Logger?.LogDebug(ex, $"Failed to retrieve IP address for {backendAddressRotator.Current.Host}, use default behavior (UseCustomHttpClientHandler={useCustomHandler});");

                    var metadata = new HttpMetadata
                    {
                        Duration = TimeSpan.Zero,
                        RequestUri = backendAddressRotator.CurrentOrDefault() ?? uri,
                        SocketCode = (ex as SocketException)?.SocketErrorCode ?? (ex.InnerException as SocketException)?.SocketErrorCode,
                    };

                    // Host not found may mean the whole connection is down.
                    // EnsureInternetConnection then throws straight out of the loop, so the
                    // remaining base addresses are not tried.
                    if (metadata.SocketCode == SocketError.HostNotFound)
                    {
                        EnsureInternetConnection(metadata);
                    }

                    // Throwing and catching at once gives the exception a stack trace before it is
                    // stored.
                    try
                    {
                        throw new BackendApiRequestException(metadata, ex);
                    }
                    catch (BackendApiRequestException requestException)
                    {
                        if (aggregateExceptions == null)
                            aggregateExceptions = new List<Exception>(1) { requestException };
                        else
                            aggregateExceptions.Add(requestException);
                    }
                }
            } while (hostResolvingResult == null);

            return hostResolvingResult;
        }

        /// <summary>
        /// Turns a failed CheckInternetConnection into a BackendApiRequestException whose socket
        /// code is that of the connectivity failure, or null when that failure was not a
        /// SocketException.
        /// </summary>
        private static void EnsureInternetConnection(HttpMetadata metadata)
        {
            try
            {
                CheckInternetConnection();
            }
            catch (Exception ex)
            {
                metadata.SocketCode = (ex as SocketException)?.SocketErrorCode;
                throw new BackendApiRequestException(metadata, ex);
            }
        }

        /// <summary>
        /// Mirrors PostAsyncInternal for GET: one base address per call, every IP of it tried, then
        /// a recursive call with the same rotator and error list.
        /// </summary>
        private static async Task<HttpResponseMessage> GetAsyncInternal(Uri uri, string accessToken,
            Rotator<Uri>? backendAddressRotator, List<Exception>? aggregateExceptions, CancellationToken token)
        {
            var useCustomHandler = UseCustomHttpClientHandler;

            if (!useCustomHandler)
            {
                return await GetWithAddressAsyncInternal(uri, accessToken, null, token).ConfigureAwait(false);
            }

            if (backendAddressRotator == null || aggregateExceptions == null)
            {
                backendAddressRotator = new Rotator<Uri>(BaseAddressesCollection, CurrentBaseUriIndex);
                aggregateExceptions = new List<Exception>();
            }

            var hostResolvingResult = GetNextHostEntry(uri, backendAddressRotator, ref aggregateExceptions, useCustomHandler);

            using (var backendAddressEnumerator = hostResolvingResult.AllResolvedAddressList.GetEnumerator())
            {
                Exception? innerException = null;

                while (backendAddressEnumerator.MoveNext())
                {
                    var address = backendAddressEnumerator.Current;

                    try
                    {
                        return await GetWithAddressAsyncInternal(uri, accessToken, address, token).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        innerException = ex;
                    }
                }

                if (innerException != null)
                    aggregateExceptions!.Add(innerException);
            }

            return await GetAsyncInternal(uri, accessToken, backendAddressRotator, aggregateExceptions, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a fresh handler and client for this single request and disposes both afterwards.
        /// A null address uses normal name resolution, while a given address pins the connection to
        /// it.
        /// </summary>
        private static async Task<HttpResponseMessage> PostWithAddressAsyncInternal(Uri uri, string? accessToken, IPAddress? address,
            HttpContent? content, CancellationToken token)
        {
            var watch = Stopwatch.StartNew();

            try
            {
                using var handler = BuildHttpClientHandler(address);

                using var httpClient = BuildHttpClient(handler, uri, accessToken);

                return await httpClient.PostAsync(uri, content, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation through the token or the client timeout, is
                // wrapped with the time spent, the URI and a socket error code. That code is taken
                // from the exception itself or from its direct inner exception, and is otherwise
                // null.
                watch.Stop();

                var metadata = new HttpMetadata
                {
                    Duration = watch.Elapsed,
                    RequestUri = uri,
                    SocketCode = (ex as SocketException)?.SocketErrorCode ?? (ex.InnerException as SocketException)?.SocketErrorCode,
                };

                throw new BackendApiRequestException(metadata, ex);
            }
        }

        /// <summary>
        /// The GET counterpart of PostWithAddressAsyncInternal, with the same wrapping of failures.
        /// </summary>
        private static async Task<HttpResponseMessage> GetWithAddressAsyncInternal(Uri uri, string? accessToken, IPAddress? address, CancellationToken token)
        {
            var watch = Stopwatch.StartNew();

            try
            {
                using var handler = BuildHttpClientHandler(address);

                using var httpClient = BuildHttpClient(handler, uri, accessToken);

                return await httpClient.GetAsync(uri, token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                watch.Stop();

                var metadata = new HttpMetadata
                {
                    Duration = watch.Elapsed,
                    RequestUri = uri,
                    SocketCode = (ex as SocketException)?.SocketErrorCode ?? (ex.InnerException as SocketException)?.SocketErrorCode,
                };

                throw new BackendApiRequestException(metadata, ex);
            }
        }

        /// <summary>
        /// Probes reachability in two steps: an ICMP ping with a 1000 ms timeout, then, if that did
        /// not succeed, a TCP connection to the scheme's default port, waited on for one second. It
        /// throws PingException unless one step set the status to Success.
        /// </summary>
        private static void Ping(Uri uri, IPAddress address)
        {
            IPStatus? status = default;

            try
            {
                using var pingSender = new Ping();

                // The status stays null if Send throws, for example where ICMP is not permitted.
                status = pingSender.Send(address, 1000)?.Status;
            }
            catch (Exception ex)
            {
                Logger?.LogDebug(ex, $"{address} fail to response to ping");
            }

            if (status != IPStatus.Success)
            {
                try
                {
                    // An unsupported scheme throws here. The catch below logs it, so the result is
                    // the PingException further down.
                    var port = GetDefaultBackendPort(uri.Scheme);

                    using var tcpClient = new TcpClient();

                    var result = tcpClient.BeginConnect(address, port, null, null);

                    // The status becomes Success as soon as the connection attempt completes
                    // within the second.
                    if (result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1), true))
                    {
                        status = IPStatus.Success;
                        tcpClient.EndConnect(result);
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogDebug(ex, $"{address} fail to response to tcp port enquiry");
                }
            }

            if (status != IPStatus.Success)
            {
                // The message ends with the last ping status, or with nothing when no status was
                // obtained.
                throw new PingException($"The ping or tcp port enquiry for {address} was not success: {status?.ToString() ?? string.Empty}");
            }
        }

        private static HttpClientHandler BuildHttpClientHandler(IPAddress? address = null)
        {
            var result = address == null ? new HttpClientHandler() : new CustomHttpClientHandler(hostname => address);
            result.UseProxy = UseProxy;
            return result;
        }

        private static HttpClient BuildHttpClient(HttpClientHandler handler, Uri uri, string? accessToken)
        {
            var httpClient = new HttpClient(handler);

            // A bearer token and user info in the URI would each add an Authorization header, so
            // the combination is rejected.
            if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(uri.UserInfo))
            {
                throw new NotSupportedException("Basic authorization and Bearer token should not appear in the same request.");
            }

            if (!string.IsNullOrEmpty(accessToken))
                httpClient.AddBearerToken(accessToken!);
            if (!string.IsNullOrEmpty(uri.UserInfo))
                httpClient.AddBasicAuthorization(uri.UserInfo);

            httpClient.Timeout = Timeout;
            return httpClient;
        }

        private static void AddBearerToken(this HttpClient httpClient, string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
                return;
            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
        }

        private static void AddBasicAuthorization(this HttpClient httpClient, string userInfo)
        {
            if (string.IsNullOrEmpty(userInfo))
                return;
            // Uri.UserInfo is in escaped form, so it is unescaped first. For example,
            // "user%40x:pw" becomes "user@x:pw", which is then encoded with the class encoding and
            // base64-encoded.
            httpClient.DefaultRequestHeaders.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.GetBytes(Uri.UnescapeDataString(userInfo))));
        }

        /// <summary>
        /// Returns a copy of the URI whose host is replaced by the entry's HostName, keeping
        /// scheme, port, path and query.
        /// </summary>
        private static Uri ResolveUriHostName(Uri uri, HostEntry hostEntry)
        {
            return new UriBuilder(uri)
            {
                Host = hostEntry.HostName,
            }.Uri;
        }

        static HttpClientManager()
        {
            BaseAddressesCollection = new List<Uri>();
            // GetEncoding throws if this code page is not available, which would fail the static
            // constructor and make every member of the class unusable. On .NET (Core) the code
            // pages come from the CodePages provider, which has to be registered first.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding = Encoding.GetEncoding("BIG5");
            // Each individual request is limited to 25 seconds, as applied in BuildHttpClient.
            Timeout = TimeSpan.FromSeconds(25);

            DefaultInternetCheckAddresses = new List<Uri>(5)
            {
                new Uri("https://www.google.com/"),
                new Uri("https://www.bing.com/"),
                new Uri("https://www.yahoo.com/"),
                new Uri("https://www.wikipedia.org/"),
                new Uri("https://www.apple.com/"),
            };

            BackendReserveAddresses = new List<Uri>(4)
            {
                new Uri("https://api.primary-service.example/userapi/"),
                new Uri("https://api.secondary-service.example/userapi/"),
                new Uri("https://reserve-one.example/userapi/"),
                new Uri("https://reserve-two.example/api/userapi/"),
            };
        }

        /// <summary>
        /// Maps only the two schemes ValidateUri accepts and throws for any other.
        /// </summary>
        internal static int GetDefaultBackendPort(string protocol)
        {
            switch (protocol)
            {
                case "https":
                    return 443;
                case "http":
                    return 80;
                default:
                    throw new InvalidOperationException("Unsupported protocol: " + protocol);
            }
        }
    }
}
