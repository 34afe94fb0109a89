/*
 * Splits a host's addresses into read-only IPv4 and IPv6 lists and joins them into one combined
 * list. Both constructors filter by address family and then call BuildList, which needs both
 * family lists to be set first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Backend.UserApi.Extensions;
using Newtonsoft.Json;

namespace Backend.UserApi.Model.Network
{
    public class HostEntry
    {
        private readonly string _hostName;
        public HostEntry(string hostName, params IPAddress[] addresses)
        {
            _hostName = hostName;
            AddressListIPv4 = addresses?.Where(p => p.AddressFamily == AddressFamily.InterNetwork).ToList().AsReadOnly();
            AddressListIPv6 = addresses?.Where(p => p.AddressFamily == AddressFamily.InterNetworkV6).ToList().AsReadOnly();
            BuildList();
        }

        public HostEntry(IPHostEntry entry)
        {
            _hostName = entry.HostName;
            AddressListIPv4 = entry.AddressList?.Where(p => p.AddressFamily == AddressFamily.InterNetwork).ToList().AsReadOnly();
            AddressListIPv6 = entry.AddressList?.Where(p => p.AddressFamily == AddressFamily.InterNetworkV6).ToList().AsReadOnly();
            BuildList();
        }

        public string HostName => _hostName;

        public ReadOnlyCollection<IPAddress> AddressListIPv4 { get; }

        public ReadOnlyCollection<IPAddress> AddressListIPv6 { get; }

        public ReadOnlyCollection<IPAddress> AllResolvedAddressList { get; private set; }

        private void BuildList()
        {
            var resolved = new List<IPAddress>();
            if (AddressListIPv4 != null)
            {
                resolved.AddRange(AddressListIPv4);
            }
            if (AddressListIPv6 != null)
            {
                resolved.AddRange(AddressListIPv6);
            }
            AllResolvedAddressList = resolved.AsReadOnly();
        }
    }
}
