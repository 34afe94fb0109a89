/*
 * Checks a downloaded update file before it is used. Validate first runs the UpdateValidators
 * checks for existence, size and SHA-256 content hash, in that order. Unless a quirk switch turns
 * it off, it then checks the embedded signature and compares the hash of the signing certificate's
 * public key. The first failed check throws UpdateValidationException, so the later checks never
 * run. The certificate passes if its hash matches a configured thumbprint or the value from the
 * injected hash provider.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Debugging;
using Foundation.Common.Extensions;
using Foundation.Update.Configuration;
using NLog;

namespace Foundation.Update.Validation
{
	/// <summary>
	/// Represents a class that provides methods for validating content.
	/// </summary>
	internal sealed class UpdateValidator : IUpdateValidator
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
		private readonly ICertificateHashProvider certificateHashProvider;

		/// <summary>
		/// Evaluated on each Validate call, so a changed quirk takes effect without creating a new
		/// validator; an unset value counts as false, and the signature checks then run.
		/// </summary>
		private static bool SkipSignatureValidation => Quirks.Instance["OSP"].Get<Bool>("OSP::Skip::Signature::Validation").Value ?? false;

		/// <summary>
		/// Constructs an instance of the <see cref="UpdateValidator"/> type.
		/// </summary>
		/// <exception cref="ArgumentNullException"/>
		public UpdateValidator(ICertificateHashProvider certificateHashProvider)
		{
			Check.NotNull(certificateHashProvider, nameof(certificateHashProvider));

			this.certificateHashProvider = certificateHashProvider;
		}

		/// <summary>
		/// Loads the certificate from the file's signature and hashes its public key with SHA-256;
		/// the using declaration disposes it when the method finishes.
		/// </summary>
		private static async Task<string> CreateCertHashFromFile(FileInfo e, CancellationToken token)
		{
			using X509Certificate certificate = new X509Certificate(e.FullName);
			return await certificate.GetCertPublicKeyHashStringAsync<SHA256>(token).ConfigureAwait(false);
		}

		/// <inheritdoc/>
		public async Task Validate(UpdateConfig config, IUpdateInfo info, CancellationToken token)
		{
			Check.NotNull(info, nameof(info));
			Check.NotNull(config, nameof(config));

			// The file path comes from the config; info supplies only the expected size and hash.
			var fileInfo = new FileInfo(config.UpdateFilePath);

			// Existence is checked first because FileInfo.Length, used by the size check, throws
			// on a missing file; the size check also keeps a wrong-length file from being hashed.
			info.ValidateExistence(fileInfo);
			info.ValidateSize(fileInfo);
			await info.ValidateHash(fileInfo, token).ConfigureAwait(false);

			if (!SkipSignatureValidation)
			{
				// The operating-system trust check on the signature runs before the certificate's
				// identity is compared.
				info.ValidateEmbeddedSignature(fileInfo);
				await this.ValidateCertificateHash(fileInfo, config, token).ConfigureAwait(false);
			}
		}

		private async Task ValidateCertificateHash(FileInfo file, UpdateConfig config, CancellationToken token)
		{
			var filePath = file.FullName;

			try
			{
				// Loading fails with a CryptographicException on an unsigned or unreadable file;
				// the catch below turns that into a signature error.
				var fileHash = await CreateCertHashFromFile(file, token).ConfigureAwait(false);

				if (string.IsNullOrWhiteSpace(fileHash))
				{
					Logger.Warn(CultureInfo.InvariantCulture, "The certification hash of the file \"{0}\" could not be determined.", filePath);
					throw new UpdateValidationException(UpdateError.InvalidUpdateFileSignature, "The update file contained no certificate!");
				}

				Logger.Trace("The hash of the file \"{0}\" is \"{1}\"", filePath, fileHash);

				var knownHashes = config.CertificateThumbprints;

				// An empty thumbprint list is only logged; control falls through to the provider
				// comparison, which can still accept the file.
				if (knownHashes.Count == 0)
				{
					Logger.Warn("There are no certification thumbprints configured.");
				}
				else
				{
					// Matching ignores case, so "ab12" matches a configured "AB12".
					if (knownHashes.Contains(fileHash, StringComparer.OrdinalIgnoreCase))
						return;

					Logger.Trace("The hash value of the configured/known root certifications have not matched.");
				}

				// Fallback: a file signed with the certificate the provider reports is also
				// accepted.
				if (string.Equals(fileHash, this.certificateHashProvider.Value, StringComparison.OrdinalIgnoreCase))
					return;

				// The message lists every accepted hash next to the file's hash, so a mismatch can
				// be diagnosed from the log.
				throw new
					UpdateValidationException(UpdateError.InvalidUpdateFileSignature,
						"The file seems to be valid, but it seems to be downloaded from an unknown source! " +
						$"Supported Sources: {string.Join(";", knownHashes)}; App Certification: {this.certificateHashProvider.Value}; File Certification: {fileHash}");
			}
			catch (CryptographicException e)
			{
				// Only CryptographicException is caught; an UpdateValidationException thrown
				// inside the try passes through unchanged.
				Logger.Error(e, "The file signature of the file \"{0}\" could not be validated!", filePath);
				throw new UpdateValidationException(UpdateError.InvalidUpdateFileSignature, e.Message, e);
			}
		}
	}
}
