/*
 * Adapts a byte-array communicator to take string requests: writes are encoded to ASCII and passed
 * on with the caller's parser, while connect, cooldown and error-reset calls go straight to the
 * wrapped communicator.
 */
using System;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class StringAsciiBytesTranslator<TRec> : ICommunicator<string, TRec>, IDisposable where TRec : class
    {
        private readonly ICommunicator<byte[], TRec> communicator;
        public ICommunicator<byte[],TRec> Communicator { get { return communicator; } }

        public StringAsciiBytesTranslator(ICommunicator<byte[], TRec> communicator)
        {
            this.communicator = communicator;
        }

        public void Connect()
        {
            Communicator.Connect();
        }

        public void Disconnect()
        {
            Communicator.Disconnect();
        }

        public Task<TRec> WriteAwaitReplyAsync(string data, IParser<TRec> parser)
        {
            // Characters outside ASCII are encoded as '?', so "é" arrives as one '?' byte. A null
            // string throws before anything is sent.
            return Communicator.WriteAwaitReplyAsync(System.Text.Encoding.ASCII.GetBytes(data), parser);
        }

        public int RequiredCooldown { get { return Communicator.RequiredCooldown; } }

        public void ResetErrors()
        {
            Communicator.ResetErrors();
        }

        /// <summary>
        /// The wrapped communicator is not disconnected or disposed here, so its owner stays
        /// responsible for it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
