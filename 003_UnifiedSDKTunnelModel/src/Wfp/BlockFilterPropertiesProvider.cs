/*
 * Keeps two flags, whether the kill switch is enabled and whether a connection was made. A
 * matching event is raised only when a setter actually changes a flag, through explicit internal
 * interface methods that run after the new value is stored.
 */
using UnifiedSDK.Tunnel.Model.Common;
using UnifiedSDK.Tunnel.Model.Extensions;

namespace UnifiedSDK.Tunnel.Model.Wfp;

internal sealed class BlockFilterPropertiesProvider : IBlockFilterPropertiesProviderInternal, IBlockFilterPropertiesProvider
{
    private bool isEnabled = false;
    private bool wasConnected = false;

    public event ValueEventHandler<bool>? IsEnabledChanged;
    public event ValueEventHandler<bool>? WasConnectedChanged;

    public bool IsKillSwitchEnabled
    {
        get => isEnabled;
        set
        {
            // A write of the current value returns early, so assigning true twice raises
            // IsEnabledChanged only once.
            if (isEnabled == value)
            {
                return;
            }

            isEnabled = value;

            ((IBlockFilterPropertiesProviderInternal)this).OnIsEnabledChanged(value);
        }
    }

    public bool WasConnected
    {
        get => wasConnected;
        set
        {
            if (wasConnected == value)
            {
                return;
            }

            wasConnected = value;

            ((IBlockFilterPropertiesProviderInternal)this).OnWasConnectedChanged(value);
        }
    }

    /// <summary>
    /// Sets the flag without raising IsEnabledChanged. A later IsKillSwitchEnabled = true then also
    /// raises nothing, because the guard sees no change.
    /// </summary>
    public void EnableSilently() => isEnabled = true;

    void IBlockFilterPropertiesProviderInternal.OnIsEnabledChanged(bool isEnabled) => IsEnabledChanged?.SafeEmit(this, isEnabled);
    void IBlockFilterPropertiesProviderInternal.OnWasConnectedChanged(bool wasConnected) => WasConnectedChanged?.SafeEmit(this, wasConnected);
}
