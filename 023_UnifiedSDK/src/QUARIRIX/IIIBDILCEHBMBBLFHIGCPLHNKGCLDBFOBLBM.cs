/*
 * Holds a dial entry's id, profile name and phonebook path as read-only values; the connector
 * reads ProfileName for the dial parameters and PhoneBookPath for the dial call.
 */
using System;
using UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras;

namespace QUARIRIX
{
    internal sealed class IIIBDILCEHBMBBLFHIGCPLHNKGCLDBFOBLBM : IEntry
    {
        private readonly Guid _id;

        private readonly string _profileName;

        private readonly string _phoneBookPath;

        /// <summary>
        /// Stores the values exactly as given, with no checks for null or empty.
        /// </summary>
        public IIIBDILCEHBMBBLFHIGCPLHNKGCLDBFOBLBM(Guid id, string entryName, string phonebookPath)
        {
            _id = id;
            _profileName = entryName;
            _phoneBookPath = phonebookPath;
        }

        public Guid Id
        {
            get
            {
                return _id;
            }
        }

        public string ProfileName
        {
            get
            {
                return _profileName;
            }
        }

        public string PhoneBookPath
        {
            get
            {
                return _phoneBookPath;
            }
        }
    }
}
