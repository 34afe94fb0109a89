using UnifiedSDK.Core.RPC.Events;
using System;

namespace UnifiedSDK.Core.Model.EventArgs
{
    /// <summary>
    /// Represents the arguments for the event that indicates a process has exited due to failure.
    /// </summary>
    public class ProcessExitedEventArgs : System.EventArgs
    {
        /// <summary>
        /// ExitCode is read from this object on each access; a null argument is accepted here and
        /// fails only when ExitCode is read.
        /// </summary>
        private readonly ProcessExited processExited;

        /// <summary>
        /// Constructs the arguments for the event that indicates a process has exited due to failure.
        /// </summary>
        /// <param name="processExited">The details of the exited process.</param>
        public ProcessExitedEventArgs(ProcessExited processExited)
        {
            this.processExited = processExited;
        }

        /// <summary>
        /// Gets the exit code of the process when it exited.
        /// </summary>
        public int ExitCode => this.processExited.ExitCode;
    }
}
