using System;
using System.Runtime.InteropServices;

namespace ASCOM.SteelDriveII
{
    /// <summary>
    /// The COM class the ASCOM platform creates for the ProgID "ASCOM.SteelDriveII.Focuser".
    /// </summary>
    [ComVisible(true)]
    [Guid("8d35c637-2cb9-4a1c-a3e9-3263d366ab20")]
    [ProgId(DriverId)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Focuser : BaseFocuser
    {
        internal const string DriverId = "ASCOM.SteelDriveII.Focuser";

        internal const string DriverDescription = "SteelDrive II Focuser";

        public Focuser() : base(DriverId, DriverDescription)
        {
        }

        /// <summary>Called by COM registration (regasm): registers the driver with the ASCOM Profile.</summary>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true, DriverId, DriverDescription);
        }

        /// <summary>Called by COM unregistration: removes the driver from the ASCOM Profile.</summary>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false, DriverId, DriverDescription);
        }
    }
}
