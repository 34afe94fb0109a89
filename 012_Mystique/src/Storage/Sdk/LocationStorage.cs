using Mystique.Infrastructure.MystiqueSettings;
using UnifiedSDK.Core.Model;

namespace Mystique.Storage.Sdk
{
	/// <summary>
	/// The selected location from the settings file: a named location, or the optimal one when
	/// none is set.
	/// </summary>
	public class LocationStorage : ILocationStorage
	{
		private readonly SettingsProvider settingsProvider;

		public LocationStorage(SettingsProvider settingsProvider)
		{
			this.settingsProvider = settingsProvider;
		}

		public VpnNode SelectedLocation
		{
			get
			{
				var location = settingsProvider.SelectedLocation;
				return string.IsNullOrEmpty(location)
					? new OptimalLocationNode()
					: new VpnCustomLocation { Location = location };
			}
		}
	}
}
