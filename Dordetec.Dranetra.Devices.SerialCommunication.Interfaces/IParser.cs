/*
 * Parsers start a parsing session over a byte queue. The generic form uses `new` to give callers a
 * typed session.
 */
using System.Collections.Generic;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IParser
    {
        IParsingSession StartSession(Queue<byte> buffer);
    }
    public interface IParser<out TRec>: IParser
    {
        new IParsingSession<TRec> StartSession(Queue<byte> buffer);
    }
}
