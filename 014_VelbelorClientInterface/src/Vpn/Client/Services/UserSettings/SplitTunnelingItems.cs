// Written for the callers in 014 (no file held it): the entries of the split-tunnelling lists: a domain or an
// application (path and name) that bypasses the VPN (Excluded) or is routed through it (Routed).
namespace Vpn.Client.Services.UserSettings
{
    public class ExcludedDomain
    {
        public string Domain { get; init; }

        public bool Excluded { get; init; }
    }

    public class ExcludedProcess
    {
        public string Process { get; init; }

        public string Name { get; init; }

        public bool Excluded { get; init; }
    }

    public class RoutedDomain
    {
        public string Domain { get; init; }

        public bool Routed { get; init; }
    }

    public class RoutedProcess
    {
        public string Process { get; init; }

        public string Name { get; init; }

        public bool Routed { get; init; }
    }
}
