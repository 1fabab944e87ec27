/*
 * Openable side whose segments are listed by name and fetched one at a time through GetSegment.
 */
using System.Collections.Immutable;

namespace Dranetra.Devices.Dome
{
    public interface IClamshellSide< out TSegment > : IControllableOpenable
        where TSegment : IOpenable
    {
        IImmutableList< string > SegmentNames { get; }

        TSegment GetSegment( string name );
    }
}
