/*
 * Models a country as a VpnNode holding a country code and a server count, both freely settable.
 */
using System;

namespace UnifiedSDK.Core.Model
{
	[Serializable]
	public class VpnServerCountry : VpnNode
	{
		private string countryCode;

		private int servers;

		public string CountryCode
		{
			get
			{
				return countryCode;
			}
			set
			{
				countryCode = value;
			}
		}

		public int Servers
		{
			get
			{
				return servers;
			}
			set
			{
				servers = value;
			}
		}

		/// <summary>
		/// Only the country code goes into this string; the server count is left out.
		/// </summary>
		public override string ServerRepresentation => CountryCode;
	}
}
