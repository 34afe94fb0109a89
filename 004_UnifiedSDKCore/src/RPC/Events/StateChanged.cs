/*
 * State-change event pairing an OperationalState with an OperationalError and a message, stamped
 * in UTC by EventMessage.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class StateChanged : EventMessage
	{
		public OperationalState State { get; set; }
		public OperationalError Error { get; set; }
		public string Message { get; set; }
	}
}
