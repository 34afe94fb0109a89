/*
 * Builds and sends analytics events for the start and end of a VPN connection attempt. Each public
 * entry point checks its VpnConnectionInfo, fills a summary event from the connection info and
 * settings, and tracks it through IReportSender. It then waits three seconds, and fills and tracks
 * a detailed event that also carries a network availability check. The Fill methods read the same
 * VpnConnectionInfo fields and finish through FillGeneralProperties for properties shared by all
 * events. Failures while filling or sending are caught and logged per event, so the detailed event
 * is still attempted when the summary one fails.
 */
using Mystique.Extensions;
using Mystique.Infrastructure.MystiqueSettings;
using Mystique.Infrastructure.SystemInfo;
using Mystique.Infrastructure.UserInfo;
using Mystique.Reporting;
using Mystique.Reporting.Events.ConnectionEvents;
using Mystique.Vpn.NetworkAvailability;
using NLog;
using System;
using System.Globalization;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model.Enums;

namespace Mystique.Vpn
{
	public sealed partial class VpnConnectionReporting : IVpnConnectionReporting
	{
		/// <summary>
		/// Pause, in milliseconds, between tracking a summary event and building its detailed
		/// counterpart; both public methods use it.
		/// </summary>
		private const int DelayMsForDetailedEvent = 3000;

		private readonly ISystemInfoProvider systemInfoProvider;
		/// <summary>
		/// Used only by the detailed events, which run a fresh availability check and read its
		/// passed-test count.
		/// </summary>
		private readonly INetworkAvailabilityTester networkAvailabilityTester;
		/// <summary>
		/// Source of the split tunnelling counts and flags reported in the start events.
		/// </summary>
		private readonly ISettingsProvider settingsProvider;
		private readonly IUserInfoProvider userInfoProvider;
		private readonly IReportSender reportSender;
		private readonly ILogger logger;

		public VpnConnectionReporting(ISystemInfoProvider systemInfoProvider,
			INetworkAvailabilityTester networkAvailabilityTester,
			ISettingsProvider settingsProvider,
			IUserInfoProvider userInfoProvider,
			IReportSender reportSender,
			ILogger logger)
		{
			this.systemInfoProvider = systemInfoProvider;
			this.networkAvailabilityTester = networkAvailabilityTester;
			this.settingsProvider = settingsProvider;
			this.userInfoProvider = userInfoProvider;
			this.reportSender = reportSender;
			this.logger = logger;
		}

		/// <summary>
		/// async void: callers cannot await completion or observe errors, and the call returns to
		/// them at the first await while both events are still pending. eventTimeStamp becomes the
		/// events' Time, while Duration uses the clock at fill time.
		/// </summary>
		public async void SendConnectionEndEvent(VpnConnectionInfo vpnConnectionInfo, DateTime eventTimeStamp, string errorMessage, OperationalError errorCode)
		{
			// Nothing is sent for a null info, since every Fill method dereferences it.
			if (vpnConnectionInfo == null)
			{
				logger.Error("VpnConnectionInfo is null, unable to fill end connection events");
				return;
			}

			// Summary and detailed events sit in separate try blocks, so a failure in one does not
			// stop the other.
			try
			{
				var eventDto = FillConnectionEndEvent(vpnConnectionInfo, eventTimeStamp, errorMessage, (int)errorCode);
await reportSender.Track("connection_end", eventDto.ToReadOnlyDictionary()).ConfigureAwait(false);			}
			catch (Exception ex)
			{
				logger.Error(ex, "Exception during send ConnectionEnd");
			}

			// Runs after the summary send completes or fails, so the detailed event is built at
			// least three seconds later and its availability check reflects that later moment.
			await Task.Delay(DelayMsForDetailedEvent).ConfigureAwait(false);

			try
			{
				var eventDto = FillConnectionEndDetailedEvent(vpnConnectionInfo, eventTimeStamp, errorMessage, (int)errorCode);
await reportSender.Track("connection_end_detailed", eventDto.ToReadOnlyDictionary()).ConfigureAwait(false);			}
			catch (Exception ex)
			{
				logger.Error(ex, "Exception during send ConnectionEndDetailed");
			}
		}

		/// <summary>
		/// Mirrors SendConnectionEndEvent with the start event pair; the same async void, null and
		/// error handling rules apply.
		/// </summary>
		public async void SendConnectionStartEvent(VpnConnectionInfo vpnConnectionInfo, DateTime eventTimeStamp, string errorMessage, OperationalError errorCode)
		{
			if (vpnConnectionInfo == null)
			{
				logger.Error("VpnConnectionInfo is null, unable to fill start connection events");
				return;
			}

			try
			{
				var eventDto = FillConnectionStartEvent(vpnConnectionInfo, eventTimeStamp, errorMessage, (int)errorCode);
await reportSender.Track("connection_start", eventDto.ToReadOnlyDictionary()).ConfigureAwait(false);			}
			catch (Exception ex)
			{
				logger.Error(ex, "Exception during send ConnectionStart");
			}

			await Task.Delay(DelayMsForDetailedEvent).ConfigureAwait(false);

			try
			{
				var eventDto = FillConnectionStartDetailedEvent(vpnConnectionInfo, eventTimeStamp, errorMessage, (int)errorCode);
await reportSender.Track("connection_start_detailed", eventDto.ToReadOnlyDictionary()).ConfigureAwait(false);			}
			catch (Exception ex)
			{
				logger.Error(ex, "Exception during send ConnectionStartDetailed");
			}
		}

		/// <summary>
		/// Summary start event: identifiers, timing, partner data, error and the split tunnelling
		/// setup, where a null process or domain list counts as 0.
		/// </summary>
		private ConnectionStartEvent FillConnectionStartEvent(VpnConnectionInfo vpnConnectionInfo, DateTime eventTimeStamp, string errorMessage, int errorCode)
		{
			// Catime and Epoch both hold ConnectionAttemptTime in Unix time, as invariant text and
			// as a number. Duration is milliseconds from ConnectionAttemptTime to DateTime.UtcNow
			// at fill time, so an attempt at 10:00:00.000 UTC filled at 10:00:02.500 gives 2500.
			// AppName wraps the carrier id, so "abc" gives "com.abc.windows".
			var eventDto = new ConnectionStartEvent
			{
				Caid = vpnConnectionInfo.ConnectionAttemptId.ToString(),
				Catime = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime().ToString(CultureInfo.InvariantCulture),
				Epoch = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime(),
				Duration = (long)(DateTime.UtcNow - vpnConnectionInfo.ConnectionAttemptTime).TotalMilliseconds,
				Time = eventTimeStamp.ToUnixTime(),
				PartnerCarrier = vpnConnectionInfo.PartnerCarrierId,
				AfToken = vpnConnectionInfo.PartnerToken,
				ToCountry = vpnConnectionInfo.VirtualLocation,
				AppName = "com." + vpnConnectionInfo.PartnerCarrierId + ".windows",
				Error = errorMessage,
				ErrorCode = errorCode.ToString(CultureInfo.InvariantCulture),
				ClientConnectionConfig = new ClientConnectionConfig
				{
					BypassConfiguration = new BypassConfiguration
					{
						BypassApps = settingsProvider.BypassedProcesses?.Count ?? 0,
						BypassDomains = settingsProvider.BypassedDomains?.Count ?? 0,
						BypassEnabled = settingsProvider.IsBypassVpnEnabled
					},
					RouteConfiguration = new RouteConfiguration
					{
						RouteApps = settingsProvider.RoutedProcesses?.Count ?? 0,
						RouteDomains = settingsProvider.RoutedDomains?.Count ?? 0,
						RouteEnabled = settingsProvider.IsRouteViaVpnEnabled
					}
				}
			};

			// A ref argument must match the parameter type exactly, so the event goes through a
			// local of the base type before the shared properties are filled.
			BaseConnectionEvent baseConnectionEvent = eventDto;
			FillGeneralProperties(ref baseConnectionEvent);
			return eventDto;
		}

		/// <summary>
		/// Detailed start event: the summary fields without Duration, plus the network availability
		/// score and check notes.
		/// </summary>
		private ConnectionStartDetailedEvent FillConnectionStartDetailedEvent(VpnConnectionInfo vpnConnectionInfo, DateTime eventTimeStamp, string errorMessage, int errorCode)
		{
			// Built before the event, so CheckNetworkAvailability has run by the time
			// PassedTestCount is read below.
			var notes = new ConnectionNotes
			{
				NetworkAvailabilityTest = networkAvailabilityTester.CheckNetworkAvailability(),
			};
			// NetworkAvailability is PassedTestCount divided by 3, rounded to two decimals and
			// written with invariant culture: 2 passes give 0.666… and then "0.67", while 3 give
			// "1".
			var eventDto = new ConnectionStartDetailedEvent()
			{
				Caid = vpnConnectionInfo.ConnectionAttemptId.ToString(),
				Catime = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime().ToString(CultureInfo.InvariantCulture), 
				Epoch = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime(),
				Time = eventTimeStamp.ToUnixTime(),
				NetworkAvailability = ((float)Math.Round((decimal.Divide(networkAvailabilityTester.PassedTestCount, 3)), 2)).ToString(CultureInfo.InvariantCulture),
				PartnerCarrier = vpnConnectionInfo.PartnerCarrierId,
				AfToken = vpnConnectionInfo.PartnerToken,
				ToCountry = vpnConnectionInfo.VirtualLocation,
				AppName = "com." + vpnConnectionInfo.PartnerCarrierId + ".windows",
				Error = errorMessage,
				ErrorCode = errorCode.ToString(CultureInfo.InvariantCulture),
				ClientConnectionConfig = new ClientConnectionConfig
				{
					BypassConfiguration = new BypassConfiguration
					{
						BypassApps = settingsProvider.BypassedProcesses?.Count ?? 0,
						BypassDomains = settingsProvider.BypassedDomains?.Count ?? 0,
						BypassEnabled = settingsProvider.IsBypassVpnEnabled
					},
					RouteConfiguration = new RouteConfiguration
					{
						RouteApps = settingsProvider.RoutedProcesses?.Count ?? 0,
						RouteDomains = settingsProvider.RoutedDomains?.Count ?? 0,
						RouteEnabled = settingsProvider.IsRouteViaVpnEnabled
					}
				},
				Notes = notes
			};

			BaseConnectionEvent baseConnectionEvent = eventDto;
			FillGeneralProperties(ref baseConnectionEvent);
			return eventDto;
		}

		/// <summary>
		/// Summary end event: identifiers, timing, partner data, error and traffic counters;
		/// BytesIn takes BytesReceived and BytesOut takes BytesSent.
		/// </summary>
		private ConnectionEndEvent FillConnectionEndEvent(VpnConnectionInfo vpnConnectionInfo, DateTime eventTimeStamp, string errorMessage, int errorCode)
		{
			var eventDto = new ConnectionEndEvent
			{
				Caid = vpnConnectionInfo.ConnectionAttemptId.ToString(),
				Catime = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime().ToString(CultureInfo.InvariantCulture),
				Epoch = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime(),
				Duration = (long)(DateTime.UtcNow - vpnConnectionInfo.ConnectionAttemptTime).TotalMilliseconds,
				Time = eventTimeStamp.ToUnixTime(),
				PartnerCarrier = vpnConnectionInfo.PartnerCarrierId,
				AfToken = vpnConnectionInfo.PartnerToken,
				ToCountry = vpnConnectionInfo.VirtualLocation,
				AppName = "com." + vpnConnectionInfo.PartnerCarrierId + ".windows",
				Error = errorMessage,
				ErrorCode = errorCode.ToString(CultureInfo.InvariantCulture),
				Traffic = new Traffic
				{
					BytesIn = vpnConnectionInfo.BytesReceived,
					BytesOut = vpnConnectionInfo.BytesSent
				}
			};

			BaseConnectionEvent baseConnectionEvent = eventDto;
			FillGeneralProperties(ref baseConnectionEvent);
			return eventDto;

		}

		/// <summary>
		/// Detailed end event: like the detailed start event, but with no client connection
		/// configuration.
		/// </summary>
		private ConnectionEndDetailedEvent FillConnectionEndDetailedEvent(VpnConnectionInfo vpnConnectionInfo, DateTime eventTimeStamp, string errorMessage, int errorCode)
		{
			var notes = new ConnectionNotes
			{
				NetworkAvailabilityTest = networkAvailabilityTester.CheckNetworkAvailability()
			};

			// Shares the availability scoring of FillConnectionStartDetailedEvent, so both
			// detailed events report on the same scale.
			var eventDto = new ConnectionEndDetailedEvent
			{
				Caid = vpnConnectionInfo.ConnectionAttemptId.ToString(),
				Catime = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime().ToString(CultureInfo.InvariantCulture), 
				Epoch = vpnConnectionInfo.ConnectionAttemptTime.ToUnixTime(),
				Time = eventTimeStamp.ToUnixTime(),
				NetworkAvailability = ((float)Math.Round((decimal.Divide(networkAvailabilityTester.PassedTestCount, 3)), 2)).ToString(CultureInfo.InvariantCulture),
				PartnerCarrier = vpnConnectionInfo.PartnerCarrierId,
				AfToken = vpnConnectionInfo.PartnerToken,
				ToCountry = vpnConnectionInfo.VirtualLocation,
				AppName = "com." + vpnConnectionInfo.PartnerCarrierId + ".windows",
				Error = errorMessage,
				ErrorCode = errorCode.ToString(CultureInfo.InvariantCulture),
				Notes = notes
			};

			BaseConnectionEvent baseConnectionEvent = eventDto;
			FillGeneralProperties(ref baseConnectionEvent);
			return eventDto;
		}
	}
}
