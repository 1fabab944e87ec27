/*
 * Filter wheel addressed by filter name: a set of names, the current and target name, a moving
 * flag, and async select and stop commands.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Dranetra.Devices.FilterWheel
{
    public interface IFilterWheel
    {
        IImmutableSet< string > Filters { get; }

        string TargetFilter { get; }

        string CurrentFilter { get; }

        bool IsMoving { get; }

        Task SetFilterAsync( string filter );

        Task StopAsync();
    }
}
