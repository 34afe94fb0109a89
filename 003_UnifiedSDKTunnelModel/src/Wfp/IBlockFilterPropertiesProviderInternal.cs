/*
 * Adds change events for both flags to the flag provider, along with matching On…Changed methods
 * that take the new value and an EnableSilently method.
 */
using UnifiedSDK.Tunnel.Model.Common;

namespace UnifiedSDK.Tunnel.Model.Wfp
{
    internal interface IBlockFilterPropertiesProviderInternal : IBlockFilterPropertiesProvider
    {
        event ValueEventHandler<bool> IsEnabledChanged;

        event ValueEventHandler<bool> WasConnectedChanged;

        void OnIsEnabledChanged(bool isEnabled);

        void OnWasConnectedChanged(bool wasConnected);

        void EnableSilently();
    }
}
