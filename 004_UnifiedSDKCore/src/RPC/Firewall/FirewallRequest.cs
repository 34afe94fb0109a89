/*
 * Defines the firewall command request and the list payloads some commands carry. Each property of
 * FirewallRequest is one command: a caller sets the ones wanted and leaves the rest null. Because
 * every property ignores nulls, the JSON holds only the chosen commands as keys. Commands without
 * arguments use EmptyRequest, whose presence alone selects them. The bypass updates carry a list
 * of domains or processes, and the permit commands carry a single ProcessPath. Assign sets the
 * same properties by name, for callers that hold the command only as a string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnifiedSDK.Core.RPC.Firewall
{
	[Serializable]
	public sealed class FirewallRequest : IItem
	{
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
			// The name must match a property name exactly, case included, since each case compares
			// against nameof. A value of the wrong type does not raise: the as cast stores null,
			// which then drops that command from the serialized request. Unknown names raise
			// ArgumentException.
			switch (name)
			{
				// Every declared command, including Enable, Disable and GetKillSwitchState, has a
				// case here.
				case nameof(Enable):
					Enable = value as EmptyRequest;
					break;
				case nameof(Disable):
					Disable = value as EmptyRequest;
					break;
				case nameof(GetKillSwitchState):
					GetKillSwitchState = value as EmptyRequest;
					break;
				case nameof(UpdateBypassProcesses):
					UpdateBypassProcesses = value as UpdateBypassProcessesRequest;
					break;
				case nameof(UpdateBypassDomains):
					UpdateBypassDomains = value as UpdateBypassDomainsRequest;
					break;
				case nameof(PermitProcess):
					PermitProcess = value as ProcessRequest;
					break;
				case nameof(RemoveProcessPermit):
					RemoveProcessPermit = value as ProcessRequest;
					break;
				case nameof(EnableDnsMonitor):
					EnableDnsMonitor = value as EmptyRequest;
					break;
				case nameof(DisableDnsMonitor):
					DisableDnsMonitor = value as EmptyRequest;
					break;
				case nameof(EnableKillSwitch):
					EnableKillSwitch = value as EmptyRequest;
					break;
				case nameof(DisableKillSwitch):
					DisableKillSwitch = value as EmptyRequest;
					break;
				case nameof(EnablePreventIpLeak):
					EnablePreventIpLeak = value as EmptyRequest;
					break;
				case nameof(DisablePreventIpLeak):
					DisablePreventIpLeak = value as EmptyRequest;
					break;
				default: throw new ArgumentException("Unknown property name " + name, nameof(name));
			}
		}
	}

	[Serializable]
	[System.Xml.Serialization.XmlRoot("UpdateBypassDomains")]
	public class UpdateBypassDomainsRequest
	{
		/// <summary>
		/// Starts as an empty list, so a new request serializes an empty Domains list rather than
		/// null unless the caller replaces it.
		/// </summary>
		public List<string> Domains { get; set; } = new List<string>();
	}

	[Serializable]
	[System.Xml.Serialization.XmlRoot("UpdateBypassProcesses")]
	public class UpdateBypassProcessesRequest
	{
		/// <summary>
		/// Same empty-list default as Domains, so Processes is never null on a fresh request.
		/// </summary>
		public List<string> Processes { get; set; } = new List<string>();
	}

	[Serializable]
	public class ProcessRequest
	{
		/// <summary>
		/// Single path used by both PermitProcess and RemoveProcessPermit; it has no default and
		/// stays null until set.
		/// </summary>
		public string ProcessPath { get; set; }
	}
}
