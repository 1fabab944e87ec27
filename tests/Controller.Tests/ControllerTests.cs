/*
 * Tests the focuser controller against a Rig, mostly one that ConnectedAsync returns already
 * connected, with each test in its own using block. Results are read from the controller's
 * observable sequences through Rig.Current, Rig.Next with a predicate to wait for a given value,
 * and rig.PollsAsync to let polling run before a check. The rig's drive starts at 5000 steps,
 * 10000 µm and a limit of 15000 steps, so each case checks exact positions computed from those
 * numbers.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Dordetec.Dranetra.Devices.ControlPatterns;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dranetra.Data;
using Dranetra.Devices;
using Xunit;

namespace Controller.Tests
{
    public class ControllerTests
    {
        [Fact]
        public async Task ConnectReadsStateAndEveryVariable()
        {
            using (var rig = new Rig())
            {
                var c = rig.Controller;
                // This rig starts unconnected, so the connect itself is what reads the state
                // checked below.
                await c.ConnectAsync();

                Assert.Equal(ConnectionState.Connected, c.ConnectionState);
                Assert.Equal(5000, await Rig.Current(c.MotorStepsSequence));
                // 10000 µm at 5000 steps fixes the step length at 2 µm, which the length-based
                // moves below depend on.
                Assert.Equal(Length.FromMicrons(10000), await Rig.Current(c.PositionSequence));
                Assert.Equal(15000, await Rig.Current(c.LimitStepsSequence));
                Assert.NotNull(await Rig.Current(c.FirstTemperatureSensorSequence));
                Assert.Equal("Mock", c.Name.Value);
                // Variables outside SUMMARY are read on their own.
                Assert.Equal(24, c.JogSteps.Value);
                Assert.Equal(new Microstepping(2), c.Microstepping.Value);
            }
        }

        [Fact]
        public async Task MovesToStepsAndLengthAndAdjusts()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                // A move to a step count goes there directly: 5000 to 6000.
                await c.MoveToAsync(6000);
                Assert.Equal(6000, await Rig.Current(c.MotorStepsSequence));

                // 2 µm per step
                await c.MoveToAsync(Length.FromMicrons(14000));
                // 14000 µm divided by 2 µm per step is 7000 steps.
                Assert.Equal(7000, await Rig.Current(c.MotorStepsSequence));

                // Adjustments are relative: 7000 minus 500 gives 6500.
                await c.AdjustPositionAsync(-500);
                Assert.Equal(6500, await Rig.Current(c.MotorStepsSequence));

                await c.AdjustPositionAsync(Length.FromMicrons(1000));
                // 1000 µm adds 500 steps at 2 µm each, back to 7000.
                Assert.Equal(7000, await Rig.Current(c.MotorStepsSequence));
                Assert.False(await Rig.Current(c.MovingSequence));
            }
        }

        [Fact]
        public async Task StopOverridesRunningMoveAndTheDriveStays()
        {
            // At 2000 steps per second the 10000 steps from 5000 to 15000 take about 5 s, leaving
            // time to stop midway.
            using (var rig = await Rig.ConnectedAsync(stepsPerSecond: 2000))
            {
                var c = rig.Controller;
                var move = c.MoveToAsync(15000);
                // Stop is sent only once the drive reports moving, so it interrupts a running
                // move.
                await Rig.Next(c.MovingSequence, moving => moving);

                await c.StopAsync();

                // The interrupted move ends with an occurrence marking it as overridden by a later
                // command, not with success.
                var e = await Assert.ThrowsAsync<OccurrenceException>(() => move);
                Assert.IsAssignableFrom<IPreviousOverriddenOccurrence>(e.Occurrence);
                var stoppedAt = await Rig.Current(c.MotorStepsSequence);
                // Strictly between start and target, so the stop took effect mid-travel.
                Assert.InRange(stoppedAt, 5001, 14999);

                await rig.PollsAsync();
                // After more polls the position is unchanged, so the drive did not resume.
                Assert.Equal(stoppedAt, await Rig.Current(c.MotorStepsSequence));
                Assert.False(await Rig.Current(c.MovingSequence));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ZeroEndsAtPositionZero(bool useEndstop)
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                await c.UseEndstop.SetAsync(useEndstop);
                // Replay records the zeroing rows from the moment Connect runs, so rows published
                // during ZeroAsync are still there to read afterwards; the using ends the
                // recording.
                var zeroingRows = c.MovementLogsSequence
                    .SelectMany(l => l.RawLogs)
                    .Where(r => r.MovementSource == MovementSource.Zeroing)
                    .Replay();
                using (zeroingRows.Connect())
                {
                    await c.ZeroAsync();

                    Assert.Equal(0, await Rig.Current(c.MotorStepsSequence));
                    if (useEndstop)
                    {
                        // The drive travels to the endstop.
                        var row = await Rig.Current(zeroingRows);
                        // With the endstop, the logged zeroing travel runs from the starting 5000
                        // down to 0.
                        Assert.Equal((5000, 0), (row.Start, row.Stop));
                    }
                }
            }
        }

        [Fact]
        public async Task SetsStepLengthPositionAndLimit()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                // Changing the step length to 4 µm changes every step and length conversion that
                // follows.
                await c.SetStepLengthAsync(Length.FromMicrons(4));
                await Rig.Next(c.StepLengthSequence, l => l == Length.FromMicrons(4));

                await c.SetPositionAsync(1000);
                await Rig.Next(c.MotorStepsSequence, s => s == 1000);
                // 1000 steps at 4 µm is 4000 µm.
                Assert.Equal(Length.FromMicrons(4000), await Rig.Current(c.PositionSequence));

                await c.SetLimitAsync(12000);
                await Rig.Next(c.LimitStepsSequence, s => s == 12000);
                // 12000 steps at 4 µm is 48000 µm.
                Assert.Equal(Length.FromMicrons(48000), await Rig.Current(c.LimitPositionSequence));

                await c.SetPositionAsync(Length.FromMicrons(2000));
                // 2000 µm at 4 µm per step is 500 steps.
                await Rig.Next(c.MotorStepsSequence, s => s == 500);

                await c.SetLimitAsync(Length.FromMicrons(40000));
                // 40000 µm at 4 µm per step is 10000 steps.
                await Rig.Next(c.LimitStepsSequence, s => s == 10000);
            }
        }

        private static async Task SetAndReadBackAsync<T>(Rig rig, IFocuserVariable<T> variable, T value)
        {
            await variable.SetAsync(value);
            // Every poll reads the variables again from the device (VariableDecay is 0).
            await rig.PollsAsync();
            // Compares with the value read back from the device, not with the value just sent.
            Assert.Equal(value, await Rig.Current(variable.ValueSequence));
        }

        [Fact]
        public async Task VariablesOfEveryKindAreSetOnTheDevice()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                // One variable of each value type the controller has: bool, int, double, string,
                // TimeSpan, temperatures, enums and the level and setting types.
                await SetAndReadBackAsync(rig, c.AutoDewEnabled, true);
                await SetAndReadBackAsync(rig, c.JogSteps, 10);
                await SetAndReadBackAsync(rig, c.TemperatureCompensationFactor, 0.25);
                await SetAndReadBackAsync(rig, c.Name, "Focuser 2");
                await SetAndReadBackAsync(rig, c.TemperatureCompensationPeriod, TimeSpan.FromMilliseconds(2500));
                await SetAndReadBackAsync(rig, c.PidDewOffset, new Temperature(1.5));
                await SetAndReadBackAsync(rig, c.PidTarget, new Temperature(25.5));
                await SetAndReadBackAsync(rig, c.PidSource, TemperatureSource.AverageSensor);
                await SetAndReadBackAsync(rig, c.AmbientSensor, TemperatureSensor.SecondSensor);
                await SetAndReadBackAsync(rig, c.IlluminationLevel, new IlluminationLevel(70));
                await SetAndReadBackAsync(rig, c.Pwm, new PwmLevel(40));
                await SetAndReadBackAsync(rig, c.MoveCurrent, new PotentiometerSetting(90));
                await SetAndReadBackAsync(rig, c.Microstepping, new Microstepping(8));
            }
        }

        [Fact]
        public async Task ImportRestoresExportedSettings()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                var exported = await c.ExportSettingsAsync();
                // 26 variables plus RESOLUTION and LIMIT
                Assert.Equal(28, exported.Count);
                Assert.Equal("24", exported["JOGSTEPS"]);
                Assert.Equal("2", exported["RESOLUTION"]);
                Assert.Equal("15000", exported["LIMIT"]);

                await c.JogSteps.SetAsync(10);
                // Both values are changed first, so the import has something to restore.
                await c.SetLimitAsync(12000);
                await Rig.Next(c.LimitStepsSequence, s => s == 12000);

                await c.ImportSettingsAsync(exported);

                // The limit comes back to 15000; polling then brings the restored JogSteps into
                // its cached Value.
                await Rig.Next(c.LimitStepsSequence, s => s == 15000);
                await rig.PollsAsync();
                Assert.Equal(24, c.JogSteps.Value);
            }
        }

        [Fact]
        public async Task MoveIsLogged()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                // The log is requested before the move, so the log the move produces is not
                // missed.
                var logTask = Rig.Current(c.MovementLogsSequence);
                var before = DateTimeOffset.UtcNow;

                await c.MoveToAsync(5100);

                var log = await logTask;
                var row = Assert.Single(log.RawLogs);
                // A move from 5000 to 5100 gives one Go row with a delta of 100.
                Assert.Equal((5000, 5100, 100, MovementSource.Go), (row.Start, row.Stop, row.Delta, row.MovementSource));
                Assert.NotNull(row.FirstSensor);
                // Reference time plus elapsed milliseconds gives the row's time, which must fall
                // between one second before the move and now.
                Assert.InRange(log.ReferenceTime.AddMilliseconds(row.ElapsedMilliseconds), before.AddSeconds(-1), DateTimeOffset.UtcNow);
            }
        }

        [Fact]
        public async Task SafeStateRefusesCommandsUntilReset()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                await c.ActivateSafeStateAsync();
                Assert.True(c.IsInSafeState);

                await Assert.ThrowsAsync<InvalidOperationException>(() => c.MoveToAsync(6000));
                await Assert.ThrowsAsync<InvalidOperationException>(() => c.SetPositionAsync(1000));
                // Stop is still accepted in safe state, while move and set-position commands
                // throw.
                await c.StopAsync();

                await c.ResetSafeStateAsync();
                Assert.False(c.IsInSafeState);
                // After reset the same kind of move works again.
                await c.MoveToAsync(5100);
                Assert.Equal(5100, await Rig.Current(c.MotorStepsSequence));
            }
        }

        [Fact]
        public async Task DisconnectStopsPollingAndClosesTheLink()
        {
            using (var rig = await Rig.ConnectedAsync())
            {
                var c = rig.Controller;
                // The rig counts open links: one while connected, none after disconnect.
                Assert.Equal(1, rig.Link.OpenLinks);
                await c.DisconnectAsync();

                Assert.Equal(ConnectionState.Disconnected, c.ConnectionState);
                Assert.Equal(0, rig.Link.OpenLinks);
                // No heartbeat past the first comes within 300 ms, so polling has stopped.
                await Assert.ThrowsAsync<TimeoutException>(() =>
                    c.Heartbeats.Skip(1).FirstAsync().Timeout(TimeSpan.FromMilliseconds(300)).ToTask());
            }
        }
    }
}
