/*
 * Hands out a single network stream connected to a fixed endpoint and takes it back. AcquireAsync
 * connects a new socket and keeps the resulting stream. Until ReleaseAsync returns that same
 * stream, another acquire throws, and Dispose closes a stream still held.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class SocketStreamProvider : IStreamProvider, IDisposable
    {
        private readonly EndPoint endpoint;    
        private Stream stream;        
        private bool disposed;

        public SocketStreamProvider(EndPoint endpoint)
        {
            this.endpoint = endpoint;            
        }
        

        public async Task<Stream> AcquireAsync(CancellationToken token)
        {
            if (this.stream != null)
            {
                throw new InvalidOperationException("The stream has already been taken");
            }

            // The token is checked only before connecting, and the connect itself does not observe
            // it.
            token.ThrowIfCancellationRequested();

            var socket = new Socket(SocketType.Stream, ProtocolType.IP);
            try
            {
                // The BeginConnect/EndConnect pair is wrapped as a task, and ConfigureAwait(false)
                // lets the rest run on any thread.
                await Task.Factory.FromAsync(socket.BeginConnect, socket.EndConnect, endpoint, null).ConfigureAwait(false);
            }
            catch
            {
                // A socket that failed to connect is not handed out, so it is closed here.
                socket.Dispose();
                throw;
            }

            // With ownsSocket set to true, disposing the stream also closes the socket.
            this.stream = new NetworkStream(socket, true);
            return this.stream;
        }

        public Task ReleaseAsync(Stream stream, CancellationToken token)
        {
            // The token is checked first, then only the stream this provider handed out is
            // accepted.
            token.ThrowIfCancellationRequested();

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (this.stream != stream)
            {
                throw new ArgumentException("Foreign stream");
            }

            stream.Dispose();
            // Clearing the field allows the next AcquireAsync.
            this.stream = null;
            // Task.WhenAll with no tasks gives an already completed task, since the work here is
            // synchronous.
            return Task.WhenAll();
        }

        

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.stream != null)
                {
                    this.stream.Dispose();
                }
            }

            disposed = true;
        }

        ~SocketStreamProvider()
        {
            Dispose(false);
        }
    }
}
