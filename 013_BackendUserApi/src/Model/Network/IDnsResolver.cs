using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Backend.UserApi.Model.Network
{
    /// <summary>
    /// Name resolution the backend client relies on instead of the system resolver, so the
    /// addresses it finds can be cached and pinned.
    /// </summary>
    public interface IDnsResolver
    {
        /// <exception cref="KeyNotFoundException">No cached entry for the host.</exception>
        HostEntry FromCache(string hostNameOrAddress);

        IEnumerable<HostEntry> Resolve(IEnumerable<string> hostNamesOrAddresses, bool noCache = false, int? timeout = default);

        HostEntry Resolve(string hostNameOrAddress, bool noCache = false, int? timeout = default, IEnumerable<IPAddress> dnsServers = null);

        Task<IEnumerable<HostEntry>> ResolveAsync(IEnumerable<string> hostNamesOrAddresses, bool noCache = false, int? timeout = default);

        Task<HostEntry> ResolveAsync(string hostNameOrAddress, bool noCache = false, int? timeout = default, IEnumerable<IPAddress> dnsServers = null);

        void UpdateCache();
    }
}
