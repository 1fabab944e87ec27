/*
 * Wraps a communicator and forwards every call to it, except that while IsBlocking is set a reply
 * query is never sent and instead fails after QueryTimeout milliseconds, as if the device had not
 * answered.
 */
using System;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class Blocker<TTrans, TRec> : ICommunicator<TTrans, TRec>, IDisposable where TRec : class
    {
        private readonly ICommunicator<TTrans, TRec> communicator;
        private readonly int queryTimeout;

        public ICommunicator<TTrans, TRec> Communicator => communicator;
        public int QueryTimeout => queryTimeout;
        /// <summary>
        /// Can be switched at any time; it is read only when a query starts, so a query already
        /// forwarded is not affected.
        /// </summary>
        public bool IsBlocking { get; set; }

        public Blocker(ICommunicator<TTrans, TRec> communicator, int queryTimeout)
        {
            this.communicator = communicator;
            this.queryTimeout = queryTimeout;
        }

        public void Connect()
        {
            Communicator.Connect();
        }

        public void Disconnect()
        {
            Communicator.Disconnect();
        }

        public Task<TRec> WriteAwaitReplyAsync(TTrans data, IParser<TRec> parser)
        {
            if (IsBlocking)
            {
                // The returned task faults with the no-reply exception once the delay ends; data
                // and parser are not used on this path.
                return Task.Delay(QueryTimeout).ContinueWith<TRec>(t =>
                                                             {
                                                                 throw new Exception("No reply received");
                                                             });
            }
            else
            {
                return Communicator.WriteAwaitReplyAsync(data, parser);
            }
        }

        public int RequiredCooldown => Communicator.RequiredCooldown;

        public void ResetErrors()
        {
            Communicator.ResetErrors();
        }

        /// <summary>
        /// Releases nothing and leaves the wrapped communicator undisposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
