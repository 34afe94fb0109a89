namespace Mystique.Infrastructure.UserSettings
{
	/// <summary>
	/// A website in the route-via-VPN list of the split-tunnelling settings; IsRouted tells whether the entry is switched on.
	/// </summary>
	public class RoutedDomain
	{
		public string Domain { get; set; }

		public bool IsRouted { get; set; }
	}
}
