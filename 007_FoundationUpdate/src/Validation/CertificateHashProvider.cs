/*
 * Supplies the SHA-256 public-key hash string of the certificate that signed this class's module.
 * The hash is computed once per process through a static Lazy and is shared by every instance. If
 * the module has no signer certificate, or reading it throws, the failure is logged and an empty
 * string is returned. That empty result is cached like a real hash.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Foundation.Common.Extensions;
using NLog;

namespace Foundation.Update.Validation
{
    internal sealed class CertificateHashProvider : ICertificateHashProvider
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private static readonly Lazy<String> HashLazy = new Lazy<String>(FindHashFromCertificate);

        public String Value => HashLazy.Value;

        private static String FindHashFromCertificate()
        {
            var module = typeof( CertificateHashProvider ).Module;

            try
            {
                // GetSignerCertificate returns null for an unsigned module, which leads to the
                // warning below; the certificate is disposed once the hash is read.
                using var certificate = module.GetSignerCertificate();
                if (certificate is not null)
                {
                    var hash = certificate.GetCertPublicKeyHashString<System.Security.Cryptography.SHA256>();
                    Log.Trace("Located certificate for module {module} with hash: {certHash}", module, hash);
                    return hash;
                }

                Log.Warn("Could not locate certificate to validate module {module}", module);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get certificate for module: {module}", module);
            }

            return string.Empty;
        }
    }
}
