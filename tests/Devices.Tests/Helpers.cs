/*
 * Test helpers for the device code. RecordingLogger keeps each message with a one-letter level
 * prefix. LineSession and LineParser each pull one newline-terminated ASCII line out of received
 * bytes. PtyPair runs socat to give a linked pseudo-terminal pair. LineSession takes the line from
 * the parsing buffer in one step once a '\n' is present. LineParser's session instead drains a
 * byte queue one byte at a time and keeps partial text between calls. A PtyPair has to be disposed
 * so that its socat process is stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging.Interfaces;

namespace Devices.Tests
{
    /// <summary>Keeps what is logged, for the tests to look at.</summary>
    internal sealed class RecordingLogger : ILogger
    {
        /// <summary>
        /// A concurrent queue, so lines logged from several threads are kept in arrival order
        /// without a lock. Each entry starts with V, I, W, E or C, then a space.
        /// </summary>
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public void Verbose(string message) => Lines.Enqueue("V " + message);
        public void Info(string message) => Lines.Enqueue("I " + message);
        public void Warning(string message) => Lines.Enqueue("W " + message);
        public void Error(string message) => Lines.Enqueue("E " + message);
        public void Critical(string message) => Lines.Enqueue("C " + message);
    }

    /// <summary>Reads one line ending in '\n' from the parsing buffer.</summary>
    internal sealed class LineSession : IBufferParsingSession<string>
    {
        private readonly IParsingBuffer<byte> buffer;

        public LineSession(IParsingBuffer<byte> buffer) => this.buffer = buffer;

        public static BufferParser<byte, string> Parser => b => new LineSession(b);

        public string Result { get; private set; }
        object IBufferParsingSession.Result => Result;
        public bool HasResult { get; private set; }
        public bool LogOutcoming => true;
        public bool LogIncoming => true;

        public void ProcessNewData()
        {
            // Scans from the start on every call, so a partial line stays in the buffer until its
            // '\n' arrives. For example, the bytes "ok\nrest" give i = 2: three bytes are popped
            // and "rest" is left for a later call.
            for (var i = 0; i < buffer.Count; i++)
            {
                if (buffer[i] != '\n') continue;
                var line = buffer.PopFront(i + 1);
                // Decodes only the first i bytes, which drops the '\n' popped along with them.
                Result = Encoding.ASCII.GetString(line, 0, i);
                HasResult = true;
                return;
            }
        }

        public void ProcessEndOfData() { }
        public void Dispose() { }
    }

    /// <summary>Reads one line ending in '\n' from the serial communicator's queue.</summary>
    internal sealed class LineParser : IParser<string>
    {
        public IParsingSession<string> StartSession(Queue<byte> buffer) => new Session(buffer);
        IParsingSession IParser.StartSession(Queue<byte> buffer) => StartSession(buffer);

        private sealed class Session : IParsingSession<string>
        {
            private readonly Queue<byte> queue;
            private readonly StringBuilder line = new StringBuilder();

            public Session(Queue<byte> queue) => this.queue = queue;

            public string Result { get; private set; }
            object IParsingSession.Result => Result;
            public bool IsParsingCompleted { get; private set; }

            public void ParseChunk()
            {
                // Stops at the first '\n' even when more bytes are queued, and leaves those bytes
                // in the queue. When a chunk ends mid-line, the bytes before the '\n' build up in
                // line across calls.
                while (!IsParsingCompleted && queue.Count > 0)
                {
                    var b = queue.Dequeue();
                    if (b == '\n')
                    {
                        Result = line.ToString();
                        IsParsingCompleted = true;
                    }
                    else
                    {
                        // Each byte becomes one char, so only single-byte text comes through
                        // unchanged.
                        line.Append((char)b);
                    }
                }
            }

            public void Dispose() { }
        }
    }

    /// <summary>
    /// A pseudo-terminal pair made by socat: the code under test opens Near, the test answers on Far.
    /// </summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly Process socat;

        public PtyPair()
        {
            // An eight-hex-digit suffix keeps the link paths of pairs created in parallel apart.
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            Near = Path.Combine(Path.GetTempPath(), $"devtests-{id}-near");
            Far = Path.Combine(Path.GetTempPath(), $"devtests-{id}-far");
            // Both ends are raw with echo off, so bytes pass through unaltered and are not looped
            // back to the writer.
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={Near} pty,raw,echo=0,link={Far}") { UseShellExecute = false });
            var deadline = DateTime.UtcNow.AddSeconds(5);
            // socat creates the links asynchronously. Polling every 20 ms, for up to five seconds,
            // keeps callers from opening a path that does not exist yet.
            while (!(File.Exists(Near) && File.Exists(Far)))
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("socat made no pty pair");
                Thread.Sleep(20);
            }
        }

        public string Near { get; }
        public string Far { get; }

        /// <summary>
        /// A buffer size of 1 turns off FileStream buffering, so each write goes straight to the
        /// pty.
        /// </summary>
        public FileStream OpenFar() => new FileStream(Far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);

        public static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            var one = new byte[1];
            // Reads one byte at a time so nothing past the '\n' is consumed. End of stream also
            // ends the line, and whatever was read so far is returned.
            while (stream.Read(one, 0, 1) == 1 && one[0] != '\n')
            {
                line.Append((char)one[0]);
            }
            return line.ToString();
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited. That case
            // is ignored so the process handle is still disposed.
            try { socat.Kill(); socat.WaitForExit(2000); } catch (InvalidOperationException) { }
            socat.Dispose();
        }
    }
}
