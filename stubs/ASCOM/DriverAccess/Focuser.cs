// Stands in for ASCOM.DriverAccess.Focuser of the ASCOM platform, the client-side wrapper that
// creates a focuser driver from its ProgID through COM. There is no COM here: the driver class is
// the one carrying [ProgId(progId)], looked up in the loaded assemblies and then in the DLLs of
// the program's folder, and created in-process. Every member is handed on to the driver.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    public class Focuser : IFocuserV3
    {
        private readonly IFocuserV3 driver;

        public Focuser(string focuserId)
        {
            Type type = FindDriverType(focuserId)
                ?? throw new DriverException($"No driver class with ProgID {focuserId} was found.");
            driver = (IFocuserV3)Activator.CreateInstance(type);
        }

        private static Type FindDriverType(string progId)
        {
            Type found = FindIn(AppDomain.CurrentDomain.GetAssemblies(), progId);
            if (found != null)
            {
                return found;
            }

            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }

                found = FindIn(new[] { assembly }, progId);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static Type FindIn(Assembly[] assemblies, string progId)
        {
            foreach (Assembly assembly in assemblies.Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                // Only classes that implement IFocuserV3 are matched here, whereas the platform's
                // wrapper reaches any registered focuser driver through COM late binding,
                // including drivers of older interface versions.
                Type type = types.FirstOrDefault(t => !t.IsAbstract
                    && typeof(IFocuserV3).IsAssignableFrom(t)
                    && string.Equals(t.GetCustomAttribute<ProgIdAttribute>()?.Value, progId, StringComparison.OrdinalIgnoreCase));
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        public bool Connected { get => driver.Connected; set => driver.Connected = value; }
        public string Description => driver.Description;
        public string DriverInfo => driver.DriverInfo;
        public string DriverVersion => driver.DriverVersion;
        public short InterfaceVersion => driver.InterfaceVersion;
        public string Name => driver.Name;
        public ArrayList SupportedActions => driver.SupportedActions;
        public string Action(string actionName, string actionParameters) => driver.Action(actionName, actionParameters);
        public void CommandBlind(string command, bool raw) => driver.CommandBlind(command, raw);
        public bool CommandBool(string command, bool raw) => driver.CommandBool(command, raw);
        public string CommandString(string command, bool raw) => driver.CommandString(command, raw);
        public void SetupDialog() => driver.SetupDialog();
        public void Dispose() => driver.Dispose();

        public bool Absolute => driver.Absolute;
        public bool IsMoving => driver.IsMoving;
        public bool Link { get => driver.Link; set => driver.Link = value; }
        public int MaxIncrement => driver.MaxIncrement;
        public int MaxStep => driver.MaxStep;
        public int Position => driver.Position;
        public double StepSize => driver.StepSize;
        public bool TempComp { get => driver.TempComp; set => driver.TempComp = value; }
        public bool TempCompAvailable => driver.TempCompAvailable;
        public double Temperature => driver.Temperature;
        public void Halt() => driver.Halt();
        public void Move(int position) => driver.Move(position);
    }
}
