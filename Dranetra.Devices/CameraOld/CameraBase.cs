using System;

namespace Dranetra.Devices.CameraOld
{
    /// <summary>
    /// Non-generic base of ICamera&lt;,&gt;; nothing calls members on it.
    /// </summary>
    public interface ICamera
    {
    }

    public interface ICameraInfo
    {
    }

    public interface IPhotosensor
    {
    }

    public interface ICcdTemperatureControl
    {
    }

    public interface ICameraShutter
    {
    }

    public class TemperatureStabilizedEventArgs : EventArgs
    {
    }
}
