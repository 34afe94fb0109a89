/*
 * Carries one firewall RPC request as a set of optional operation slots, each holding the argument
 * object for that operation, normally with only the wanted slots filled. Null slots are left out
 * of the JSON, so the serialized request names just the operations that were set. IItem.Assign
 * lets generic code fill a slot by its property name, and throws for any name it does not know.
 */
using System;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.RPC.Firewall
{
	[Serializable]
	public sealed class FirewallRequest : IItem
	{
		/// <summary>
		/// Null means not requested; with NullValueHandling.Ignore the key is then absent from the
		/// JSON rather than written as null.
		/// </summary>
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest Enable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest Disable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public UpdateBypassProcessesRequest UpdateBypassProcesses { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public UpdateBypassDomainsRequest UpdateBypassDomains { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public ProcessRequest PermitProcess { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public ProcessRequest RemoveProcessPermit { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest EnableDnsMonitor { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest DisableDnsMonitor { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest GetKillSwitchState { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest EnableKillSwitch { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest DisableKillSwitch { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest EnablePreventIpLeak { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest DisablePreventIpLeak { get; set; }

		void IItem.Assign(string name, object value)
		{
			// Matching is ordinal and case-sensitive, so "enable" matches no case and throws; a
			// null name also matches nothing and ends at the throw.
			switch (name)
			{
				case "Enable":
					// The as cast never throws: a value of another type, or null, stores null,
					// which clears the slot and drops it from the JSON, so Assign("Enable", a
					// ProcessRequest) leaves Enable null.
					Enable = value as EmptyRequest;
					return;
				case "Disable":
					Disable = value as EmptyRequest;
					return;
				case "GetKillSwitchState":
					GetKillSwitchState = value as EmptyRequest;
					return;
				case "UpdateBypassProcesses":
					UpdateBypassProcesses = value as UpdateBypassProcessesRequest;
					return;
				case "UpdateBypassDomains":
					UpdateBypassDomains = value as UpdateBypassDomainsRequest;
					return;
				case "PermitProcess":
					PermitProcess = value as ProcessRequest;
					return;
				case "RemoveProcessPermit":
					RemoveProcessPermit = value as ProcessRequest;
					return;
				case "EnableDnsMonitor":
					EnableDnsMonitor = value as EmptyRequest;
					return;
				case "DisableDnsMonitor":
					DisableDnsMonitor = value as EmptyRequest;
					return;
				case "EnableKillSwitch":
					EnableKillSwitch = value as EmptyRequest;
					return;
				case "DisableKillSwitch":
					DisableKillSwitch = value as EmptyRequest;
					return;
				case "EnablePreventIpLeak":
					EnablePreventIpLeak = value as EmptyRequest;
					return;
				case "DisablePreventIpLeak":
					DisablePreventIpLeak = value as EmptyRequest;
					return;
			}
			// Reached only when no case returned; the second argument names the parameter, not the
			// rejected value.
			throw new ArgumentException("Cannot assign " + name, "name");
		}
	}
}
