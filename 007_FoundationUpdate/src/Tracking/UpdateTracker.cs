/*
 * Reports update-related telemetry. Each public method sends one "Product-Update" event to the
 * injected event tracker, as a dictionary whose "Product-Update-Track-Action" entry names the
 * situation. The methods are independent of one another. They share only the tracker and the
 * product instance, both set once in the constructor. Error events also carry an error code that
 * Error derives from the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Annotations;
using Foundation.Common.Extensions;
using Foundation.Common.FrameworkSupport;
using Foundation.Sdk;
using Foundation.Tracking;

namespace Foundation.Update.Tracking
{
	/// <inheritdoc />
	internal class UpdateTracker : IUpdateTracker
	{
		/// <summary>
		/// Receives every event built in this class; the constructor guarantees it is non-null.
		/// </summary>
		private readonly IEventTracker eventTracker;
		/// <summary>
		/// Read only when reporting a download, to record the version currently running.
		/// </summary>
		private readonly IProductInstance productInstance;

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateTracker"/> type.
		/// </summary>
		public UpdateTracker(IEventTracker tracker, IProductInstance productInstance)
		{
			Check.NotNull(tracker, nameof(tracker));
			Check.NotNull(productInstance, nameof(productInstance));

			this.eventTracker = tracker;
			this.productInstance = productInstance;
		}

		/// <summary>
		/// Maps an exception to an error code: an UpdateException yields its own Error, any other
		/// exception yields Unknown, and so does a null e, because the pattern test fails on null.
		/// </summary>
		private static UpdateError Error(Exception e)
		{
			if (e is UpdateException u)
				return u.Error;

			return UpdateError.Unknown;
		}

		/// <inheritdoc />
		public void TrackUnsupportedOs()
		{
			// Captured at call time, so the event describes the OS the process is actually running
			// on.
			var os = Environment.OSVersion;

			this.eventTracker.Track("Product-Update", new Dictionary<string, object>
			{
				["Product-Update-Track-Action"] = "Unsupported-Os",
				["Product-Update-OS"] = os.VersionString,
				["Product-Update-OS-ServicePack"] = os.ServicePack,
				["Product-NetFramework8"] = FrameworkSupportProvider.IsRootCertificatesInstalled()
			});
		}

		/// <inheritdoc />
		public void TrackExceededInstallAttempts(Version updateVersion)
		{
			// updateVersion is dereferenced without a check, so a null argument throws before the
			// tracker is called; the download-attempts method behaves the same way.
			this.eventTracker.Track("Product-Update", new Dictionary<string, object>
			{
				["Product-Update-Track-Action"] = "Exceeded-Install-Attempts",
				["Product-Update-Version-Target"] = updateVersion.ToString()
			});
		}

		/// <inheritdoc />
		public void TrackExceededDownloadAttempts(Version updateVersion)
		{
			this.eventTracker.Track("Product-Update", new Dictionary<string, object>
			{
				["Product-Update-Track-Action"] = "Exceeded-Download-Attempts",
				["Product-Update-Version-Target"] = updateVersion.ToString()
			});
		}

		/// <inheritdoc />
		public void TrackUpdateDownloading(IUpdateInfo updateInfo)
		{
			// The URLs are joined with "|", so two URLs a and b become "a|b".
			// Environment.StackTrace records the call path that started the download.
			this.eventTracker.Track("Product-Update", new Dictionary<string, object>
			{
				["Product-Update-Track-Action"] = "Download",
				["Product-Version-Current"] = this.productInstance.Version.ToString(),
				["Product-Update-Version-Target"] = updateInfo.Version.ToString(),
				["Product-Update-Is-Critical"] = updateInfo.IsCritical,
				["Product-Update-Is-Forced"] = updateInfo.IsForce,
				["Product-Update-Uris"] = string.Join("|", updateInfo.Urls.Select(item => item.ToString())),
				["Debug-StackTrace"] = Environment.StackTrace
			});
		}

		/// <inheritdoc />
		public void TrackUpdateError(Exception exception)
		{
			// Error(null) would give Unknown, but exception.Message below is still dereferenced,
			// so the argument must be non-null.
			var error = Error(exception);

			// Debug-ErrorInformation holds the full ToString text, including any inner exceptions.
			// Debug-StackTrace holds only this exception's own trace, which is null if it was
			// never thrown.
			this.eventTracker.Track("Product-Update", new Dictionary<string, object>
			{
				["Product-Update-Track-Action"] = "Error",
				["Debug-Message"] = exception.Message,
				["Debug-ErrorCode"] = error,
				["Debug-ErrorInformation"] = exception.ToString(),
				["Debug-ErrorOrigin"] = exception.Source,
				["Debug-StackTrace"] = exception.StackTrace
			});
		}
	}
}
