/*
 * Holds the replies to firewall commands, one property per command, each left null unless the
 * reply contains it. Most replies are a plain MethodResponse. GetKillSwitchState returns a
 * subclass with an IsEnabled flag, and PermitProcess returns its own subclass with no extra
 * members. The response also has slots for UpdateRouteViaVpnProcesses and
 * UpdateRouteViaVpnDomains, which FirewallRequest has no property for. Assign lets a reply be
 * stored by command name.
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
			// Names are matched against nameof, so they must equal the property name exactly. The
			// as cast stores null when the value has another type, so a plain MethodResponse
			// passed for GetKillSwitchState or PermitProcess ends up as null, not as a partly
			// filled subclass. Any unlisted name raises ArgumentException.
			switch (name)
			{
				case nameof(Enable):
					Enable = value as MethodResponse;
					break;
				case nameof(Disable):
					Disable = value as MethodResponse;
					break;
				case nameof(UpdateBypassProcesses):
					UpdateBypassProcesses = value as MethodResponse;
					break;
				case nameof(UpdateBypassDomains):
					UpdateBypassDomains = value as MethodResponse;
					break;
				case nameof(UpdateRouteViaVpnProcesses):
					UpdateRouteViaVpnProcesses = value as MethodResponse;
					break;
				case nameof(UpdateRouteViaVpnDomains):
					UpdateRouteViaVpnDomains = value as MethodResponse;
					break;
				case nameof(PermitProcess):
					PermitProcess = value as PermitProcessResponse;
					break;
				case nameof(RemoveProcessPermit):
					RemoveProcessPermit = value as MethodResponse;
					break;
				case nameof(EnableDnsMonitor):
					EnableDnsMonitor = value as MethodResponse;
					break;
				case nameof(DisableDnsMonitor):
					DisableDnsMonitor = value as MethodResponse;
					break;
				case nameof(GetKillSwitchState):
					GetKillSwitchState = value as GetKillSwitchStateResponse;
					break;
				case nameof(EnableKillSwitch):
					EnableKillSwitch = value as MethodResponse;
					break;
				case nameof(DisableKillSwitch):
					DisableKillSwitch = value as MethodResponse;
					break;
				case nameof(EnablePreventIpLeak):
					EnablePreventIpLeak = value as MethodResponse;
					break;
				case nameof(DisablePreventIpLeak):
					DisablePreventIpLeak = value as MethodResponse;
					break;
				default: throw new ArgumentException("Unknown property name " + name, nameof(name));
			}
		}
	}

	[Serializable]
	public class GetKillSwitchStateResponse : MethodResponse
	{
		public GetKillSwitchStateResponse() { }
		/// <summary>
		/// Wraps a plain MethodResponse as this type by passing it to the base constructor;
		/// IsEnabled keeps its default of false until set.
		/// </summary>
		public GetKillSwitchStateResponse(MethodResponse response) : base(response) { }

		public bool IsEnabled { get; set; }
	}

	[Serializable]
	public class PermitProcessResponse : MethodResponse
	{
		public PermitProcessResponse() { }
		/// <summary>
		/// Same wrapping constructor as GetKillSwitchStateResponse. The type adds no members, so it
		/// differs from MethodResponse only in its type, which the as cast in Assign checks.
		/// </summary>
		public PermitProcessResponse(MethodResponse response) : base(response) { }
	}
}
