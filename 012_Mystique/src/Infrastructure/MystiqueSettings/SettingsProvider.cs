using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mystique.Infrastructure.UserSettings;
using Mystique.Shared;
using Newtonsoft.Json;
using UnifiedSDK.Core.Model.Enums;

namespace Mystique.Infrastructure.MystiqueSettings
{
	/// <summary>
	/// Settings kept in a JSON file (MystiqueSettings). The file is read on first use and written
	/// again after each change; a missing file reads as the defaults.
	/// </summary>
	public class SettingsProvider : ISettingsProvider
	{
		private readonly string filePath;
		private readonly object sync = new object();
		private MystiqueSettings settings;

		public SettingsProvider(string filePath)
		{
			Check.IsNullOrWhiteSpace(filePath, nameof(filePath));
			this.filePath = filePath;
		}

		public string SelectedProtocol
		{
			get => Read(s => s.SelectedProtocol);
			set => Write(s => s.SelectedProtocol = value);
		}

		public bool IsBypassVpnEnabled
		{
			get => Read(s => s.IsBypassVpnEnabled);
			set => Write(s => s.IsBypassVpnEnabled = value);
		}

		public bool IsRouteViaVpnEnabled
		{
			get => Read(s => s.IsRouteViaVpnEnabled);
			set => Write(s => s.IsRouteViaVpnEnabled = value);
		}

		public IList<BypassedDomain> BypassedDomains
		{
			get => Read(s => s.BypassedDomains);
			set => Write(s => s.BypassedDomains = value?.ToList() ?? new List<BypassedDomain>());
		}

		public IList<BypassedProcess> BypassedProcesses
		{
			get => Read(s => s.BypassedProcesses);
			set => Write(s => s.BypassedProcesses = value?.ToList() ?? new List<BypassedProcess>());
		}

		public IList<RoutedDomain> RoutedDomains
		{
			get => Read(s => s.RoutedDomains);
			set => Write(s => s.RoutedDomains = value?.ToList() ?? new List<RoutedDomain>());
		}

		public IList<RoutedProcess> RoutedProcesses
		{
			get => Read(s => s.RoutedProcesses);
			set => Write(s => s.RoutedProcesses = value?.ToList() ?? new List<RoutedProcess>());
		}

		public Task<string> GetExistingAccessTokenAsync()
		{
			return Task.FromResult(Read(s => s.AccessToken));
		}

		public Task<string> GetCarrierId()
		{
			return Task.FromResult(Read(s => s.CarrierId));
		}

		/// <summary>
		/// The chosen protocol by name (the settings screen offers those the service gets
		/// credentials for); none chosen ("Undefined", or a name that is no protocol) gives
		/// ChameleonAutomatic, the automatic choice among them.
		/// </summary>
		public Protocol GetSelectedVpnProtocol()
		{
			if (Enum.TryParse(SelectedProtocol, out Protocol protocol) && protocol != Protocol.Unknown)
			{
				return protocol;
			}

			return Protocol.ChameleonAutomatic;
		}

		/// <summary>
		/// The location settings, for the location storage that shares this file.
		/// </summary>
		internal string SelectedLocation => Read(s => s.SelectedLocation);

		private T Read<T>(Func<MystiqueSettings, T> read)
		{
			lock (sync)
			{
				return read(Load());
			}
		}

		private void Write(Action<MystiqueSettings> write)
		{
			lock (sync)
			{
				var current = Load();
				write(current);
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
					File.WriteAllText(filePath, JsonConvert.SerializeObject(current, Formatting.Indented));
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					throw new MystiqueSettingsException("Cannot write the settings file " + filePath, e);
				}
			}
		}

		private MystiqueSettings Load()
		{
			if (settings != null)
			{
				return settings;
			}

			try
			{
				settings = File.Exists(filePath)
					? JsonConvert.DeserializeObject<MystiqueSettings>(File.ReadAllText(filePath)) ?? new MystiqueSettings()
					: new MystiqueSettings();
				return settings;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
			{
				throw new MystiqueSettingsException("Cannot read the settings file " + filePath, e);
			}
		}
	}
}
