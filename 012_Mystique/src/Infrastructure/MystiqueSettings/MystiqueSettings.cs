using System.Collections.Generic;
using Mystique.Infrastructure.UserSettings;

namespace Mystique.Infrastructure.MystiqueSettings
{
	/// <summary>
	/// The content of the settings file (JSON).
	/// </summary>
	public class MystiqueSettings
	{
		public string AccessToken { get; set; }

		public string CarrierId { get; set; }

		/// <summary>"Undefined" (the settings screen's automatic choice) until one is chosen.</summary>
		public string SelectedProtocol { get; set; } = "Undefined";

		/// <summary>The virtual location to connect to; empty for the optimal one.</summary>
		public string SelectedLocation { get; set; }

		public bool IsBypassVpnEnabled { get; set; }

		public bool IsRouteViaVpnEnabled { get; set; }

		public List<BypassedDomain> BypassedDomains { get; set; } = new List<BypassedDomain>();

		public List<BypassedProcess> BypassedProcesses { get; set; } = new List<BypassedProcess>();

		public List<RoutedDomain> RoutedDomains { get; set; } = new List<RoutedDomain>();

		public List<RoutedProcess> RoutedProcesses { get; set; } = new List<RoutedProcess>();
	}
}
