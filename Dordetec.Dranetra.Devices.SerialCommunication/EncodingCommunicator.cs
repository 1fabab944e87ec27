/*
 * Lets callers query with text over a communicator that sends bytes. The string is turned into
 * bytes with the supplied encoding and passed, together with the unchanged parser and token, to
 * the inner communicator, whose reply handling is kept as it is. Connecting and disconnecting are
 * passed through.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;

namespace Dordetec.Dranetra.Devices.SerialCommunication
{
    public class EncodingCommunicator<TRec, TResult> : IQueryingCommunicator<string, TRec, TResult>
    {
        private readonly IQueryingCommunicator<byte[], TRec, TResult> innerCommunicator;
        private readonly Encoding encoding;

        public EncodingCommunicator(IQueryingCommunicator<byte[], TRec, TResult> innerCommunicator, Encoding encoding)
        {
            this.innerCommunicator = innerCommunicator;
            this.encoding = encoding;
        }

        public Task ConnectAsync(CancellationToken token)
        {
            return innerCommunicator.ConnectAsync(token);
        }

        public Task DisconnectAsync(CancellationToken token)
        {
            return innerCommunicator.DisconnectAsync(token);
        }

        public Task<T> QueryAsync<T>(string data, BufferParser<TRec, T> parser, CancellationToken token) where T : TResult
        {
            // No terminator or framing is added; the data is sent exactly as the encoding produces
            // it.
            var encodedData = encoding.GetBytes(data);
            return innerCommunicator.QueryAsync(encodedData, parser, token);
        }
    }
}
