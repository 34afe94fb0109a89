/*
 * Provides process-wide environment checks: the OS architecture that SdkConfiguration reads once,
 * and a protocol gate based on the Windows build number read from the registry.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Tunnel.Model.Common
{
    public static class SdkEnvironment
    {
        private const int MinIPsecSupportedOsVersion = 9600;

        /// <summary>
        /// Only IPsec is gated: builds up to and including 9600 throw, so 9600 fails and 10240
        /// passes. A build number of 0 from a failed read also throws.
        /// </summary>
        public static void CheckProtocolSupportedForOs(Protocol protocol)
        {
            if (protocol == Protocol.IPsec && GetOsBuildNumber() <= MinIPsecSupportedOsVersion)
            {
                throw new PlatformNotSupportedException($"Protocol {Protocol.IPsec} is not supported for the current operating system.");
            }
        }

        public static Architecture GetOsArchitecture()
        {
            return RuntimeInformation.OSArchitecture;
        }

        /// <summary>
        /// A missing key, a missing value, non-numeric text or any exception yields 0.
        /// </summary>
        private static int GetOsBuildNumber()
        {
            int value = 0;

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\"))
                {
                    string buildNumberText = key?.GetValue("CurrentBuildNumber")?.ToString();

                    if (buildNumberText != null && int.TryParse(buildNumberText, out int buildNumber))
                    {
                        return buildNumber;
                    }
                }
            }
            catch
            {
                return 0;
            }

            return value;
        }
    }
}
