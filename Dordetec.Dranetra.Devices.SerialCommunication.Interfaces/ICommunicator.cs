/*
 * A disposable communicator that connects, writes data and asynchronously awaits a reply decoded
 * by the supplied parser. The reply type must be a reference type.
 */
using System;
using System.Threading.Tasks;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface ICommunicator<TTrans, TRec> : IDisposable
        where TRec : class
    {
        void Connect();

        void Disconnect();

        Task<TRec> WriteAwaitReplyAsync(TTrans data, IParser<TRec> parser);

        int RequiredCooldown { get; }
        void ResetErrors();
    }
}
