/*
 * Bundles the SDK version, app version, carrier ID and device ID, which event trackers attach to
 * every event.
 */
namespace UnifiedSDK.Tunnel.Model.Configuration
{
    using System;
    using UnifiedSDK.ServiceDiscovery;

    public sealed record EventTrackingCommonProperties(Version SdkVersion, Version AppVersion, string CarrierId, string DeviceId)
    {
        public static EventTrackingCommonProperties FromOperationContext(ServiceDiscoveryOperationContext operationContext)
        {
            // A null context fails here, before any of its properties are read.
            Validation.Ensure.NotNull<ServiceDiscoveryOperationContext>(operationContext, "operationContext");
            return new EventTrackingCommonProperties(operationContext.SdkVersion, operationContext.AppVersion, operationContext.CarrierId, operationContext.DeviceId);
        }
    }
}
