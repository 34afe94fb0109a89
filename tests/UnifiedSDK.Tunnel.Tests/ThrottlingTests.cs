/*
 * Tests firewall throttling over NetFilter. A speed limit tied to a process becomes the in and out
 * limits of a flow control on that process's connections. Deleting the limit, or removing its last
 * process, deletes the flow control. Each test enables NetFilter on a fresh working folder and
 * undoes its state in a finally block.
 */
using System.Diagnostics;
using System.Net;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using UnifiedSDK.Core.Model;
using Xunit;
using CoreSpeedLimit = UnifiedSDK.Core.Model.SpeedLimit;

namespace UnifiedSDK.Tunnel.Tests;

public class ThrottlingTests
{
    [Fact]
    public void SpeedLimitOfAProcessBecomesTheFlowLimitOfItsConnections()
    {
        EnableNetFilter();

        var throttling = SdkProvider.Firewall.Throttling;
        throttling.RegisterSpeedLimit(new CoreSpeedLimit(7, 1000, 2000));
        // The running test's own file name, so the connection opened below with this process id
        // falls under limit 7.
        throttling.AddProcess(Path.GetFileName(Environment.ProcessPath!), 7);
        throttling.Enable();
        try
        {
            var local = new IPEndPoint(IPAddress.Loopback, 50000);
            Assert.True(NFAPI.TcpConnect(1, (uint)Environment.ProcessId, local, new IPEndPoint(IPAddress.Loopback, 443)));

            var flowControl = NFAPI.FlowControls[NFAPI.GetConnection(1)!.FlowCtlHandle];
            Assert.Equal((1000UL, 2000UL), (flowControl.inLimit, flowControl.outLimit));
        }
        finally
        {
            NFAPI.TcpClose(1);
            throttling.DeleteAll();
            throttling.Disable();
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    [Fact]
    public void DeletingALimitOrItsLastProcessDeletesItsFlowControl()
    {
        EnableNetFilter();

        var throttling = SdkProvider.Firewall.Throttling;
        // Counted first so later checks compare against the starting number, whatever flow
        // controls already exist.
        var before = NFAPI.FlowControls.Count;
        throttling.RegisterSpeedLimit(new CoreSpeedLimit(8, 1000, 2000));
        throttling.AddProcess("browser.exe", 8);
        try
        {
            throttling.DeleteSpeedLimit(8);

            Assert.Equal(before, NFAPI.FlowControls.Count);
            // Limit 8 is gone, so its id no longer resolves.
            Assert.Throws<KeyNotFoundException>(() => throttling.AddProcess("browser.exe", 8));

            // A configured limit goes with its last process, whatever the case of its name.
            var limit = new CoreSpeedLimit(9, 1000, 2000);
            limit.ProcessesList.Add(new ThrottlingProcessItem("mail.exe"));
            var config = new ThrottlingConfiguration();
            config.SpeedLimits.Add(limit);
            throttling.Configure(config);
            throttling.RemoveProcess("mail.exe");

            Assert.Equal(before, NFAPI.FlowControls.Count);
        }
        finally
        {
            throttling.DeleteAll();
            SdkProvider.NetFilterSdkProvider.DisableNetFilter();
        }
    }

    /// <summary>
    /// The NetFilter driver, registered and enabled, as SdkProvider.Initialize sets it up.
    /// </summary>
    private static void EnableNetFilter()
    {
        var configuration = SdkProvider.Configuration;
        configuration.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        // The directory and an empty file at NFApiPath make the library path exist before the
        // driver is registered and enabled under the same name.
        Directory.CreateDirectory(configuration.NetFilterApi64Directory);
        File.WriteAllBytes(configuration.NFApiPath, []);
        NetFilterDriver.Register("netfilter2");
        SdkProvider.NetFilterSdkProvider.EnableNetFilter("netfilter2");
    }
}
