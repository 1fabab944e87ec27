/*
 * Read-only opening state: the current and target level plus a moving flag.
 */
namespace Dranetra.Devices.Dome
{
    public interface IOpenable
    {
        float OpeningLevel { get; }

        float TargetOpeningLevel { get; }

        bool IsMoving { get; }
    }
}
