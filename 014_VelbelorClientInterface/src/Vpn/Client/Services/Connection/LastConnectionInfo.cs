// Written for the callers in 014 (no file held it): the last connection attempt (tracked with ratings and feedback).
using Foundation.Vpn;

namespace Vpn.Client.Services.Connection
{
    public class LastConnectionInfo
    {
        public string LastConnectionAttemptId { get; init; }

        public string LastConnectionBackendMode { get; init; }

        public VpnLocation LastConnectionLocation { get; init; }

        public string LastConnectionLocationAddress { get; init; }

        public string LastConnectionServerName { get; init; }
    }
}
