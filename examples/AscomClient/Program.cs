/*
 * Acts as a console client of the focuser driver. It runs the driver's COM registration functions,
 * lists the registered focusers and stores the port in the Profile. It then connects through
 * DriverAccess, reads the state, moves, halts a move, toggles temperature compensation and the jog
 * steps and sets them back, and disconnects. Finally it connects again through the
 * FocuserViewModel panel, whose property changes are printed to the console.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using Dordetec.Abot.Focuser.Windows.ASCOM.ViewModels;

namespace AscomClient
{
    /// <summary>
    /// Does what an ASCOM client program does with the SteelDrive II focuser driver.
    /// Arguments: --port NAME stores the driver's port first (default virtual1), as its setup
    /// dialog would; --setup shows the setup dialog instead.
    /// </summary>
    public static class Program
    {
        private const string ProgId = "ASCOM.SteelDriveII.Focuser";

        public static int Main(string[] args)
        {
            bool setup = args.Contains("--setup");
            int portIndex = Array.IndexOf(args, "--port");
            // A trailing --port with no value falls back to virtual1; "--port COM3" gives COM3.
            string port = portIndex >= 0 && portIndex + 1 < args.Length ? args[portIndex + 1] : "virtual1";

            // Installing a driver runs its COM registration functions, which register it in the Profile.
            Type driverType = typeof(ASCOM.SteelDriveII.Focuser);
            // Non-public static methods are scanned as well, and each one marked as a COM register
            // function is called with the driver type.
            foreach (MethodInfo register in driverType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Where(m => m.GetCustomAttribute<ComRegisterFunctionAttribute>() != null))
            {
                register.Invoke(null, new object[] { driverType });
            }

            // The chooser lists the registered focusers from the Profile.
            using (var profile = new Profile())
            {
                foreach (KeyValuePair device in profile.RegisteredDevices("Focuser"))
                {
                    Console.WriteLine($"Registered focuser: {device.Key} ({device.Value})");
                }

                // With --setup the port is not written here and is left to the setup dialog.
                if (!setup)
                {
                    profile.DeviceType = "Focuser";
                    // WriteValue stores the value under the ProgId of the current DeviceType, so
                    // DeviceType has to be set first.
                    profile.WriteValue(ProgId, "COM Port", port);
                }
            }

            IFocuserV3 focuser = new ASCOM.DriverAccess.Focuser(ProgId);
            Console.WriteLine($"Created {focuser.Name}: {focuser.Description}, driver {focuser.DriverVersion}, interface {focuser.InterfaceVersion}");
            if (setup)
            {
                focuser.SetupDialog();
            }

            focuser.Connected = true;
            Console.WriteLine($"Connected: {focuser.Connected}");
            Thread.Sleep(2000); // the first samples arrive after the connect
            Console.WriteLine($"Position {focuser.Position}, moving {focuser.IsMoving}, max step {focuser.MaxStep}, step size {focuser.StepSize} µm, temperature {focuser.Temperature} °C");

            // The target is 200 steps past the current position; from 1000 the focuser is sent to
            // 1200.
            int target = focuser.Position + 200;
            focuser.Move(target);
            Console.WriteLine($"Moved to {target}: position {focuser.Position}");

            // The long move runs on a pool thread, so this thread can wait up to 5 s for IsMoving
            // and then halt the move partway.
            Task move = Task.Run(() => focuser.Move(focuser.Position + 5000));
            SpinWait.SpinUntil(() => focuser.IsMoving, 5000);
            focuser.Halt();
            Console.WriteLine($"Halted at {focuser.Position}, moving {focuser.IsMoving}");
            try
            {
                // Wait rethrows an exception from the halted Move as an AggregateException. After
                // 30 s it just returns false and the program goes on.
                move.Wait(TimeSpan.FromSeconds(30));
            }
            catch (AggregateException e)
            {
                Console.WriteLine($"The halted move ended with: {e.InnerException?.Message}");
            }

            bool tempComp = focuser.TempComp;
            focuser.TempComp = !tempComp;
            // SpinUntil gives up after 5 s without throwing, so the line printed next may still
            // show the old value.
            SpinWait.SpinUntil(() => focuser.TempComp != tempComp, 5000);
            Console.WriteLine($"Temperature compensation {tempComp} -> {focuser.TempComp}");
            focuser.TempComp = tempComp;

            Console.WriteLine($"Actions: {string.Join(", ", focuser.SupportedActions.Cast<string>())}");
            string jogSteps = focuser.Action("GetJogSteps", string.Empty);
            // Jog steps travel as strings. A value of 50 is sent back as 60 and later restored;
            // int.Parse throws if the reply is not a number.
            focuser.Action("SetJogSteps", (int.Parse(jogSteps) + 10).ToString());
            SpinWait.SpinUntil(() => focuser.Action("GetJogSteps", string.Empty) != jogSteps, 5000);
            Console.WriteLine($"Jog steps {jogSteps} -> {focuser.Action("GetJogSteps", string.Empty)}");
            focuser.Action("SetJogSteps", jogSteps);

            focuser.Connected = false;
            Console.WriteLine("Disconnected");

            // The test panel: select the focuser from the list, hand it the driver, connect and watch.
            var viewModel = new FocuserViewModel();
            // First throws if the Profile lists no focuser with this ProgId.
            viewModel.SelectedFocuserKeyValuePair = viewModel.RegisteredFocusers.First(d => d.Key == ProgId);
            viewModel.Focuser = focuser;
            // The handler is attached before the connect, so the changes made while connecting are
            // printed too.
            viewModel.PropertyChanged += (s, e) => Show(viewModel, e);
            // After the last client left, the Supervisor refuses a Register until it has taken the host down.
            for (int attempt = 1; ; attempt++)
            {
                // Refusals on attempts 1 to 9 are caught and retried a second apart. On the tenth
                // attempt the filter no longer matches, so its exception ends the program.
                try
                {
                    viewModel.IsConnected = true;
                    break;
                }
                catch (Exception e) when (attempt < 10)
                {
                    Console.WriteLine($"Connect refused ({e.Message}), retrying");
                    Thread.Sleep(1000);
                }
            }

            // The move runs while the panel is connected; the 1.5 s pause lets its property
            // changes print before the panel disconnects.
            focuser.Move(focuser.Position - 300);
            Thread.Sleep(1500);
            viewModel.IsConnected = false;

            focuser.Dispose();
            Console.WriteLine("Done");
            return 0;
        }

        private static void Show(FocuserViewModel viewModel, PropertyChangedEventArgs e)
        {
            // GetProperty returns null for a name that is not a public property, so such a change
            // prints an empty value.
            object value = typeof(FocuserViewModel).GetProperty(e.PropertyName)?.GetValue(viewModel);
            Console.WriteLine($"  panel: {e.PropertyName} = {value}");
        }
    }
}
