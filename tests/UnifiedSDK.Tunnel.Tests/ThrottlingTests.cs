using System.Diagnostics;
using System.Net;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter.Interop;
using Xunit;
using CoreSpeedLimit = UnifiedSDK.Core.Model.SpeedLimit;

namespace UnifiedSDK.Tunnel.Tests;

public class ThrottlingTests
{
    [Fact]
    public void SpeedLimitOfAProcessBecomesTheFlowLimitOfItsConnections()
    {
        var configuration = SdkProvider.Configuration;
        configuration.WorkingFolder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(configuration.NetFilterApi64Directory);
        File.WriteAllBytes(configuration.NFApiPath, []);
        NetFilterDriver.Register("netfilter2");
        SdkProvider.NetFilterSdkProvider.EnableNetFilter("netfilter2");

        var throttling = SdkProvider.Firewall.Throttling;
        throttling.RegisterSpeedLimit(new CoreSpeedLimit(7, 1000, 2000));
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
}
