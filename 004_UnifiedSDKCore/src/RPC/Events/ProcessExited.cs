/*
 * Carries a process exit code; unlike the EventMessage subclasses, it has no timestamp.
 */
using System;

namespace UnifiedSDK.Core.RPC.Events
{
	[Serializable]
	public class ProcessExited
	{
		public ProcessExited()
		{
		}

		public ProcessExited(int exitCode)
		{
			ExitCode = exitCode;
		}

		public int ExitCode { get; set; }
	}
}
