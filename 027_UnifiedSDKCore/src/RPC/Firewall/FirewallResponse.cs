/*
 * Holds the result of one firewall RPC call, with a slot per operation matching FirewallRequest
 * plus two route-via-VPN update slots. Most slots are plain MethodResponse, while PermitProcess
 * and GetKillSwitchState use subtypes of it. Null slots are skipped when written to JSON, and
 * IItem.Assign fills a slot by name, rejecting unknown names with ArgumentException.
 */
using System;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.RPC.Firewall
{
	[Serializable]
	public sealed class FirewallResponse : IItem
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse Enable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse Disable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse UpdateBypassProcesses { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse UpdateBypassDomains { get; set; }

		/// <summary>
		/// These two names have no matching slot in FirewallRequest, whose Assign throws for them.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse UpdateRouteViaVpnProcesses { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse UpdateRouteViaVpnDomains { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public PermitProcessResponse PermitProcess { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse RemoveProcessPermit { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse EnableDnsMonitor { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse DisableDnsMonitor { get; set; }

		/// <summary>
		/// Typed as the subclass so the kill switch flag has a place to land; a plain
		/// MethodResponse here would have no IsEnabled to hold it.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public GetKillSwitchStateResponse GetKillSwitchState { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse EnableKillSwitch { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse DisableKillSwitch { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse EnablePreventIpLeak { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse DisablePreventIpLeak { get; set; }

		void IItem.Assign(string name, object value)
		{
			switch (name)
			{
				case "Enable":
					Enable = value as MethodResponse;
					return;
				case "Disable":
					Disable = value as MethodResponse;
					return;
				case "UpdateBypassProcesses":
					UpdateBypassProcesses = value as MethodResponse;
					return;
				case "UpdateBypassDomains":
					UpdateBypassDomains = value as MethodResponse;
					return;
				case "UpdateRouteViaVpnProcesses":
					UpdateRouteViaVpnProcesses = value as MethodResponse;
					return;
				case "UpdateRouteViaVpnDomains":
					UpdateRouteViaVpnDomains = value as MethodResponse;
					return;
				case "PermitProcess":
					// Because of the as cast, passing a plain MethodResponse here stores null
					// rather than the value: the object must actually be a PermitProcessResponse.
					// The same holds for GetKillSwitchState below.
					PermitProcess = value as PermitProcessResponse;
					return;
				case "RemoveProcessPermit":
					RemoveProcessPermit = value as MethodResponse;
					return;
				case "EnableDnsMonitor":
					EnableDnsMonitor = value as MethodResponse;
					return;
				case "DisableDnsMonitor":
					DisableDnsMonitor = value as MethodResponse;
					return;
				case "GetKillSwitchState":
					GetKillSwitchState = value as GetKillSwitchStateResponse;
					return;
				case "EnableKillSwitch":
					EnableKillSwitch = value as MethodResponse;
					return;
				case "DisableKillSwitch":
					DisableKillSwitch = value as MethodResponse;
					return;
				case "EnablePreventIpLeak":
					EnablePreventIpLeak = value as MethodResponse;
					return;
				case "DisablePreventIpLeak":
					DisablePreventIpLeak = value as MethodResponse;
					return;
			}
			// Unknown or differently cased names, and a null name, end here.
			throw new ArgumentException("Cannot assign " + name, "name");
		}
	}
}
