/*
 * Loads a native NetFilter API library from the path in SdkConfiguration, makes sure the driver's
 * service is running, and then initialises the API with the configured handler thread count, a
 * fixed flags value, the driver name and two event handlers. Load is the entry point. Unload
 * undoes the work in reverse: it frees the API if it is loaded, closes the library handle, then
 * stops the service. Dispose and the finalizer both go through Unload. Load throws only when
 * already loaded. A failure to load the library or start the service just returns, leaving
 * IsLoaded false.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Interop;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
    internal sealed class NetFilterLoader : IDisposable
    {
        /// <summary>
        /// Passed unchanged as the flags argument of nf_setOptions in InitNFApi.
        /// </summary>
        private const uint NetFilterSdkFlags = 4u;
        private readonly NetFilterSdkParameters netFilterSdkParameters;
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<NetFilterLoader> logger;
        /// <summary>
        /// Null until the first Load. It stays set after a failed Load and is cleared only by
        /// ReleaseLibraryHandle.
        /// </summary>
        private SafeLoadLibrary? libraryHandle;

        public NetFilterLoader(ILogger<NetFilterLoader> logger, NetFilterSdkParameters netFilterSdkParameters, IServiceProvider provider)
        {
            this.logger = logger;
            this.netFilterSdkParameters = netFilterSdkParameters;
            serviceProvider = provider;
        }

        /// <summary>
        /// Covers callers that never call Dispose. Dispose suppresses this once it has unloaded.
        /// </summary>
        ~NetFilterLoader()
        {
            Unload();
        }

        public bool IsLoaded { get; private set; }

        public void Dispose()
        {
            Unload();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs in this order: load the library, ensure the service is running, initialise the API,
        /// and retry the initialisation once if it fails.
        /// </summary>
        public void Load(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler)
        {
            logger.LogDebug("Loading NetFilter SDK");
            if (IsLoaded)
            {
                logger.LogError("NetFilter SDK is already loaded.");
                throw new InvalidOperationException("Already loaded");
            }

            // A handle left by an earlier Load is reused. Because an invalid handle is also kept,
            // later Loads keep returning here until Unload clears it.
            if (libraryHandle == null)
            {
                libraryHandle = LoadNFApi();
            }

            if (libraryHandle.IsInvalid)
            {
                logger.LogDebug("NetFilter library handle is invalid.");
                return;
            }

            // Short-circuits, so LaunchService runs only when the service is not already running.
            // Both calls return false when DriverName is null.
            if (!(IsServiceRunning() || LaunchService()))
            {
                logger.LogError("Failed to start NetFilter SDK service.");
                return;
            }

            // If the first initialisation fails, one more attempt is made after 2 seconds.
            // GetResult blocks the calling thread for that delay, and IsLoaded ends up as the
            // result of the second attempt.
            IsLoaded = InitNFApi(eventHandler, ipEventHandler);
            if (!IsLoaded)
            {
                InitWithRetry().GetAwaiter().GetResult();
            }

            async Task InitWithRetry()
            {
                await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                IsLoaded = InitNFApi(eventHandler, ipEventHandler);
            }
        }

        /// <summary>
        /// The API is freed while the library handle is still open, and the service is stopped
        /// last. The first two steps are guarded, so repeat calls skip them. StopService runs on
        /// every call that has a driver name.
        /// </summary>
        public void Unload()
        {
            ReleaseUnmanagedResources();
            ReleaseLibraryHandle();
            StopService();
        }

        /// <summary>
        /// Loads from SdkConfiguration.NFApiPath. On failure it logs the last Win32 error and
        /// returns the invalid handle instead of throwing.
        /// </summary>
        private SafeLoadLibrary LoadNFApi()
        {
            var directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var sdkConfiguration = serviceProvider.GetRequiredService<SdkConfiguration>();
            var DllPath = sdkConfiguration.NFApiPath;
            var result = SafeLoadLibrary.LoadLibrary(DllPath, undoRedirection: false);
            if (result.IsInvalid)
            {
                var errorCode = Marshal.GetLastWin32Error();
                logger.LogError($"Failed to load NetFilter SDK DLL from '{DllPath}', error code: {errorCode}");
            }

            return result;
        }

        /// <summary>
        /// Acts only while IsLoaded. If nf_free raises NetFilterSdkException, the error is logged
        /// and IsLoaded stays true.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            if (IsLoaded)
            {
                try
                {
                    logger.LogDebug(nameof(NetFilterLoader) + "." + nameof(ReleaseUnmanagedResources));
                    NfInterop.NFCall(NFAPI.nf_free);
                    IsLoaded = false;
                }
                catch (NetFilterSdkException exception)
                {
                    logger.LogError(exception, nameof(NetFilterLoader) + "." + nameof(ReleaseUnmanagedResources) + ": Failed to release NFAPI.");
                }
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed. In that case the field is not reset to null.
        /// </summary>
        private void ReleaseLibraryHandle()
        {
            if (libraryHandle != null)
            {
                try
                {
                    logger.LogDebug(nameof(NetFilterLoader) + "." + nameof(ReleaseLibraryHandle));
                    libraryHandle.Close();
                    libraryHandle.Dispose();
                    libraryHandle = null;
                }
                catch (Exception exception)
                {
                    logger.LogError(exception, "Exception." + nameof(ReleaseLibraryHandle) + ": Failed to release NetFilter library handle.");
                }
            }
        }

        /// <summary>
        /// Returns false without touching the API when DriverName is null. The order is options,
        /// then nf_init with the driver name and main handler, then the IP handler. A
        /// NetFilterSdkException at any step is logged and gives false, even if earlier steps
        /// succeeded.
        /// </summary>
        private bool InitNFApi(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler)
        {
            try
            {
                if (netFilterSdkParameters.DriverName == null)
                {
                    return false;
                }

                NfInterop.NFCall(() => NFAPI.nf_setOptions(netFilterSdkParameters.HandlerThreads, NetFilterSdkFlags));
                NfInterop.NFCall(() => NFAPI.nf_init(netFilterSdkParameters.DriverName, eventHandler));
                NfInterop.NFCall(() => NFAPI.nf_setIPEventHandler(ipEventHandler));
                return true;
            }
            catch (NetFilterSdkException exception)
            {
                logger.LogError(exception, nameof(NetFilterSdkException) + " in " + nameof(InitNFApi));
            }

            return false;
        }

        private bool LaunchService() => netFilterSdkParameters.DriverName is { } driverName && NetFilterServiceController.StartService(driverName);

        /// <summary>
        /// Does nothing when no driver name is configured.
        /// </summary>
        private void StopService()
        {
            var driverName = netFilterSdkParameters.DriverName;
            if (driverName == null)
            {
                return;
            }

            NetFilterServiceController.StopService(driverName);
        }

        private bool IsServiceRunning() => netFilterSdkParameters.DriverName is { } driverName && NetFilterServiceController.IsServiceRunning(driverName);
    }
}
