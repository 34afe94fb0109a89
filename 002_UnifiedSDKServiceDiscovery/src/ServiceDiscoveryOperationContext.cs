/*
 * Record with value equality holding SDK and app versions, CarrierId and DeviceId.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System;

    public sealed record ServiceDiscoveryOperationContext(Version SdkVersion, Version AppVersion, string CarrierId, string DeviceId);
}
