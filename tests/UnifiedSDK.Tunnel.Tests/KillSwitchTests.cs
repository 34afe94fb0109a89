using System.Runtime.InteropServices;
using UnifiedSDK.Tunnel;
using UnifiedSDK.Tunnel.Model.WfpInterop;
using Xunit;

// SdkProvider and the host stand-ins keep process-wide state, so the tests of this assembly run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnifiedSDK.Tunnel.Tests;

public sealed class KillSwitchTests
{
    private const uint FwpActionBlock = 0x1001;

    [Fact]
    public void KillSwitchInstallsBlockingFiltersAndDisablingRemovesThem()
    {
        // What SdkProvider.Initialize sets up before the firewall (its code-signing check cannot pass here).
        SdkProvider.Configuration.SetApplicationCommonDataPath(Directory.CreateTempSubdirectory().FullName);
        SdkProvider.BackendProvider.Initialize(new Uri("http://127.0.0.1/"));
        var firewall = SdkProvider.Firewall;
        firewall.Enable();
        int before = CountBlockFilters();

        firewall.Killswitch.Enable();
        Assert.True(firewall.Killswitch.IsEnabled);
        Assert.True(CountBlockFilters() > before);

        firewall.Killswitch.Disable();
        Assert.False(firewall.Killswitch.IsEnabled);
        Assert.Equal(before, CountBlockFilters());
    }

    // Reads the filters back through the engine's own enumeration calls.
    private static int CountBlockFilters()
    {
        var session = new UnsafeNativeMethods.FwpmSession0();
        UnsafeNativeMethods.FwpmEngineOpen0(null, 0, null, ref session, out var engine);
        using (engine)
        {
            UnsafeNativeMethods.FwpmFilterCreateEnumHandle0(engine, IntPtr.Zero, out var enumHandle);
            UnsafeNativeMethods.FwpmFilterEnum0(engine, enumHandle, 10000, out var entries, out var count);
            int blocks = 0;
            for (int i = 0; i < count; i++)
            {
                var filter = Marshal.PtrToStructure<UnsafeNativeMethods.FwpmFilter0>(Marshal.ReadIntPtr(entries, i * IntPtr.Size));
                if (filter.action.type == FwpActionBlock)
                {
                    blocks++;
                }
            }

            UnsafeNativeMethods.FwpmFreeMemory0(ref entries);
            return blocks;
        }
    }
}
