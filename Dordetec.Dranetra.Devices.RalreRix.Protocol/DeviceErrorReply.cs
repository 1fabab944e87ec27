/*
 * Reply that carries the text of an error reported by the device, shown with the prefix "Device
 * error: ".
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public class DeviceErrorReply : IReply
    {
        public string Message { get; }

        public DeviceErrorReply(string message)
        {
            Message = message;
        }

        public override string ToString() => "Device error: " + Message;
    }
}
