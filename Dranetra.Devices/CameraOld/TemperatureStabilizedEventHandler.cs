/*
 * Signature for handlers of a temperature-stabilized event, taking a sender and arguments.
 */
namespace Dranetra.Devices.CameraOld
{
    public delegate void TemperatureStabilizedEventHandler( object sender, TemperatureStabilizedEventArgs e );
}
