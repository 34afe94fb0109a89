/*
 * Starts, stops and queries the filtering driver by name. On Windows it works through the service
 * control manager and waits up to ServiceOperationTimeout for each state change. On other systems
 * each call is handed to NetFilterDriver.
 */
using System.ComponentModel;
using System.ServiceProcess;
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;

public static class NetFilterServiceController
{
	private static readonly TimeSpan ServiceOperationTimeout = TimeSpan.FromSeconds(10.0);

	public static bool StartService(string driverName)
	{
		Check.NotEmpty(driverName, "driverName");
		if (!OperatingSystem.IsWindows()) return NetFilterDriver.Start(driverName);
		using ServiceController serviceController = new ServiceController(driverName);
		// A running driver is stopped first, so StartService also restarts a driver that is
		// already running. For a stopped service this step does nothing, because CanStop is false.
		StopServiceIfPossible(driverName, serviceController);
		serviceController.Start();
		// If Running is not reached within ten seconds, WaitForStatus throws a timeout exception
		// instead of returning.
		serviceController.WaitForStatus(ServiceControllerStatus.Running, ServiceOperationTimeout);
		return serviceController.Status == ServiceControllerStatus.Running;
	}

	public static void StopService(string driverName)
	{
		Check.NotEmpty(driverName, "driverName");
		if (!OperatingSystem.IsWindows()) { NetFilterDriver.Stop(driverName); return; }
		using ServiceController serviceController = new ServiceController(driverName);
		StopServiceIfPossible(driverName, serviceController);
	}

	public static bool IsServiceRunning(string driverName)
	{
		try
		{
			if (!OperatingSystem.IsWindows()) return NetFilterDriver.IsRunning(driverName);
			// Only the driver services returned by GetDevices are searched. A name with no match
			// gives false, and a Win32Exception from the query is also reported as not running.
			ServiceController? serviceController = ServiceController.GetDevices().SingleOrDefault((ServiceController controller) => controller.ServiceName == driverName);
			bool result;
			if (serviceController == null)
			{
				result = false;
			}
			else
			{
				result = serviceController.Status == ServiceControllerStatus.Running;
			}
			return result;
		}
		catch (Win32Exception)
		{
			return false;
		}
	}

	private static void StopServiceIfPossible(string driverName, ServiceController serviceController)
	{
		if (serviceController.CanStop)
		{
			serviceController.Stop();
			serviceController.WaitForStatus(ServiceControllerStatus.Stopped, ServiceOperationTimeout);
		}
	}
}
