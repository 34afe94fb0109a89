using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnifiedSDK.Core.Model;

namespace UnifiedSDK.Core.RPC
{
    /// <summary>
    /// Reads and writes whole messages on a stream. Every message, in both directions, is a 4-byte
    /// little-endian length followed by that many bytes of UTF-8 text. Timeouts are in
    /// milliseconds and work by cancellation, since pipe streams have no read timeout everywhere.
    /// </summary>
    public class StreamHelper<T> : IDisposable where T : Stream
    {
        private int readTimeout = Timeout.Infinite;
        private int writeTimeout = Timeout.Infinite;

        public StreamHelper()
        {
        }

        public StreamHelper(T stream)
        {
            Initialize(stream);
        }

        public StreamHelper(T stream, int readTimeout, int writeTimeout)
        {
            Initialize(stream, readTimeout, writeTimeout);
        }

        public T Stream { get; private set; }

        public void Initialize(T stream)
        {
            Initialize(stream, Timeout.Infinite, Timeout.Infinite);
        }

        public void Initialize(T stream, int readTimeout, int writeTimeout)
        {
            Stream = stream;
            this.readTimeout = readTimeout;
            this.writeTimeout = writeTimeout;
        }

        /// <summary>
        /// Waits at most the read timeout; on timeout an OperationCanceledException is thrown.
        /// </summary>
        public virtual string Read()
        {
            return ReadMessageAsync(null, null).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A null timeout uses the read timeout given at initialization.
        /// </summary>
        public virtual Task<string> ReadAsync(CancellationToken? token, int? timeout = null)
        {
            return ReadMessageAsync(token, timeout);
        }

        /// <summary>
        /// Read and ReadAsync both end here, so an override of Read (PipeHelper drains the pipe first)
        /// does not run the override of ReadAsync as well.
        /// </summary>
        private async Task<string> ReadMessageAsync(CancellationToken? token, int? timeout)
        {
            using var cts = CreateTokenSource(token ?? CancellationToken.None, timeout ?? readTimeout);
            byte[] header = await ReadExactlyAsync(4, cts.Token).ConfigureAwait(false);
            int length = System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(header);

            byte[] body = await ReadExactlyAsync(length, cts.Token).ConfigureAwait(false);
            return Encoding.UTF8.GetString(body);
        }

        public async Task<T2> ReadFromJsonAsync<T2>(CancellationToken token)
        {
            string message = await ReadAsync(token, Timeout.Infinite).ConfigureAwait(false);
            return JsonHelper.DeserializeObject<T2>(message);
        }

        public void Write(string message)
        {
            WriteMessage(message);
        }

        /// <summary>
        /// Writes one framed message and flushes it; waits at most the write timeout.
        /// </summary>
        public void WriteMessage(string message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message ?? string.Empty);
            byte[] frame = new byte[body.Length + 4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);

            using var cts = CreateTokenSource(CancellationToken.None, writeTimeout);
            Stream.WriteAsync(frame, 0, frame.Length, cts.Token).GetAwaiter().GetResult();
            Stream.FlushAsync(cts.Token).GetAwaiter().GetResult();
        }

        public void WriteJson(object data)
        {
            Write(JsonHelper.SerializeObject(data));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream?.Dispose();
            }
        }

        private static CancellationTokenSource CreateTokenSource(CancellationToken token, int timeout)
        {
            var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (timeout > 0)
            {
                cts.CancelAfter(timeout);
            }

            return cts;
        }

        /// <summary>
        /// The peer closing the stream before the whole message arrived is an EndOfStreamException.
        /// </summary>
        private async Task<byte[]> ReadExactlyAsync(int count, CancellationToken token)
        {
            byte[] buffer = new byte[count];
            await Stream.ReadExactlyAsync(buffer, token).ConfigureAwait(false);
            return buffer;
        }
    }
}
