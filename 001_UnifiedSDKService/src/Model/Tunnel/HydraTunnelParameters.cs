/*
 * Maps a StartVpnRequest onto the Hydra tunnel start parameters. Credentials and options are read
 * from the request on each access, and the remaining values are fixed to constants or null.
 */
using System.Collections.Generic;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Model.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Hydra;

namespace UnifiedSDK.Service.Model.Tunnel;

internal class HydraTunnelParameters : TunnelParametersBase,
    IStartHydraTunnelParameters,
    IStartTunnelParameters
{
    /// <summary>
    /// Lower-cased enum names are computed once; for example, HydraLogLevel.Trace gives "trace".
    /// Severity picks one of these two values.
    /// </summary>
    private static readonly string Trace = HydraLogLevel.Trace.ToString().ToLowerInvariant();
    private static readonly string Off = HydraLogLevel.Off.ToString().ToLowerInvariant();

    public HydraTunnelParameters(StartVpnRequest request) : base(request)
    {
        // A null or empty adapter name leaves AdapterConfig null rather than carrying an empty
        // name.
        AdapterConfig = string.IsNullOrEmpty(request.AdapterName)
            ? null
            : new AdapterConfiguration
            {
                AdapterName = request.AdapterName
            };
    }

    /// <summary>
    /// Hash and Password both return the credentials' UserPassword.
    /// </summary>
    public string Hash => Request.Credentials.UserPassword;

    public string Password => Request.Credentials.UserPassword;

    public string Certificate => Request.Credentials.Certificate;

    public IEnumerable<ProxyServer> ProxyServers => Request.Credentials.ProxyServers;

    public AdapterConfiguration AdapterConfig { get; }

    /// <summary>
    /// No executable, storage or log paths are supplied here, so all three stay null.
    /// </summary>
    public string ExecutablePath => null;
    public string HydraIsolatedStoragePath => null;
    public string LogFilePath => null;

    public string Severity => Request.EnableTunnelLogging ? Trace : Off;
    public string HydraFireshieldConfig => Request.HydraFireshieldConfig;
    public bool ApplyRemoteConfigPatches => true;
    public IEnumerable<string> ConfigPatches => null;
    public bool RemoteConfigPatch => true;
}
