/*
 * Lets callers read whether the heater is on and switch it asynchronously.
 */
using System.Threading.Tasks;

namespace Dranetra.Devices.CameraOld
{
    public interface IWindowHeater
    {
        bool IsOn { get; }

        Task SetHeater( bool on );
    }
}
