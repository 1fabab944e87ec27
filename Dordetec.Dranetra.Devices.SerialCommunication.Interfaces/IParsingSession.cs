/*
 * A disposable session that parses buffered data chunk by chunk, then reports completion and an
 * untyped result.
 */
using System;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IParsingSession : IDisposable
    {
        void ParseChunk();
        bool IsParsingCompleted { get; }
        object Result { get; }
    }
}
