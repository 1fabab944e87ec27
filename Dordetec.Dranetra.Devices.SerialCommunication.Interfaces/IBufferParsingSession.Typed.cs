/*
 * Adds a strongly typed, covariant result to a buffer parsing session.
 */
using System;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IBufferParsingSession<out TRec> : IBufferParsingSession, IDisposable
    {
        TRec Result { get; }
    }
}
