/*
 * A disposable session that is fed new data and an end-of-data signal, and reports whether it has
 * a result and its logging flags.
 */
using System;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IBufferParsingSession: IDisposable
    {
        void ProcessNewData();
        void ProcessEndOfData();
        bool HasResult { get; }
        object Result { get; }
        bool LogOutcoming { get; }
        bool LogIncoming { get; }
    }
}
