/*
 * Base parser in which subclasses implement only the typed StartSession. The explicit untyped
 * interface method forwards to the typed one.
 */
using System.Collections.Generic;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public abstract class ParserAdapter<TRec> : IParser<TRec>
    {
        public abstract IParsingSession<TRec> StartSession(Queue<byte> buffer);
        IParsingSession IParser.StartSession(Queue<byte> buffer) => StartSession(buffer);
    }
}
