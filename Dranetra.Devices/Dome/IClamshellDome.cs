/*
 * Dome with left and right sides, each of a segmented side type.
 */
namespace Dranetra.Devices.Dome
{
    public interface IClamshellDome< out TSide, out TSegment > : IDome
        where TSide : IClamshellSide< TSegment >
        where TSegment : IOpenable
    {
        TSide LeftSide { get; }

        TSide RightSide { get; }
    }
}
