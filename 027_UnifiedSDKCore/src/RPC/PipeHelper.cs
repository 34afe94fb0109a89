/*
 * Specializes the stream helper for pipe streams. On Windows, each read first waits until the
 * other end has read everything written to the pipe. On other systems the wait is skipped and
 * calls go straight to the base helper.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace UnifiedSDK.Core.RPC
{
    public class PipeHelper<T> : global::UnifiedSDK.Core.RPC.StreamHelper<T> where T : PipeStream
    {
        public PipeHelper()
        {
        }

        public PipeHelper(T pipe) : base(pipe)
        {
        }

        public PipeHelper(T pipe, int readTimeout, int writeTimeout) : base(pipe, readTimeout, writeTimeout)
        {
        }

        public override string Read()
        {
            if (OperatingSystem.IsWindows())
            {
                base.Stream.WaitForPipeDrain();
            }

            return base.Read();
        }

        public override Task<string> ReadAsync(CancellationToken? token, int? timeout = null)
        {
            if (OperatingSystem.IsWindows())
            {
                base.Stream.WaitForPipeDrain();
            }

            return base.ReadAsync(token, timeout);
        }

        /// <summary>
        /// Lets callers run the drain wait on its own. It blocks until the peer has read all
        /// written bytes, and does nothing off Windows.
        /// </summary>
        public void WaitForPipeDrain()
        {
            if (OperatingSystem.IsWindows())
            {
                base.Stream.WaitForPipeDrain();
            }
        }
    }
}
