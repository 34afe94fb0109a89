/*
 * Pairs the ConfigurationEvent for one attempt, already stamped with the attempt id and the
 * operation context's SDK version, app version, carrier and device, with a stopwatch that starts
 * at construction.
 */
using UnifiedSDK.ServiceDiscovery;
using System;
using System.Diagnostics;

namespace UnifiedSDK.Tunnel.Model.Configuration.Tracking
{
    internal sealed class OperationTrackingData
    {
        public Stopwatch DurationStopwatch { get; } = new Stopwatch();

        public OperationTrackingData(
            Guid attemptId,
            ServiceDiscoveryOperationContext operationContext)
        {
            ConfigurationEvent = new ConfigurationEvent
            {
                AttemptID = attemptId.ToString(),
                SdkVersion = operationContext.SdkVersion.ToString(),
                AppVersion = operationContext.AppVersion.ToString(),
                CarrierId = operationContext.CarrierId,
                DeviceId = operationContext.DeviceId,
            };

            // Restart on a new stopwatch simply starts it, so timing begins when the entry is
            // created.
            DurationStopwatch.Restart();
        }

        public ConfigurationEvent ConfigurationEvent { get; internal set; }
    }
}
