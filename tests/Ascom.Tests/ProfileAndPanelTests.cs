/*
 * Covers the driver's COM registration in the ASCOM Profile, its setup dialog and the test panel's
 * view model. Registration is driven by reflection as regasm does it, and the dialog is answered
 * from Application.Idle while it is shown. The panel tests connect a FocuserViewModel either to a
 * second Focuser beside the fixture's driver, or to a driver whose temperature read always throws.
 * The "COM Port" Profile value is shared state: the dialog test leaves "virtual7" stored, so any
 * test that connects a new Focuser writes the fixture's port back first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ASCOM.DeviceInterface;
using ASCOM.SteelDriveII;
using ASCOM.Utilities;
using Dordetec.Abot.Focuser.Windows.ASCOM.ViewModels;
using Xunit;

namespace Ascom.Tests
{
    /// <summary>
    /// Registration, the setup dialog and the test panel. They share the Supervisor collection,
    /// whose fixture also gives the Profile stand-in its own folder. Run under xvfb-run for the dialog.
    /// </summary>
    [Collection("Supervisor")]
    public class ProfileAndPanelTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Kept so the panel test can compare against the position of the fixture's already
        /// connected driver.
        /// </summary>
        private readonly SupervisorFixture fixture;

        public ProfileAndPanelTests(SupervisorFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void RegistrationListsTheDriverAndUnregistrationRemovesIt()
        {
            // As regasm does: the methods marked for COM (un)registration, called with the class.
            RunComFunction<ComRegisterFunctionAttribute>();

            // A non-empty Value means the registration stored a description with the ProgId.
            Assert.Contains(RegisteredFocusers(), d => d.Key == SupervisorFixture.ProgId && d.Value.Length > 0);
            // The panel lists the registered drivers too, so the view model sees the same Profile
            // entry.
            Assert.Contains(new FocuserViewModel().RegisteredFocusers, d => d.Key == SupervisorFixture.ProgId);

            RunComFunction<ComUnregisterFunctionAttribute>();

            Assert.DoesNotContain(RegisteredFocusers(), d => d.Key == SupervisorFixture.ProgId);
        }

        [Fact]
        public void SetupDialogOffersTheCurrentPortAndStoresTheChosenOne()
        {
            WritePort(SupervisorFixture.Port);
            string offered = null;
            EventHandler answer = null;
            // Application.Idle fires from the message loop the dialog runs, so this handler is
            // what answers it; it waits until the form exists and is visible.
            answer = (s, e) =>
            {
                SetupDialogForm form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                // Detaches itself before acting, so the clicks and text changes happen only once.
                Application.Idle -= answer;
                // Single asserts the form has exactly one ComboBox, the port list.
                ComboBox port = form.Controls.OfType<ComboBox>().Single();
                offered = port.Text;
                // Any other port name would do; it only has to differ from the one offered.
                port.Text = "virtual7";
                ((Button)form.AcceptButton).PerformClick();
            };
            Application.Idle += answer;

            using (var driver = new Focuser())
            {
                // offered is read right after this call, so the test relies on SetupDialog
                // returning only after the dialog is accepted.
                driver.SetupDialog();
            }

            Assert.Equal(SupervisorFixture.Port, offered);
            using (var profile = new Profile())
            {
                profile.DeviceType = "Focuser";
                // The chosen port is stored under the ProgId with the same key the fixture and
                // WritePort use.
                Assert.Equal("virtual7", profile.GetValue(SupervisorFixture.ProgId, "COM Port", string.Empty, null));
            }
        }

        [Fact]
        public void PanelConnectsToTheDriverAndShowsItsPosition()
        {
            // Registers again, since the registration test unregisters the driver at its end.
            Focuser.RegisterASCOM(typeof(Focuser));
            WritePort(SupervisorFixture.Port);
            var viewModel = new FocuserViewModel();
            var raised = new List<string>();
            viewModel.PropertyChanged += (s, e) => { lock (raised) raised.Add(e.PropertyName); };
            // The panel offers only registered drivers, so the ProgId must be found in its list
            // before a driver is attached.
            viewModel.SelectedFocuserKeyValuePair = viewModel.RegisteredFocusers.First(d => d.Key == SupervisorFixture.ProgId);
            // A second driver instance; it reaches the same Host as fixture.Driver through the
            // port in the Profile.
            var driver = new Focuser();

            viewModel.Focuser = driver;
            // Attaching a driver is expected to raise IsConnected, while leaving it false until
            // IsConnected is set.
            Assert.Contains(nameof(FocuserViewModel.IsConnected), raised);
            Assert.False(viewModel.IsConnected);

            viewModel.IsConnected = true;
            try
            {
                Assert.Equal("SteelDrive II", viewModel.Name);
                // Both drivers read the one simulated device, so the panel's position must match
                // the fixture driver's.
                Assert.True(Wait.Until(() => viewModel.Position != null && viewModel.Position == fixture.Driver.Position && viewModel.HasLink == true, Timeout),
                    $"panel shows {viewModel.Position}, driver is at {fixture.Driver.Position}");
            }
            finally
            {
                // In finally, so a failed assertion still disconnects and disposes the second
                // driver and no panel polling outlives the test.
                viewModel.IsConnected = false;
                driver.Dispose();
            }

            // Disconnecting clears the shown position.
            Assert.Null(viewModel.Position);
        }

        /// <summary>A driver without temperature.</summary>
        private sealed class NoTemperatureDriver : IFocuserV3
        {
            /// <summary>
            /// Public and writable so the test can move the reported position while the panel
            /// polls.
            /// </summary>
            public int At = 10;

            public bool Connected { get; set; }
            public string Description => "no temperature";
            public string DriverInfo => "no temperature";
            public string DriverVersion => "1";
            public short InterfaceVersion => 3;
            public string Name => "NoTemperature";
            public ArrayList SupportedActions => new ArrayList();
            public string Action(string actionName, string actionParameters) => throw new NotImplementedException();
            public void CommandBlind(string command, bool raw) => throw new NotImplementedException();
            public bool CommandBool(string command, bool raw) => throw new NotImplementedException();
            public string CommandString(string command, bool raw) => throw new NotImplementedException();
            public void SetupDialog() { }
            public void Dispose() { }
            public bool Absolute => true;
            public bool IsMoving => false;
            public bool Link { get => Connected; set => Connected = value; }
            public int MaxIncrement => 100;
            public int MaxStep => 100;
            public int Position => At;
            public double StepSize => 1;
            public bool TempComp { get => false; set { } }
            public bool TempCompAvailable => false;
            /// <summary>
            /// Throws on every read, so each panel poll meets a failing read first.
            /// </summary>
            public double Temperature => throw new NotImplementedException();
            public void Halt() { }
            public void Move(int position) { }
        }

        [Fact]
        public void PanelPollingOutlivesAFailingRead()
        {
            var driver = new NoTemperatureDriver();
            var viewModel = new FocuserViewModel { Focuser = driver };
            viewModel.IsConnected = true;

            // The temperature read throws on every tick; the reads after it still run.
            Assert.True(Wait.Until(() => viewModel.Position == 10 && viewModel.HasLink == true, Timeout));
            // A changed value shows up only if polling continued after the temperature exceptions.
            driver.At = 20;
            Assert.True(Wait.Until(() => viewModel.Position == 20, Timeout), $"panel shows {viewModel.Position}");
            // The failed read leaves the panel's temperature empty.
            Assert.Null(viewModel.Temperature);
            viewModel.IsConnected = false;
        }

        private static void RunComFunction<TAttribute>() where TAttribute : Attribute
        {
            // Picks up public and non-public static methods, so a private registration method is
            // found as well.
            foreach (MethodInfo method in typeof(Focuser).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Where(m => m.GetCustomAttribute<TAttribute>() != null))
            {
                // Each marked method gets the driver type as its only argument, as regasm passes
                // the registered type.
                method.Invoke(null, new object[] { typeof(Focuser) });
            }
        }

        private static List<KeyValuePair> RegisteredFocusers()
        {
            using (var profile = new Profile())
            {
                // The Profile entries are ASCOM KeyValuePair values: ProgId in Key, description in
                // Value.
                return profile.RegisteredDevices("Focuser").Cast<KeyValuePair>().ToList();
            }
        }

        private static void WritePort(string port)
        {
            using (var profile = new Profile())
            {
                // DeviceType must be set before the write so the value goes under the focuser
                // devices.
                profile.DeviceType = "Focuser";
                profile.WriteValue(SupervisorFixture.ProgId, "COM Port", port);
            }
        }
    }
}
