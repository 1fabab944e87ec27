/*
 * Base session whose completion is derived from Result. Parsing counts as completed once a
 * subclass sets a non-null Result, which the reference-type constraint makes testable.
 */
namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public abstract class ParsingSessionAdapter<TRec> : IParsingSession<TRec>
        where TRec : class
    {
        public abstract void ParseChunk();
        public abstract void Dispose();

        public TRec Result { get; protected set; }
        object IParsingSession.Result => Result;

        public bool IsParsingCompleted => Result != null;
    }
}
