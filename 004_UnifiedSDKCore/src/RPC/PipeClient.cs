/*
 * Client end of a local named pipe that reads and writes text through its helper base classes. The
 * name constructors open a duplex pipe on the local machine (".") at Impersonation level, which
 * lets the server act with the client's identity. The other constructors wrap a stream the caller
 * already built. The stream must be connected through a Connect overload before any read or write.
 */
using System.IO.Pipes;
using System.Security.Principal;

namespace UnifiedSDK.Core.RPC
{
    public class PipeClient : PipeHelper<NamedPipeClientStream>
    {
        private const int ConnectTimeout = 3000;

        public PipeClient(string name)
        {
            var pipe = new NamedPipeClientStream(
                ".",
                name,
                PipeDirection.InOut,
                System.IO.Pipes.PipeOptions.None,
                TokenImpersonationLevel.Impersonation);
            this.Initialize(pipe);
        }

        public PipeClient(string name, int readTimeout, int writeTimeout)
        {
            var pipe = new NamedPipeClientStream(
                ".",
                name,
                PipeDirection.InOut,
                System.IO.Pipes.PipeOptions.None,
                TokenImpersonationLevel.Impersonation);
            this.Initialize(pipe, readTimeout, writeTimeout);
        }

        public PipeClient(NamedPipeClientStream pipe)
        {
            this.Initialize(pipe);
        }

        public PipeClient(NamedPipeClientStream pipe, int readTimeout, int writeTimeout)
        {
            this.Initialize(pipe, readTimeout, writeTimeout);
        }

        public bool IsConnected()
        {
            return this.Stream.IsConnected;
        }

        /// <summary>
        /// Waits 3000 ms; NamedPipeClientStream.Connect throws TimeoutException if the server does
        /// not answer in time.
        /// </summary>
        public void Connect()
        {
            this.Stream.Connect(ConnectTimeout);
        }

        public void Connect(int timeout)
        {
            this.Stream.Connect(timeout);
        }

        public void Close()
        {
            this.Stream.Close();
        }
    }
}
