namespace Mystique.Infrastructure.UserSettings
{
	/// <summary>
	/// A website in the bypass-VPN list of the split-tunnelling settings; IsBypassed tells whether the entry is switched on.
	/// </summary>
	public class BypassedDomain
	{
		public string Domain { get; set; }

		public bool IsBypassed { get; set; }
	}
}
