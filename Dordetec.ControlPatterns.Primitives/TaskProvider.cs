/*
 * Delegates that start an asynchronous operation which receives a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dordetec.ControlPatterns.Primitives
{
	public delegate Task TaskProvider(CancellationToken token);

	public delegate Task<T> TaskProvider<T>(CancellationToken token);
}
