/*
 * Keeps per-version counts of update install and download attempts in secure storage, so callers
 * can stop retrying a version that keeps failing. UpdateHistorian persists a single UpdateAttempt
 * as JSON under one fixed key and turns each read or write failure into a log entry. UpdateHistory
 * builds on it, checking the stored counts against the config limits before incrementing them.
 * Only one record exists at a time, so a record for another version counts as no attempts.
 */
using Foundation.Annotations;
using Foundation.Common.Data.Persistence;
using Foundation.Update.Configuration;
using NLog;
using Newtonsoft.Json;
using Foundation.Update.Tracking;
using System;
using System.Globalization;

namespace Foundation.Update.History
{
	internal sealed class UpdateHistorian : IUpdateHistorian
	{
		private static readonly ILogger Logger;

		private readonly IDataContainer _dataStorage;

		public UpdateHistorian([NotNull] IDataContainer dataStorage)
		{
			Check.NotNull(dataStorage, "dataStorage");
			this._dataStorage = dataStorage;
		}

		/// <summary>
		/// Overwrites the single stored record; a failed write or serialization is logged, not
		/// thrown, so a lost save only leaves the counts lower than they should be.
		/// </summary>
		public void SaveAttempt(UpdateAttempt attempt)
		{
			try
			{
				string value = JsonConvert.SerializeObject(attempt);
				if (!this._dataStorage.TryWriteSecure("UpdateAttempt", value))
				{
					Logger.Warn<string>(CultureInfo.InvariantCulture, "Save attempt to {0} was not successful", "UpdateAttempt");
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception, "UpdateHistorian: unable to write file.");
			}
		}

		/// <summary>
		/// Returns Empty when nothing is stored, when the JSON deserializes to null, or when
		/// reading throws, so callers never get null.
		/// </summary>
		public UpdateAttempt GetAttempt()
		{
			try
			{
				if (this._dataStorage.TryReadSecure("UpdateAttempt", out string text))
				{
					UpdateAttempt updateAttempt = JsonConvert.DeserializeObject<UpdateAttempt>(text);
					if (updateAttempt != null)
					{
						return updateAttempt;
					}
					Logger.Error("Deserialization UpdateAttempt returned null value");
					return UpdateAttempt.Empty;
				}
			}
			catch (Exception exception)
			{
				Logger.Error(exception, "UpdateHistorian: unable to read file.");
			}
			return UpdateAttempt.Empty;
		}

		static UpdateHistorian()
		{
			Logger = LogManager.GetCurrentClassLogger();
		}
	}

	internal class UpdateHistory : IUpdateHistory
	{
		private readonly IUpdateHistorian _updateHistorian;

		public UpdateHistory([NotNull] IUpdateHistorian updateHistorian)
		{
			Check.NotNull(updateHistorian, "updateHistorian");
			this._updateHistorian = updateHistorian;
		}

		/// <summary>
		/// Returns false without recording when the install limit for this version is already
		/// reached; the download limit is not checked here.
		/// </summary>
		public bool AddInstallAttempt(UpdateConfig config, Version updateVersion)
		{
			Check.NotNull(config, "config");
			Check.NotNull(updateVersion, "updateVersion");
			if (this.IsInstallAttemptsExceeded(config, updateVersion))
			{
				return false;
			}
			this.RecordAttempt(updateVersion, 1, 0);
			return true;
		}

		public bool AddDownloadAttempt(UpdateConfig config, Version updateVersion)
		{
			Check.NotNull(config, "config");
			Check.NotNull(updateVersion, "updateVersion");
			// A version whose install limit is used up also refuses new downloads.
			if (this.IsInstallAttemptsExceeded(config, updateVersion) || this.IsDownloadAttemptsExceeded(config, updateVersion))
			{
				return false;
			}
			this.RecordAttempt(updateVersion, 0, 1);
			return true;
		}

		public bool IsInstallAttemptsExceeded(UpdateConfig config, Version updateVersion)
		{
			Check.NotNull(config, "config");
			Check.NotNull(updateVersion, "updateVersion");
			UpdateAttempt attempt = this._updateHistorian.GetAttempt();
			// Example with MaxInstallUpdateTries 3: a stored record for the same version with 3
			// install attempts gives true, while a record for any other version gives false.
			if (attempt == UpdateAttempt.Empty || attempt.UpdateVersion != updateVersion)
			{
				return false;
			}
			return attempt.InstallAttempts >= config.MaxInstallUpdateTries;
		}

		public bool IsDownloadAttemptsExceeded(UpdateConfig config, Version updateVersion)
		{
			Check.NotNull(config, "config");
			Check.NotNull(updateVersion, "updateVersion");
			UpdateAttempt attempt = this._updateHistorian.GetAttempt();
			if (attempt == UpdateAttempt.Empty || attempt.UpdateVersion != updateVersion)
			{
				return false;
			}
			return attempt.DownloadAttempts >= config.MaxDownloadUpdateTries;
		}

		/// <summary>
		/// Switching to a new version starts both counters over from this first attempt.
		/// </summary>
		private void RecordAttempt(Version updateVersion, int installIncrement, int downloadIncrement)
		{
			UpdateAttempt attempt = this._updateHistorian.GetAttempt();
			if (attempt.UpdateVersion == updateVersion)
			{
				this._updateHistorian.SaveAttempt(new UpdateAttempt
				{
					UpdateVersion = updateVersion,
					InstallAttempts = attempt.InstallAttempts + installIncrement,
					DownloadAttempts = attempt.DownloadAttempts + downloadIncrement
				});
			}
			else
			{
				this._updateHistorian.SaveAttempt(new UpdateAttempt
				{
					UpdateVersion = updateVersion,
					InstallAttempts = installIncrement,
					DownloadAttempts = downloadIncrement
				});
			}
		}
	}
}
