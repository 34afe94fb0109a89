/*
 * Holds the identity of a phonebook entry as EntryCatalog returns it: the id RAS holds for the
 * entry, its name and the phonebook file it lives in.
 */
using System;

using UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras.Interop.RasBindings.Structures;

namespace UnifiedSDK.Tunnel.Model.Tunnel.IPsec.Ras
{
    internal sealed class Entry
    {
        internal Entry(Guid id, string profileName, string phoneBookPath)
        {
            Id = id;
            ProfileName = profileName;
            PhoneBookPath = phoneBookPath;
        }

        internal Guid Id { get; }

        internal string ProfileName { get; }

         internal string PhoneBookPath { get; }
    }
}
