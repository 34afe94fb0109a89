using System.Globalization;

namespace Foundation.Common
{
	/// <summary>
	/// Where the machine is set to be.
	/// </summary>
	internal static class GeoLocation
	{
		/// <summary>
		/// ISO 3166-1 alpha-2 code of the current region.
		/// </summary>
		public static string? CountryCodeIso2 => RegionInfo.CurrentRegion.TwoLetterISORegionName;
	}
}
