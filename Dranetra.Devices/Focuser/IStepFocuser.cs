/*
 * Focuser that can also be driven by integer step counts, exposing current and target steps and a
 * StepLength.
 */
using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.Focuser
{
    public interface IStepFocuser : IFocuser
    {
        int Steps { get; }

        int TargetSteps { get; }

        Task MoveToAsync( int steps );

        Length StepLength { get; }
    }
}
