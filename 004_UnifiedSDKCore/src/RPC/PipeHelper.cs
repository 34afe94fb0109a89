/*
 * Adds named-pipe behaviour to the stream helper. Before each read it waits until the other end
 * has read everything written so far, so a reply is read only after the peer has taken the
 * request.
 */
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace UnifiedSDK.Core.RPC
{
    public class PipeHelper<T> : StreamHelper<T> where T : PipeStream
    {
        public PipeHelper()
        {
        }

        public PipeHelper(T pipe) : base(pipe)
        {
        }

        public PipeHelper(T pipe, int readTimeout, int writeTimeout)
            : base(pipe, readTimeout, writeTimeout)
        {
        }

        public override string Read()
        {
            this.Stream.WaitForPipeDrain();
            return base.Read();
        }

        public override Task<string> ReadAsync(CancellationToken? token, int? timeout = null)
        {
            this.Stream.WaitForPipeDrain();
            return base.ReadAsync(token, timeout);
        }

        public void WaitForPipeDrain()
        {
            this.Stream.WaitForPipeDrain();
        }
    }
}
