/*
 * Defines the common shape of every device command. A message is prefixed with "$BS ", optionally
 * followed by "*" and a hex checksum, and terminated with CR LF; replies are parsed into typed
 * values. OkQuery covers commands whose only valid reply is the text OK.
 */
using System.Reactive;
using System.Text.RegularExpressions;
using Dranetra.Data;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Dordetec.Functional;


namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public class OkQuery : Query<Unit>
    {
        public OkQuery(string message, bool addChecksum = true) : base(addChecksum) => Message = message;

        protected override string Message { get; }

        protected sealed override Option<Unit> TryParseResponse(string input) => input == "OK" ? Option.Some(Unit.Default) : Option<Unit>.None;
    }

    public abstract class Query<TValue> : IQuery<TValue>
    {
        private readonly bool addChecksum;

        protected Query(bool addChecksum) => this.addChecksum = addChecksum;

        protected abstract string Message { get; }

        protected abstract Option<TValue> TryParseResponse(string input);

        public byte[] BytesToSend => ParsingSession.Encoding.GetBytes(GetDecoratedMessage());

        private string GetDecoratedMessage()
        {
            var message = $"$BS {Message}";

            if (!addChecksum)
            {
                return $"{message}\r\n";
            }

            // The checksum covers the prefixed text, such as "$BS STOP", and is written as
            // uppercase hex with at least two digits before the CR LF.
            var checksum = Crc.GetChecksum(message);

            return string.Format("{0}*{1:X2}\r\n", message, checksum);
        }

        /// <summary>
        /// Each call starts a fresh parsing session; a reply that TryParseResponse rejects is
        /// reported as null rather than as a ValueReply.
        /// </summary>
        public IBufferParsingSession<IReply> Parse(IParsingBuffer<byte> buffer) =>
            new ParsingSession(buffer,
                input => TryParseResponse(input).Match<IReply>(value => new ValueReply<TValue>(value),() => null));
    }
}
