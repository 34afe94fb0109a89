/*
 * Holds an immutable record of one phone-book entry: its GUID, profile name and phone-book path.
 * The constructor rejects an empty name or path but does not check the id, so Guid.Empty is
 * accepted.
 */
using System;
using Foundation.Annotations;

namespace Foundation.Vpn.Ipsec.Ras.Internal
{
    internal sealed class Entry : IEntry
    {
        private readonly Guid _id;
        private readonly string _profileName;
        private readonly string _phoneBookPath;

        public Entry(
                Guid id,
                string profileName,
                string phoneBookPath)
        {
            Check.NotEmpty(profileName, nameof(profileName));
            Check.NotEmpty(phoneBookPath, nameof(phoneBookPath));
            _id = id;
            _profileName = profileName;
            _phoneBookPath = phoneBookPath;
        }

        public Guid Id => _id;

        public string ProfileName => _profileName;

        public string PhoneBookPath => _phoneBookPath;
    }
}
