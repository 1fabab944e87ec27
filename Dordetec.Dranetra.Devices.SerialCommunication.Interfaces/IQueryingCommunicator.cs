/*
 * An asynchronous querying contract. It sends data, parses the reply through a buffer-parser
 * delegate, and connects or disconnects with cancellation. T must derive from TResult.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IQueryingCommunicator<in TTrans, TRec, in TResult>
    {
        Task<T> QueryAsync<T>(TTrans data, BufferParser<TRec, T> parser, CancellationToken token) where T : TResult;
        Task ConnectAsync(CancellationToken token);
        Task DisconnectAsync(CancellationToken token);
    }
}
