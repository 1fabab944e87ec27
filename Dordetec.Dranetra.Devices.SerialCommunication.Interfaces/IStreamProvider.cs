/*
 * Acquires a stream asynchronously and takes it back through ReleaseAsync. Both calls accept a
 * cancellation token.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.Dranetra.Devices.SerialCommunication.Interfaces
{
    public interface IStreamProvider
    {
        Task<Stream> AcquireAsync(CancellationToken token);
        Task ReleaseAsync(Stream stream, CancellationToken token);
    }
}
