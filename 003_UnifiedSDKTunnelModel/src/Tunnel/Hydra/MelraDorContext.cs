/*
 * Makes the COM type library for the tunnel interfaces usable and hands out per-call activation
 * scopes. When the library is registered, only its file is checked and both factories stay null,
 * so ActivateForRpcCall returns null. Otherwise the library and its manifest must sit in the
 * application folder, and the factories register interface proxies and activate the manifest's
 * context.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation.ExtProc.Hydra.ComTypes;
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Interop;
using static System.IO.Path;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

internal sealed class MelraDorContext
{
    internal const string TypeLibFile = "melrador.tlb";
    internal const string TypeLibManifestFile = "melrador.manifest";

    /// <summary>
    /// Looked up once from the GuidAttribute on the assembly that declares ITunnelManager; a
    /// missing attribute makes type initialization fail.
    /// </summary>
    internal static readonly Guid TypeLibGuid = Guid.Parse(typeof(ITunnelManager).Assembly.GetCustomAttribute<GuidAttribute>().Value);

    public MelraDorContext()
    {
        if (Interop.OleAutomation.TryQueryPathOfTypeLib(TypeLibGuid, 1, 0, out var path))
        {
            // Trailing NUL characters are stripped before the emptiness and existence checks.
            path = path?.TrimEnd('\0');
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("QueryPathOfRegTypeLib returned empty string.");
            }

            if (!File.Exists(path))
            {
                throw new InvalidOperationException($"Required file '{path}' can't be found.");
            }
        }
        else
        {
            var baseDirectory = AppContext.BaseDirectory;

            var typeLibFile = Combine(baseDirectory, TypeLibFile);
            if (!File.Exists(typeLibFile))
            {
                throw new InvalidOperationException($"Required file '{typeLibFile}' can't be found.");
            }

            var typeLibManifestFile = Combine(baseDirectory, TypeLibManifestFile);
            if (!File.Exists(typeLibManifestFile))
            {
                throw new InvalidOperationException($"Required file '{typeLibManifestFile}' can't be found.");
            }

            var marshaller = Interop.OleAutomation.CreateTypeLibMarshaller(typeLibFile);
            var actCtx = new Interop.ActCtx(typeLibManifestFile);

            // Register and marshaller.Unregister are paired as the setup and teardown of each
            // proxy/stub scope.
            ProxyStubApartmentActivatorFactory = Disposable.CreateFactory(() => Register(marshaller), () => marshaller.Unregister());
            ActCtxThreadActivatorFactory = actCtx.Activate;
        }
    }

    internal Func<IDisposable>? ProxyStubApartmentActivatorFactory { get; }
    internal Func<IDisposable>? ActCtxThreadActivatorFactory { get; }

    internal static void Register(IOleMarshaller marshaller)
    {
        marshaller.Register(typeof(Foundation.ExtProc.Hydra.ComTypes.ITunnelManager));
        marshaller.Register(typeof(Foundation.ExtProc.Hydra.ComTypes.ITunnelController));
    }

    internal IDisposable? ActivateForRpcCall(bool fullTypeLibAutomation = true)
    {
        // This is the registered-library case, where no scope is needed.
        if (ProxyStubApartmentActivatorFactory is null && ActCtxThreadActivatorFactory is null)
        {
            return null;
        }

        // Proxy/stub registration is applied only on MTA threads; other apartments receive just
        // the activation context.
        var isApartmentMTA = Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA;

        if (isApartmentMTA)
        {
            IDisposable? proxyStubAutomationActicator = ProxyStubApartmentActivatorFactory?.Invoke();
            // With fullTypeLibAutomation false, an MTA caller gets proxy/stub registration without
            // the activation context.
            IDisposable? actCtxAutomationActivator = fullTypeLibAutomation ? ActCtxThreadActivatorFactory?.Invoke() : null;
            return Disposable.Create(proxyStubAutomationActicator, actCtxAutomationActivator);
        }

        var automationActicator = ActCtxThreadActivatorFactory?.Invoke();
        return automationActicator;
    }
}
