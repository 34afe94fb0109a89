namespace Mystique.Infrastructure.UserSettings
{
	/// <summary>
	/// An application in the bypass-VPN list of the split-tunnelling settings: Process is the path
	/// of its executable, Name and Icon (image bytes) are shown; IsBypassed tells whether the entry is switched on.
	/// </summary>
	public class BypassedProcess
	{
		public string Process { get; set; }

		public string Name { get; set; }

		public byte[] Icon { get; set; }

		public bool IsBypassed { get; set; }
	}
}
