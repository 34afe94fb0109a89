/*
 * Merges a fixed set of common fields with each event's own payload and passes the merged map to
 * an IReportSender. The constructor points that sender at a fixed endpoint and topic, so every
 * later Track call goes there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedSDK.Tunnel.Model.Configuration;
using UnifiedSDK.Tunnel.Model.Reporting;

namespace UnifiedSDK.Tunnel.Internal
{
    internal sealed class ReportingEventTracker : IEventTracker
    {
        private readonly IReportSender _reportSender;

        public ReportingEventTracker(IReportSender reportSender)
        {
            _reportSender = reportSender;
            // This overwrites any endpoint or topic already set on the injected sender.
            _reportSender.ReportEndpoint = new Uri("https://tracking2.fastapm.com/analysis/v1/applog/webreport");
            _reportSender.GprTopic = "advanced_global_lormero_app_log";
        }

        public void Track(string eventName, IReadOnlyDictionary<string, object> payload, EventTrackingCommonProperties commonProperties)
        {
            // Common fields come first, then the payload. ToDictionary throws if the payload
            // repeats a key such as "appId" or "deviceId".
            Dictionary<string, object> properties = Enumerable.ToDictionary(
                Enumerable.Concat(BuildCommonProperties(commonProperties), payload),
                x => x.Key,
                x => x.Value
            );
            _reportSender.Track(eventName, properties);
        }

        private static Dictionary<string, object> BuildCommonProperties(EventTrackingCommonProperties commonProperties)
        {
            // The timestamp is taken on each call, in milliseconds since the Unix epoch. The SDK
            // and app versions are sent as strings.
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "appId", "com.unified.sdk" },
                { "apkVersion", commonProperties.SdkVersion.ToString() },
                { "carrierid", commonProperties.CarrierId },
                { "deviceId", commonProperties.DeviceId },
                { "appVersion", commonProperties.AppVersion.ToString() },
                { "dispatchTimeStamp", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }
            };
        }
    }
}
