/*
 * Prepares the OpenVPN launch. It writes the credentials file, writes the CA certificate file only
 * when its content changed, and writes a config file of OpenVPN options. It then returns start
 * info that runs the executable hidden, with '--config' pointing at that file. The signal event
 * name is shared with VpnProcessHandler, which sets or resets the event that this config tells
 * OpenVPN to watch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnifiedSDK.Core.Model;
using UnifiedSDK.Tunnel.Model.Common.Storages;

namespace UnifiedSDK.Tunnel.Model.Tunnel.OpenVpn
{
    internal static class VpnProcessInfo
    {
        /// <summary>
        /// Used both in the config's '--service' line and by the handler's Set and Reset calls, so
        /// the two always name the same event.
        /// </summary>
        internal const string SignalEventName = "UnifiedSdkOpenVpnEvent";

        internal static ProcessStartInfo GetInfo(
            string vpnExecutablePath,
            string protocol,
            IEnumerable<ProvidedServer> servers,
            string userName,
            string password,
            string certificate,
            bool enableLog,
            bool blockOutsideDns,
            string authFilePath,
            string certificateFilePath,
            string configFilePath,
            string logFilePath)
        {
            // Username and password go on separate lines, the layout that '--auth-user-pass'
            // reads.
            FileStorage.Save(authFilePath, userName + Environment.NewLine + password);
            UpdateCertificate(certificateFilePath, certificate);

            using (var writer = new StreamWriter(configFilePath))
            {
                writer.WriteLine("--management 127.0.0.1 40742");
                // Makes OpenVPN exit when the named event is set; the trailing 0 gives the event's
                // initial state.
                writer.WriteLine($"--service {SignalEventName} 0");
                writer.WriteLine("--client");
                writer.WriteLine("--dev tun");
                writer.WriteLine("--windows-driver wintun");
                writer.WriteLine("--proto " + protocol);
                writer.WriteLine("--redirect-gateway def1");

                // Writes one '--remote' line per server, in the order given; an empty server list
                // writes none.
                foreach (var server in servers)
                {
                    writer.WriteLine($"--remote {server.IPv4} {server.Port}");
                }

                // Backslashes are doubled inside quoted paths because OpenVPN's config parser
                // treats backslash as an escape, e.g. C:\data\ca.crt becomes C:\\data\\ca.crt.
                writer.WriteLine("--ca \"" + certificateFilePath.Replace("\\", "\\\\") + "\"");
                writer.WriteLine("--auth-user-pass \"" + authFilePath.Replace("\\", "\\\\") + "\"");

                if (blockOutsideDns)
                {
                    writer.WriteLine("--block-outside-dns");
                }
                else
                {
                    // With blocking off, a block-outside-dns option pushed by the server is
                    // ignored as well.
                    writer.WriteLine("--pull-filter ignore \"block-outside-dns\"");
                }

                writer.WriteLine("--verb 3");
                // The client exits after 15 seconds without a ping from the server, and the next
                // line caps connection retries at 5.
                writer.WriteLine("--ping-exit 15");
                writer.WriteLine("--connect-retry-max 5");

                if (enableLog)
                {
                    writer.WriteLine("--log-append \"" + logFilePath.Replace("\\", "\\\\") + "\"");
                }

                // '--nobind' is written only for UDP, with the protocol matched
                // case-insensitively.
                if (protocol.Equals("UDP", StringComparison.OrdinalIgnoreCase))
                {
                    writer.WriteLine("--nobind");
                }
            }

            // The config path on the command line is quoted but its backslashes are not doubled,
            // since only the config parser needs that.
            var arguments = "--config \"" + configFilePath + "\"";
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = Path.GetFullPath(vpnExecutablePath),
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = arguments
            };

            return startInfo;
        }

        /// <summary>
        /// Compares the exact text and rewrites only on a difference. A missing file is written
        /// directly; an existing one is written through FileStorage.Save.
        /// </summary>
        private static void UpdateCertificate(string certificatePath, string certificate)
        {
            if (!File.Exists(certificatePath))
            {
                File.WriteAllText(certificatePath, certificate);
                return;
            }

            var current = File.ReadAllText(certificatePath);

            if (current != certificate)
            {
                FileStorage.Save(certificatePath, certificate);
            }
        }
    }
}
