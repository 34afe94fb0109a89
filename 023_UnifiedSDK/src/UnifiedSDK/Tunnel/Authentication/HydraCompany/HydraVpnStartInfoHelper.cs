/*
 * Builds the argument string for the Hydra VPN process from a start request. The hydra resource
 * template gets the credentials, a JSON server list and a bypass list substituted in. The config
 * file, an optional proxy list, the log file and the fireshield config path are then appended in
 * that order, each step taking the string returned by the one before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnifiedSDK.Core.Logging;
using UnifiedSDK.Core.OS.Managers.Factory;
using UnifiedSDK.Core.RPC.Vpn;
using UnifiedSDK.Tunnel.Properties;
using Newtonsoft.Json;
using Model = UnifiedSDK.Core.Model;

namespace UnifiedSDK.Tunnel.Authentication.HydraCompany
{
    internal static class HydraVpnStartInfoHelper
    {
        internal static string BuildCommandLine(this StartVpnRequest request, IList<string> bypassList, string configFile, string logFile, ILogWriter logWriter)
        {
            var fullPath = request.BuildHydraServersJson();
            // The list always starts with the {DEFAULT_BYPASSLIST} token. Caller entries come
            // first, then the request's domain bypasses, and null sources are skipped. Example:
            // bypassList ["a.com"] and HydraDomainBypass ["b.net"] give
            // "{DEFAULT_BYPASSLIST},*.a.com{BYPASS_SUFFIX},*.b.net{BYPASS_SUFFIX}".
            StringBuilder sbByPassList = new StringBuilder("{DEFAULT_BYPASSLIST}");

            List<string> tempByPassList = new List<string>();
            if (bypassList != null)
            {
                tempByPassList.AddRange(bypassList);
            }

            if (request.HydraDomainBypass != null)
            {
                tempByPassList.AddRange(request.HydraDomainBypass);
            }
            // With no entries the comma is not added, so the default token stands alone.
            if (tempByPassList.Any())
            {
                sbByPassList.Append(',');
                sbByPassList.Append(string.Join(",", tempByPassList.Select(b=> "*." + b + "{BYPASS_SUFFIX}")));
            }

            // Ordinal replacement matches the placeholders exactly; Credentials must be a
            // Model.Credentials here or the cast throws.
            string cmdParams = Resources.hydra.Replace("{USERNAME}", ((Model.Credentials)request.Credentials).UserName, StringComparison.Ordinal)
                                   .Replace("{PASSWORD}", ((Model.Credentials)request.Credentials).UserPassword, StringComparison.Ordinal)
                                   .Replace("{FULLPATH}", fullPath, StringComparison.Ordinal)
                                   .Replace("{BYPASSLIST}", sbByPassList.ToString(), StringComparison.Ordinal);
            cmdParams = HydraVpnStartInfoHelperCore.AppendConfigFile(cmdParams, HydraVpnStartInfoHelperCore.BuildConfigFileArgument(configFile, "{CONFIGFILE_OPTION}", logWriter), logWriter);

            // Proxy arguments are added only when the credentials are ProvidedServers with at
            // least one proxy server.
            var proxyList = request.Credentials as Model.ProvidedServers;
            if (proxyList != null && proxyList.ProxyServers.Any())
            {
                cmdParams = cmdParams.AppendProxyList(proxyList.ProxyServers, logWriter);
            }
            cmdParams = cmdParams.AppendLogFile(logFile, logWriter);
            cmdParams= cmdParams.AppendV2FireshieldConfigPath(request.HydraFireshieldConfig, logWriter);

            return cmdParams;
        }
        /// <summary>
        /// Serializes each server in Credentials.Servers as an object with a one-element address
        /// array and a one-element dns array holding an empty string; a server with Address A gives
        /// [{"address":["A"],"dns":[""]}].
        /// </summary>
        private static string BuildHydraServersJson(this StartVpnRequest request)
        {
            List<Dictionary<string, string[]>> lst = new List<Dictionary<string, string[]>>();
            foreach (var server in (request.Credentials ?? throw new NotSupportedException("Credentials of type Model.ProvidedServers is required, but was " + request.Credentials.GetType().Name + ".")).Servers)
            {
                var serverJson = new Dictionary<string, string[]>();
                serverJson.Add("address", new string[] { server.Address });
                serverJson.Add("dns", new string[] { "" });
                lst.Add(serverJson);
            }
            return JsonConvert.SerializeObject(lst);
        }
    }
}
