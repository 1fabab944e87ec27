// Stands in for ASCOM.DeviceInterface.IFocuserV3 of the ASCOM platform (ASCOM.DeviceInterfaces.dll):
// the focuser contract between a client program and a driver.
using System;
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public interface IFocuserV3 : IDisposable
    {
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        void SetupDialog();

        bool Absolute { get; }
        bool IsMoving { get; }
        bool Link { get; set; }
        int MaxIncrement { get; }
        int MaxStep { get; }
        int Position { get; }
        double StepSize { get; }
        bool TempComp { get; set; }
        bool TempCompAvailable { get; }
        double Temperature { get; }
        void Halt();
        void Move(int position);
    }
}
