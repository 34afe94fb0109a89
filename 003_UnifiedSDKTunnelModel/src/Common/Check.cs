using System;
using System.IO;
using System.Security;
using UnifiedSDK.Tunnel.Model.Common.Security;

namespace UnifiedSDK.Tunnel.Model.Common
{
    /// <summary>
    /// Verifies pre-conditions of arguments, paths and signed files.
    /// </summary>
    internal static class Check
    {
        internal static void NotNull<T>(T value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        internal static void NotEmpty(string value, string parameterName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("Value cannot be null or empty.", parameterName);
            }
        }

        /// <summary>
        /// The file must exist and carry the certificate the main module is signed with.
        /// </summary>
        internal static void FileExistsAndIsTrusted(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found.", path);
            }

            HasTrustedCertificate(path);
        }

        internal static void HasTrustedCertificate(string path)
        {
            if (!CertificateVerifier.VerifyFileThumbprint(path))
            {
                throw new SecurityException($"The file {path} is not signed with a trusted certificate.");
            }
        }

        /// <summary>
        /// Creates and removes a file in the directory; throws UnauthorizedAccessException when it cannot.
        /// </summary>
        internal static void CheckWriteAccessPermissions(string path)
        {
            using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
            {
            }
        }
    }
}
