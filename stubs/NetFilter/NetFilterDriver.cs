// Stand-in for the NetFilter kernel driver's service entry: registered by the installer, started
// and stopped through the service control manager (NetFilterServiceController). nf_init opens the
// driver only while it runs.
namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

internal static class NetFilterDriver
{
	private static readonly Dictionary<string, bool> drivers = new(StringComparer.OrdinalIgnoreCase);

	internal static void Register(string driverName)
	{
		lock (drivers) drivers.TryAdd(driverName, false);
	}

	internal static bool Start(string driverName) => SetRunning(driverName, true);

	internal static void Stop(string driverName) => SetRunning(driverName, false);

	internal static bool IsRunning(string driverName)
	{
		lock (drivers) return drivers.TryGetValue(driverName, out var running) && running;
	}

	private static bool SetRunning(string driverName, bool running)
	{
		lock (drivers)
		{
			if (!drivers.ContainsKey(driverName))
			{
				throw new InvalidOperationException($"Service {driverName} was not found on computer '.'.");
			}
			return drivers[driverName] = running;
		}
	}
}
