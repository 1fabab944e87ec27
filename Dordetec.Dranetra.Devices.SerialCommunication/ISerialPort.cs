/*
 * ISerialPort lets the communicator work against only the SerialPort members it needs, so another
 * implementation can take its place. ConfiguredSerialPort satisfies the interface by inheriting
 * those members from SerialPort and applies the settings from SerialPortConfig in its constructor.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    /// <summary>
    /// The members of <see cref="SerialPort"/> that <see cref="SerialCommunicator{TRec}"/> uses.
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        Encoding Encoding { get; set; }

        /// <summary>
        /// The number of bytes that must be in the input buffer before DataReceived fires.
        /// </summary>
        int ReceivedBytesThreshold { get; set; }

        event SerialDataReceivedEventHandler DataReceived;

        event SerialErrorReceivedEventHandler ErrorReceived;

        string PortName { get; }

        bool IsOpen { get; }

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);

        void Open();

        void Close();

        void DiscardInBuffer();

        void DiscardOutBuffer();
    }

    /// <summary>
    /// A <see cref="SerialPort"/> set up from a <see cref="SerialPortConfig"/>.
    /// </summary>
    public class ConfiguredSerialPort : SerialPort, ISerialPort
    {
        public ConfiguredSerialPort(SerialPortConfig config)
            : base(config.Name, config.BaudRate, config.Parity, config.DataBits, config.StopBits)
        {
            ReadTimeout = config.ReadTimeout;
            WriteTimeout = config.WriteTimeout;
            NewLine = config.Newline;
            // If the configured encoding is unknown, GetEncoding throws and construction fails.
            Encoding = Encoding.GetEncoding(config.Encoding);
        }
    }
}
