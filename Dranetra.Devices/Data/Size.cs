using System;

namespace Dranetra.Data
{
    /// <summary>
    /// Width and height of a sensor or pixel; the camera contracts use it only as a value.
    /// </summary>
    public struct Size< T > where T : struct, IComparable, IComparable< T >, IEquatable< T >, IFormattable
    {
    }
}
