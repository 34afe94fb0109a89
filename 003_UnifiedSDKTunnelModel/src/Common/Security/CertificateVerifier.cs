/*
 * Decides whether a file was signed with the same certificate as the running process's main
 * executable by comparing certificate thumbprints. The main module's thumbprint is read once and
 * cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using UnifiedSDK.Tunnel.Model.Interop;

namespace UnifiedSDK.Tunnel.Model.Common.Security
{
    internal sealed class CertificateVerifier
    {
        private static string mainModuleThumbprint = null;

        private static string MainModuleThumbprint
        {
            get
            {
                // The cache is filled on first use, and it is read again whenever it is still null
                // or empty.
                if (string.IsNullOrEmpty(mainModuleThumbprint))
                {
                    EnsureMainModuleThumbprint();
                }

                return mainModuleThumbprint;
            }
        }

        public static bool VerifyFileThumbprint(string filePath)
        {
            List<string> thumbprints = UnsafeNativeMethods.GetAllCertThumbprints(filePath);

            // The comparison ignores case, and a file with no certificates yields false.
            return thumbprints.Any(x => MainModuleThumbprint.Equals(x, StringComparison.OrdinalIgnoreCase));
        }

        internal static void EnsureMainModuleThumbprint()
        {
            try
            {
                string filePath = Process.GetCurrentProcess().MainModule.FileName;
                using X509Certificate certificate = X509Certificate.CreateFromSignedFile(filePath);
                using X509Certificate2 certificate2 = new(certificate);

                mainModuleThumbprint = certificate2.Thumbprint;
            }
            catch
            {
                // Any failure, such as an unsigned executable, is reported as a SecurityException,
                // so callers of VerifyFileThumbprint see it too.
                throw new SecurityException("There was an error getting the main module certificate. Please ensure that the SDK service is signed.");
            }
        }
    }
}
