using System.Collections.Generic;
using System.Threading.Tasks;
using Mystique.Infrastructure.UserSettings;
using UnifiedSDK.Core.Model.Enums;

namespace Mystique.Infrastructure.MystiqueSettings
{
	/// <summary>
	/// The client's own settings. Setters store at once; a failure to read or write the store is a
	/// MystiqueSettingsException.
	/// </summary>
	public interface ISettingsProvider
	{
		/// <summary>The access token of the signed-in user, null when there is none.</summary>
		Task<string> GetExistingAccessTokenAsync();

		Task<string> GetCarrierId();

		/// <summary>SelectedProtocol as the SDK's protocol.</summary>
		Protocol GetSelectedVpnProtocol();

		/// <summary>The name of the protocol the user chose.</summary>
		string SelectedProtocol { get; set; }

		bool IsBypassVpnEnabled { get; set; }

		bool IsRouteViaVpnEnabled { get; set; }

		IList<BypassedDomain> BypassedDomains { get; set; }

		IList<BypassedProcess> BypassedProcesses { get; set; }

		IList<RoutedDomain> RoutedDomains { get; set; }

		IList<RoutedProcess> RoutedProcesses { get; set; }
	}
}
