using UnifiedSDK.Core.Model;

namespace Mystique.Storage.Sdk
{
	public interface ILocationStorage
	{
		/// <summary>The virtual location the VPN connects to, as the SDK's node.</summary>
		VpnNode SelectedLocation { get; }
	}
}
