/*
 * Extension methods that each compare an update file on disk against one property of the update
 * info. On a mismatch they throw UpdateValidationException with a specific UpdateError, and on
 * success they return without a value. Every method first rejects null arguments.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Extensions;
using Foundation.Common.Interop;
using Foundation.Sdk;

namespace Foundation.Update.Validation
{
	internal static class UpdateValidators
	{
		public static void ValidateExistence(this IUpdateInfo updateInfo, FileInfo fileInfo)
		{
			Check.NotNull(updateInfo, nameof(updateInfo));
			Check.NotNull(fileInfo, nameof(fileInfo));

			if (!fileInfo.Exists)
				throw new UpdateValidationException(UpdateError.NoUpdateFile, "The expected update file could not be found: " + fileInfo.FullName);
		}

		public static void ValidateSize(this IUpdateInfo updateInfo, FileInfo fileInfo)
		{
			Check.NotNull(updateInfo, nameof(updateInfo));
			Check.NotNull(fileInfo, nameof(fileInfo));

			// Requires exact byte equality: with an expected Size of 1024, a 1023-byte file fails.
			if (fileInfo.Length != updateInfo.Size)
				throw new
					UpdateValidationException(UpdateError.InvalidUpdateFileSize,
						$"The file size of the update file should be {updateInfo.Size} bytes, but seems to be of {fileInfo.Length} bytes.");
		}

		public static async Task ValidateHash(this IUpdateInfo updateInfo, FileInfo fileInfo, CancellationToken token)
		{
			Check.NotNull(updateInfo, nameof(updateInfo));
			Check.NotNull(fileInfo, nameof(fileInfo));

			// The computed hash is compared with the expected one ignoring case, so strings that
			// differ only in letter case still match.
			var fileHash = await fileInfo.ComputeHashStringAsync<SHA256>(token).ConfigureAwait(false);

			if (!string.Equals(fileHash, updateInfo.Hash, StringComparison.OrdinalIgnoreCase))
				throw new
					UpdateValidationException(UpdateError.InvalidUpdateFileHash,
						"The update file seems to be corrupted or modified! " + $"Expected: {updateInfo.Hash}, Actual: {fileHash}");
		}

		public static void ValidateEmbeddedSignature(this IUpdateInfo updateInfo, FileInfo fileInfo)
		{
			Check.NotNull(updateInfo, nameof(updateInfo));
			Check.NotNull(fileInfo, nameof(fileInfo));

			// The detailed status is read only after a failure, to supply the reason in the
			// exception message.
			if (!WinTrust.IsEmbeddedSignatureValid(fileInfo.FullName))
			{
				// retrieve status in base of the wintrust identity (e.g. root CA untrusted)
				var wintrustStatus = WinTrust.GetSignatureStatus(fileInfo.FullName);

				throw new
					UpdateValidationException(UpdateError.InvalidUpdateFileSignature,
						"The update file signature could not be verified: " + wintrustStatus);
			}
		}
	}
}
