/*
 * Exercises the ASCOM focuser driver end to end through the one connected driver that
 * SupervisorFixture shares with ProfileAndPanelTests, so a position or setting left by one test
 * carries into the next. Every check on device state polls with Wait.Until, because the driver's
 * properties change only after the Host reports back. One test also builds the driver's own ZeroMQ
 * client beside it, to read the settings export and a movement log the Host publishes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ASCOM;
using Dordetec.ControlPatterns.Primitives;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ascom.Tests
{
    /// <summary>The driver's ASCOM members, through the Supervisor and the Host on the simulated device.</summary>
    [Collection("Supervisor")]
    public class DriverTests
    {
        /// <summary>
        /// Bound for every Wait.Until here: a condition still false after 15 s fails its assertion.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        private readonly ASCOM.SteelDriveII.Focuser driver;

        public DriverTests(SupervisorFixture fixture)
        {
            // The driver belongs to the collection fixture, which disposes it after the last test
            // of the collection, so no test here disposes it.
            driver = fixture.Driver;
        }

        [Fact]
        public void ConnectsAndReadsTheDeviceValues()
        {
            Assert.True(Wait.Until(() => driver.Connected, Timeout), "not connected");
            Assert.True(Wait.Until(() => driver.MaxStep == SupervisorFixture.MockLimit, Timeout), $"max step {driver.MaxStep}");
            // Read without waiting: once MaxStep shows the limit, MaxIncrement is expected to
            // report the same 12000.
            Assert.Equal(SupervisorFixture.MockLimit, driver.MaxIncrement);
            Assert.True(Wait.Until(() => driver.StepSize == SupervisorFixture.MockMicronsPerStep, Timeout), $"step size {driver.StepSize}");
            // A reading of exactly 0 counts as no reading yet.
            Assert.True(Wait.Until(() => driver.Temperature != 0d, Timeout), "no temperature");
            // The simulated sensors swing 10 °C around 0 and 10 °C; the driver reports their average.
            Assert.InRange(driver.Temperature, -5.01, 15.01);
        }

        [Fact]
        public void MovesToAPositionAndReadsItBack()
        {
            // MaxStep above 0 shows the device values have arrived, so Position is a real reading
            // before 300 is added to it.
            Assert.True(Wait.Until(() => driver.MaxStep > 0, Timeout));
            int target = driver.Position + 300;

            driver.Move(target);

            // Waits for IsMoving to clear as well, so the test ends on a finished move and the
            // next test starts from rest.
            Assert.True(Wait.Until(() => driver.Position == target && !driver.IsMoving, Timeout), $"position {driver.Position}");
        }

        [Fact]
        public async Task ReadsTheExportReplyAndMovementLogsTheHostWrites()
        {
            // The driver's client stack, built as BaseFocuser builds it, in this net48 process.
            var ipc = ConfigLoader.LoadFromDefaultConfig<InterProcessConfig>("interProcessConfig");
            var controllerConfig = ConfigLoader.LoadFromDefaultConfig<SteelDriveControllerConfig>("steelDriveControllerConfig");
            using (var mq = new ZeroMQObject("HOST_" + SupervisorFixture.Port, new Logger("ZeroMQObject"), ipc))
            {
                var client = new ZeroMQFocuserClient(mq, controllerConfig, ipc, new Logger("ZeroMQFocuserClient"));
                await client.ConnectAsync();
                // ToTask subscribes right away, so the log the Host writes for the later move is
                // already being watched; Timeout makes the await fail after 15 s instead of
                // hanging.
                Task<MovementLog> log = client.MovementLogsSequence.FirstAsync().Timeout(Timeout).ToTask();

                // The export reply has a NAME entry among its keys.
                var settings = await client.ExportSettingsAsync();
                Assert.Contains("NAME", settings.Keys);

                Assert.True(Wait.Until(() => driver.MaxStep > 0 && !driver.IsMoving, Timeout));
                // The move goes through the driver, and the client above receives the resulting
                // movement log.
                driver.Move(driver.Position + 200);
                await log;
                await client.DisconnectAsync();
            }
        }

        [Fact]
        public void HaltStopsAMove()
        {
            Assert.True(Wait.Until(() => driver.MaxStep > 0 && !driver.IsMoving, Timeout));
            int start = driver.Position;
            // Heads toward whichever end is farther, so 5000 steps stay inside 0 to 12000: from
            // 4000 the target is 9000, from 9000 it is 4000.
            int target = start < SupervisorFixture.MockLimit / 2 ? start + 5000 : start - 5000;
            // Move runs on another thread so this one stays free to call Halt while it runs.
            Task move = Task.Run(() => driver.Move(target));
            Assert.True(Wait.Until(() => driver.IsMoving, Timeout), "did not start moving");

            driver.Halt();

            Assert.True(Wait.Until(() => !driver.IsMoving, Timeout), "still moving");
            // Shows the pending Move call returns after the halt rather than waiting out the full
            // 5000 steps.
            Assert.True(Wait.Until(() => move.IsCompleted, Timeout), "the move call did not return");
            int halted = driver.Position;
            // The +1 and -1 make the range strict: the drive left the start and stopped before the
            // target.
            Assert.InRange(halted, Math.Min(start, target) + 1, Math.Max(start, target) - 1);
        }

        [Fact]
        public void SwitchesTemperatureCompensationOnAndOff()
        {
            driver.TempComp = true;
            Assert.True(Wait.Until(() => driver.TempComp, Timeout), "not on");

            driver.TempComp = false;
            Assert.True(Wait.Until(() => !driver.TempComp, Timeout), "not off");
        }

        [Theory]
        [InlineData("JogSteps", "37")]
        [InlineData("TemperatureCompensationSource", "SecondSensor")]
        [InlineData("TemperatureCompensationPeriod", "00:00:20")]
        [InlineData("TemperatureCompensationFactor", "0.25")]
        [InlineData("PidTarget", "25.50")]
        [InlineData("Name", "Bench")]
        public void SetsAndGetsADeviceSettingThroughAction(string variable, string value)
        {
            // The value goes as a string; the Get action returns the device's value formatted back
            // to that same string, such as "00:00:20" for the period.
            driver.Action("Set" + variable, value);

            // Action names are not case-sensitive.
            Assert.True(Wait.Until(() => driver.Action(("Get" + variable).ToUpperInvariant(), string.Empty) == value, Timeout),
                $"{variable} is {driver.Action("Get" + variable, string.Empty)}");
        }

        [Fact]
        public void RefusesAnUnknownAction()
        {
            Assert.Contains("SetJogSteps", driver.SupportedActions.Cast<string>());
            // The driver advertises 52 actions, Set and Get forms included.
            Assert.Equal(52, driver.SupportedActions.Count);

            // A name outside SupportedActions throws instead of being passed to the device.
            Assert.Throws<ActionNotImplementedException>(() => driver.Action("SetWarpSpeed", "9"));
        }
    }
}
