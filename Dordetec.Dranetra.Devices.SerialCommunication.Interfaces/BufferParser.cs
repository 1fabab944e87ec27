/*
 * Delegate type that opens a typed parsing session over a parsing buffer.
 */
namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public delegate IBufferParsingSession<TRec> BufferParser<TData, out TRec>(IParsingBuffer<TData> buffer);
}
