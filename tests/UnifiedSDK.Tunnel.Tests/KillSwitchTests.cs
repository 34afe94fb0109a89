/*
 * Checks the kill switch through the WFP filters it installs, read back through the engine's own
 * enumeration calls. Enabling the kill switch must add block filters, and disabling it must bring
 * the count back to where it began. A port permit made in one firewall session must be installed
 * again after the firewall is disabled and enabled. CountFilters opens its own engine session for
 * each count, so the tests see what the engine holds rather than what the firewall records.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.Tunnel.Firewall;
using UnifiedSDK.Tunnel.Model.WfpInterop;
using Xunit;

// SdkProvider and the host stand-ins keep process-wide state, so the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnifiedSDK.Tunnel.Tests;

public sealed class KillSwitchTests
{
    /// <summary>
    /// WFP's block and permit action types, each being the action with the terminating flag 0x1000
    /// set.
    /// </summary>
    private const uint FwpActionBlock = 0x1001;
    internal const uint FwpActionPermit = 0x1002;

    [Fact]
    public void KillSwitchInstallsBlockingFiltersAndDisablingRemovesThem()
    {
        // What SdkProvider.Initialize sets up before the firewall (its code-signing check cannot pass here).
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        SdkProvider.BackendProvider.Initialize(new Uri("http://127.0.0.1/"));
        var firewall = SdkProvider.Firewall;
        firewall.Enable();
        // A baseline is taken because filters from other modules or earlier tests may already
        // exist.
        int before = CountBlockFilters();

        firewall.Killswitch.Enable();
        Assert.True(firewall.Killswitch.IsEnabled);
        Assert.True(CountBlockFilters() > before);

        firewall.Killswitch.Disable();
        Assert.False(firewall.Killswitch.IsEnabled);
        // Equality shows that disabling removed exactly the filters enabling added.
        Assert.Equal(before, CountBlockFilters());
    }

    [Fact]
    public void PortPermitIsInstalledAgainInTheNextFirewallSession()
    {
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        SdkProvider.BackendProvider.Initialize(new Uri("http://127.0.0.1/"));
        var firewall = SdkProvider.GetRequiredService<Firewall>();
        firewall.Enable();
        // As IPsecTunnel permits its ports on each start.
        firewall.KillswitchModule.PermitPort(4500, ProtocolType.Udp);
        // Disabling and enabling the firewall starts a new session, in which the earlier permit is
        // no longer expected to exist.
        firewall.Disable();
        firewall.Enable();
        // The baseline is taken in the new session, after the first permit.
        int before = CountFilters(FwpActionPermit);
        try
        {
            firewall.KillswitchModule.PermitPort(4500, ProtocolType.Udp);

            // The same port permitted again in the new session must add filters, not be skipped as
            // already permitted.
            Assert.True(CountFilters(FwpActionPermit) > before);
        }
        finally
        {
            firewall.KillswitchModule.RemovePortPermit(4500, ProtocolType.Udp);
        }
    }

    private static int CountBlockFilters() => CountFilters(FwpActionBlock);

    // Reads the filters back through the engine's own enumeration calls.
    internal static int CountFilters(uint action)
    {
        var session = new UnsafeNativeMethods.FwpmSession0();
        UnsafeNativeMethods.FwpmEngineOpen0(null, 0, null, ref session, out var engine);
        using (engine)
        {
            UnsafeNativeMethods.FwpmFilterCreateEnumHandle0(engine, IntPtr.Zero, out var enumHandle);
            // At most 10000 filters are enumerated, so any beyond that are not counted.
            UnsafeNativeMethods.FwpmFilterEnum0(engine, enumHandle, 10000, out var entries, out var count);
            int blocks = 0;
            for (int i = 0; i < count; i++)
            {
                // entries is an array of pointers, so the pointer at offset i * IntPtr.Size is
                // read and then marshalled to a filter.
                var filter = Marshal.PtrToStructure<UnsafeNativeMethods.FwpmFilter0>(Marshal.ReadIntPtr(entries, i * IntPtr.Size));
                if (filter.action.type == action)
                {
                    blocks++;
                }
            }

            // The array returned by the enumeration is freed through FwpmFreeMemory0.
            UnsafeNativeMethods.FwpmFreeMemory0(ref entries);
            return blocks;
        }
    }
}
