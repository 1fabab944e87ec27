/*
 * Describes a device query: the bytes to transmit, and a parser that turns buffered incoming bytes
 * into a reply.
 */
using Dordetec.Dranetra.Devices.RalreRix.Data;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    using Serial = Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

    public interface IQuery<out TValue>
    {
        byte[] BytesToSend { get; }

        Serial.IBufferParsingSession<IReply> Parse(Serial.IParsingBuffer<byte> buffer);
    }
}
