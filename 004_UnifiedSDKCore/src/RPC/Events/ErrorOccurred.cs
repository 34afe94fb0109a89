/*
 * Error event carrying an OperationalError code and a message text, plus the UTC timestamp from
 * EventMessage.
 */
using System;
using UnifiedSDK.Core.Model.Enums;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class ErrorOccurred : EventMessage
	{
		public OperationalError Error { get; set; }
		public string Message { get; set; }
	}
}
