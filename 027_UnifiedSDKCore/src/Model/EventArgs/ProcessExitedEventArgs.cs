/*
 * Event arguments exposing the exit code from the wrapped process-exited RPC event, read on each
 * access.
 */
using System;
using UnifiedSDK.Core.RPC.Events;

namespace UnifiedSDK.Core.Model.EventArgs
{
    public class ProcessExitedEventArgs : System.EventArgs
    {
        private readonly ProcessExited _processExited;

        public ProcessExitedEventArgs(ProcessExited processExited)
        {
            _processExited = processExited;
        }

        public int ExitCode => _processExited.ExitCode;
    }
}
