using System.Threading.Tasks;
using Dranetra.Data;

namespace Dranetra.Devices.Rotator
{
    /// <summary>
    /// Rotator also addressable in motor steps, beside the angle-based move.
    /// </summary>
    public interface IStepRotator : IRotator
    {
        int Steps { get; }

        int TargetSteps { get; }

        Task MoveToAsync( int steps );

        /// <summary>
        /// The angle of one motor step, which relates Steps to the angle Position.
        /// </summary>
        Angle StepAngle { get; }
    }
}
