/*
 * Immutable description of a dialable entry: StartDial dials ProfileName from the phonebook file
 * at PhoneBookPath.
 */
using System;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras.Internal
{
	internal sealed class Entry : IEntry
	{
		public Entry(Guid id, string profileName, string phoneBookPath)
		{
			Id = id;
			ProfileName = profileName;
			PhoneBookPath = phoneBookPath;
		}

		public Guid Id { get; }


		public string ProfileName { get; }


		public string PhoneBookPath { get; }
	}
}
