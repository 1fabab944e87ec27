/*
 * A parsing session whose Result is covariant in the received type.
 */
using System;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IParsingSession<out TRec>: IParsingSession, IDisposable 
    {
        TRec Result { get; }
    }
}
