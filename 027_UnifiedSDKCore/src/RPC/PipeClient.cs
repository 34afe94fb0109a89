/*
 * Opens a named pipe client on the local machine for two-way traffic and hands the stream to
 * PipeHelper's Initialize, optionally with read and write timeouts. Connect, IsConnected and Close
 * work on the base class's Stream.
 */
using System.IO.Pipes;
using System.Security.Principal;

namespace UnifiedSDK.Core.RPC
{
    public class PipeClient : PipeHelper<NamedPipeClientStream>
    {
        public PipeClient(string name)
        {
            // The "." server name means the local machine. The Impersonation level lets the pipe
            // server act under the client's identity.
            var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, System.IO.Pipes.PipeOptions.None, TokenImpersonationLevel.Impersonation);
            base.Initialize(pipe);
        }

        public PipeClient(string name, int readTimeout, int writeTimeout)
        {
            var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, System.IO.Pipes.PipeOptions.None, TokenImpersonationLevel.Impersonation);
            base.Initialize(pipe, readTimeout, writeTimeout);
        }

        public PipeClient(NamedPipeClientStream pipe)
        {
            base.Initialize(pipe);
        }

        public PipeClient(NamedPipeClientStream pipe, int readTimeout, int writeTimeout)
        {
            base.Initialize(pipe, readTimeout, writeTimeout);
        }

        public bool IsConnected()
        {
            return this.Stream.IsConnected;
        }

        public void Connect()
        {
            // Waits up to 3000 milliseconds for the server. If the pipe is not available in time,
            // it throws TimeoutException.
            this.Stream.Connect(3000);
        }

        public void Connect(int timeout)
        {
            this.Stream.Connect(timeout);
        }

        public void Close()
        {
            // Closing disposes the stream, so this client cannot connect again afterward.
            this.Stream.Close();
        }
    }
}
