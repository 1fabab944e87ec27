/*
 * Owns at most one open serial port and its BaseStream. AcquireAsync opens a fresh port, clears
 * both buffers and returns the port's stream. ReleaseAsync accepts only that same stream and
 * disposes the port. Both methods finish synchronously and return completed tasks; Dispose closes
 * any port still held.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    /// <summary>
    /// Opens the serial port named in the config and hands out its stream, at most one at a time;
    /// releasing the stream closes the port. Reads time out after the configured ReadTimeout.
    /// </summary>
    public class SerialPortStreamProvider : IStreamProvider, IDisposable
    {
        private readonly ILogger logger;
        private readonly SerialPortConfig config;
        private ConfiguredSerialPort port;
        private Stream stream;
        private bool disposed;

        public SerialPortStreamProvider(ILogger logger, SerialPortConfig config)
        {
            this.logger = logger;
            this.config = config;
        }

        public Task<Stream> AcquireAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // A leftover port is either still held, which is refused, or was closed through its
            // stream, which is cleaned up here before a new port opens.
            if (port != null)
            {
                if (port.IsOpen)
                {
                    throw new InvalidOperationException("The stream has already been taken");
                }
                // The holder disposed the stream without releasing it, which closed the port.
                port.Dispose();
                port = null;
                stream = null;
            }

            var newPort = new ConfiguredSerialPort(config);
            try
            {
                newPort.Open();
                // Discarding drops bytes buffered before this point, so reads start with data that
                // arrives after the open.
                newPort.DiscardInBuffer();
                newPort.DiscardOutBuffer();
            }
            catch
            {
                // If Open or a discard throws, the new port is disposed and the fields still show
                // no port, so a later call can try again.
                newPort.Dispose();
                throw;
            }
            port = newPort;
            stream = port.BaseStream;
            logger.Info($"Opened {config}");
            return Task.FromResult(stream);
        }

        public Task ReleaseAsync(Stream stream, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // A reference comparison: only the exact stream from AcquireAsync is accepted. After a
            // release the field is null, so releasing twice fails here.
            if (this.stream != stream)
            {
                throw new ArgumentException("Foreign stream");
            }

            port.Dispose();
            port = null;
            this.stream = null;
            logger.Info($"Closed {config.Name}");
            // WhenAll with no tasks returns an already completed task.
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
                // Disposing the port also closes its BaseStream; the disposed flag only keeps this
                // block from running twice.
                port?.Dispose();
                port = null;
            }

            disposed = true;
        }
    }
}
