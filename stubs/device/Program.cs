// Stands in for the focuser device on a serial line. It opens a serial device file (one end of a
// pty pair made by socat), echoes each request line as the device does, and writes the answer
// that the project's simulated device (MockCommunicator) gives for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Dranetra.Devices.RalreRix.Mocking;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Logging;

namespace FocuserDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FocuserDevice <serial device path>");
                return 2;
            }

            var logger = new Logger("Device");
            var device = new MockCommunicator(ConfigLoader.LoadFromDefaultConfig<MockConfig>("mockConfig"), logger);
            using (var port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                Console.WriteLine($"Device listening on {args[0]}");
                var line = new List<byte>();
                var buffer = new byte[256];
                int read;
                while ((read = port.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (var b in buffer.Take(read))
                    {
                        if (b == '\r') continue;
                        if (b != '\n')
                        {
                            line.Add(b);
                            continue;
                        }

                        if (line.Count == 0) continue;
                        var request = line.ToArray();
                        line.Clear();
                        var answer = Answer(device, request);
                        port.Write(request, 0, request.Length);
                        port.Write(answer, 0, answer.Length);
                        port.Flush();
                    }
                }
            }

            return 0;
        }

        // The simulated device runs the request and hands its reply frame to the parser it is
        // given; this parser keeps the frame's bytes as they are.
        private static byte[] Answer(MockCommunicator device, byte[] request)
        {
            var frame = request.Concat(new[] { (byte)'\r', (byte)'\n' }).ToArray();
            var reply = device.QueryAsync<IReply>(frame, b => new RawFrameSession(b), CancellationToken.None)
                .GetAwaiter().GetResult();
            return reply is RawFrame raw
                ? raw.Bytes
                : ParsingSession.Encoding.GetBytes($"$BS ERROR: {((DeviceErrorReply)reply).Message}*XX\r\n");
        }

        private class RawFrame : IReply
        {
            public RawFrame(byte[] bytes) => Bytes = bytes;

            public byte[] Bytes { get; }
        }

        private class RawFrameSession : IBufferParsingSession<IReply>
        {
            private readonly IParsingBuffer<byte> buffer;

            public RawFrameSession(IParsingBuffer<byte> buffer) => this.buffer = buffer;

            public IReply Result { get; private set; }

            object IBufferParsingSession.Result => Result;

            public bool HasResult => Result != null;

            public bool LogOutcoming => false;

            public bool LogIncoming => false;

            public void ProcessNewData()
            {
                if (buffer.Count > 0 && buffer[buffer.Count - 1] == '\n')
                    Result = new RawFrame(buffer.ToArray());
            }

            public void ProcessEndOfData() => ProcessNewData();

            public void Dispose()
            {
            }
        }
    }
}
