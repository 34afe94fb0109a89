/*
 * Lets callers switch NetFilter on and off, select which driver it uses, and guard operations that
 * need it. Enabling records or changes the driver name in the shared parameters and then
 * initializes the service. The IsNetFilterEnabled flag is what ThrowIfNetFilterDisabled checks.
 */
using System;
using System.Text;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Firewall.NetFilter
{
  public sealed class NetFilterSdkProvider
  {
    private readonly NetFilterSdkService netFilterSdkService;
    private readonly NetFilterSdkParameters netFilterSdkParameters;

    internal NetFilterSdkProvider(NetFilterSdkService netFilterSdkService, NetFilterSdkParameters netFilterSdkParameters) =>
      (this.netFilterSdkService, this.netFilterSdkParameters) = (netFilterSdkService, netFilterSdkParameters);

    public bool IsNetFilterEnabled { get; private set; } = false;

    public void EnableNetFilter(string driverName)
    {
      // The first call adopts the given name. The comparison below then matches, so no disable
      // happens.
      if (string.IsNullOrEmpty(netFilterSdkParameters.DriverName))
      {
        netFilterSdkParameters.DriverName = driverName;
      }
      // The names are compared without regard to case. A stored "abc" and a requested "ABC" count
      // as the same driver and keep the stored spelling.
      if (netFilterSdkParameters.DriverName?.Equals(driverName, StringComparison.OrdinalIgnoreCase) == false)
      {
        // Driver has changed, disable current driver.
        netFilterSdkService.Disable();
        netFilterSdkParameters.DriverName = driverName;
      }

      // Initialize runs on every call, even when the driver is unchanged.
      netFilterSdkService.Initialize();
      IsNetFilterEnabled = true;
    }

    public void DisableNetFilter()
    {
      netFilterSdkService.Disable();
      IsNetFilterEnabled = false;
    }

    /// <summary>
    /// Throws NotSupportedException when disabled. A given description appears in parentheses after
    /// "This operation".
    /// </summary>
    public void ThrowIfNetFilterDisabled(string? operationDescription = null)
    {
      if (!IsNetFilterEnabled)
      {
        var builder = new StringBuilder();
        builder.Append("This operation ");
        if (operationDescription != null)
        {
          builder.Append($"({operationDescription}) ");
        }
        builder.Append("is not supported with NetFilter driver disabled. ");
        builder.Append("Use -nf command line switch to specify NetFilter driver name when installing the service.");
        throw new NotSupportedException(builder.ToString());
      }
    }
  }
}
