/*
 * Same request-and-reply pattern as the domain bypass types, but for processes. The only request
 * command with an argument is UpdateBypassProcesses, which carries a process list. The reply keeps
 * a MethodResponse for each of the three commands, and each is left out of the JSON while null.
 */
using System;
using Newtonsoft.Json;
using UnifiedSDK.Core.RPC.Firewall;

namespace UnifiedSDK.Core.RPC.Bypass
{
	[Serializable]
	public sealed class BypassProcessesRequest : IItem
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest Enable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public EmptyRequest Disable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public UpdateBypassProcessesRequest UpdateBypassProcesses { get; set; }

		void IItem.Assign(string name, object value)
		{
			switch (name)
			{
				case nameof(UpdateBypassProcesses):
					UpdateBypassProcesses = value as UpdateBypassProcessesRequest;
					break;
				default: throw new ArgumentException("Unknown property name " + name, nameof(name));
			}
		}
	}

	[Serializable]
	public sealed class BypassProcessesResponse : IItem
	{
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse Enable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse Disable { get; set; }

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public MethodResponse UpdateBypassProcesses { get; set; }

		void IItem.Assign(string name, object value)
		{
			// All three reply slots can be set by name, while the request's Assign accepts only
			// UpdateBypassProcesses. Names must match the property name exactly, and a value of
			// another type is stored as null.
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
				default: throw new ArgumentException("Unknown property name " + name, nameof(name));
			}
		}
	}
}
