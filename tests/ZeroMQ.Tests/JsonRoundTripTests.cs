/*
 * Round-trips messages through the ZeroMQ.Data JsonSerializer and checks they come back equal. The
 * messages covered are generic setter commands for several value types, data samples read back
 * with DataSample's typed readers, a movement log built from a text row, four result types with
 * their payloads, and a command carrying a type the serializer refuses. A last theory checks that
 * the host id, which may itself contain '/', is taken from a sample topic.
 */
using System;
using System.Collections.Generic;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data.Commands;
using Dranetra.Data;
using Dranetra.Devices;
using Xunit;

namespace ZeroMQ.Tests
{
    /// <summary>
    /// What travels between client, Supervisor and Host goes through the ZeroMQ.Data JsonSerializer.
    /// </summary>
    public class JsonRoundTripTests
    {
        /// <summary>
        /// One serializer for every test; RoundTrip deserializes as a base type or interface T, so
        /// the concrete type must be restored from the JSON itself.
        /// </summary>
        private static readonly ISerializer serializer = new JsonSerializer();

        private static T RoundTrip<T>(object o) => serializer.Deserialize<T>(serializer.Serialize(o));

        /// <summary>
        /// The runtime type of each value becomes the setter's generic argument; the set covers
        /// library value types, a TimeSpan, an enum and a plain int.
        /// </summary>
        public static IEnumerable<object[]> Values() => new[]
        {
            new object[] { Temperature.FromCelsiusDegrees(-3.25) },
            new object[] { new Microstepping(8) },
            new object[] { new PotentiometerSetting(100) },
            new object[] { new PwmLevel(40) },
            new object[] { new IlluminationLevel(70) },
            new object[] { TimeSpan.FromMilliseconds(1500) },
            new object[] { TemperatureSource.AverageSensor },
            new object[] { 250 },
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void Setter_command_carries_its_value(object value)
        {
            // For new PwmLevel(40) this builds FocuserVariableSetterCommand<PwmLevel>, and
            // CreateInstance picks the constructor taking a name, the value and a timeout.
            var type = typeof(FocuserVariableSetterCommand<>).MakeGenericType(value.GetType());
            var command = (ZmqCommand)Activator.CreateInstance(type, "Variable", value, TimeSpan.FromSeconds(1));

            var back = RoundTrip<ZmqCommand>(command);

            var setter = Assert.IsAssignableFrom<IFocuserVariableSetterCommand>(back);
            Assert.Equal(command.Id, back.Id);
            Assert.Equal("Variable", setter.Name);
            // Assert.Equal on two objects uses Equals, so the value must come back with the same
            // runtime type: a boxed long 250 would not equal the boxed int 250.
            Assert.Equal(value, setter.Value);
        }

        /// <summary>
        /// Each row gives the sample name, the value sent, a reader applied to the sample that
        /// comes back, and the expected result; the SecondTemperatureSensor row checks that a null
        /// value reads back as a null Temperature?.
        /// </summary>
        public static IEnumerable<object[]> Samples() => new[]
        {
            Sample(SampleName.Position, Length.FromMicrons(1234.5), s => s.AsLength(), Length.FromMicrons(1234.5)),
            Sample(SampleName.MotorSteps, 617, s => s.As<int>(), 617),
            Sample(SampleName.FirstTemperatureSensor, (Temperature?)Temperature.FromCelsiusDegrees(7.5), s => s.AsNullableTemperature(), (Temperature?)Temperature.FromCelsiusDegrees(7.5)),
            Sample(SampleName.SecondTemperatureSensor, null, s => s.AsNullableTemperature(), null),
            Sample(SampleName.PidTarget, Temperature.FromCelsiusDegrees(12.5), s => s.AsTemperature(), Temperature.FromCelsiusDegrees(12.5)),
            Sample(SampleName.ConnectionState, ConnectionState.Connected, s => s.AsEnum<ConnectionState>(), ConnectionState.Connected),
            Sample(SampleName.TemperatureCompensationPeriod, TimeSpan.FromSeconds(90), s => s.AsTimeSpan(), TimeSpan.FromSeconds(90)),
            Sample(SampleName.Name, "Mock", s => s.As<string>(), "Mock"),
            Sample(SampleName.Heartbeats, new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero), s => s.As<DateTimeOffset>(), new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero)),
            Sample(SampleName.Microstepping, new Microstepping(16), s => s.As<Microstepping>(), new Microstepping(16)),
        };

        /// <summary>
        /// Packs the four parts in the parameter order of Sample_reads_back_as_sent.
        /// </summary>
        private static object[] Sample(SampleName name, object value, Func<DataSample, object> read, object expected)
            => new object[] { name, value, read, expected };

        [Theory]
        [MemberData(nameof(Samples))]
        public void Sample_reads_back_as_sent(SampleName name, object value, Func<DataSample, object> read, object expected)
        {
            // IsType demands exactly DataSample back from the IDataSample round trip.
            var back = Assert.IsType<DataSample>(RoundTrip<IDataSample>(new DataSample(name, value)));

            Assert.Equal(name, back.Name);
            Assert.Equal(expected, read(back));
        }

        [Fact]
        public void Movement_log_sample_maps_a_missing_sensor_to_null()
        {
            // In the text row, 200 must come back as Delta, 12.50 as SecondSensor, GO as the
            // movement source, and the two -128.00 fields as null FirstSensor and AverageSensor.
            var dto = new MovementLogDto(DateTimeOffset.UnixEpoch, new[] { "3,120,200,5000,5200,-128.00,12.50,-128.00,GO" });

            var back = Assert.IsType<DataSample>(RoundTrip<IDataSample>(new DataSample(SampleName.MovementLogs, dto)));
            var row = Assert.Single(back.As<MovementLogDto>().ToLog().RawLogs);

            Assert.Equal(200, row.Delta);
            Assert.Null(row.FirstSensor);
            // Compared to three decimal places, since the temperature passes through a
            // floating-point conversion.
            Assert.Equal(12.5, row.SecondSensor.Value.CelsiusDegrees, 3);
            Assert.Null(row.AverageSensor);
            Assert.Equal(MovementSource.Go, row.MovementSource);
        }

        [Fact]
        public void Results_carry_their_payloads()
        {
            var id = Guid.NewGuid();
            var settings = new Dictionary<string, string> { ["NAME"] = "Mock", ["LIMIT"] = "15000" };

            // Each result is deserialized as the base CommandResult, so IsType checks the concrete
            // type survives.
            var success = Assert.IsType<SuccessResult>(RoundTrip<CommandResult>(new SuccessResult(id, settings)));
            var overridden = Assert.IsType<OverriddenResult>(RoundTrip<CommandResult>(new OverriddenResult(id, "Move", "Stop")));
            var error = Assert.IsType<ErrorResult>(RoundTrip<CommandResult>(new ErrorResult(id, "failed")));
            var created = Assert.IsType<HostCreated>(RoundTrip<CommandResult>(new HostCreated(false, "no port")));

            Assert.Equal(id, success.ReferenceId);
            // The payload must come back as a string dictionary with the same entries, not as a
            // raw JSON object.
            Assert.Equal(settings, Assert.IsAssignableFrom<IReadOnlyDictionary<string, string>>(success.Payload));
            Assert.Equal(("Move", "Stop"), (overridden.Previous, overridden.Current));
            Assert.Equal("failed", error.Message);
            Assert.Equal((false, "no port"), (created.Succeeded, created.Error));
        }

        [Fact]
        public void A_type_that_no_message_carries_is_refused()
        {
            // A StringBuilder argument is expected to make serialization throw, with the type
            // named in the message.
            var command = new ExecutingCommand(ExecutingCommandName.ImportSettings, TimeSpan.FromSeconds(1), new System.Text.StringBuilder("NAME"));

            var e = Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => RoundTrip<ZmqCommand>(command));
            Assert.Contains("StringBuilder", e.Message);
        }

        [Theory]
        [InlineData("HOST_virtual1/Position", "HOST_virtual1")]
        [InlineData("HOST_/dev/ttyUSB0/Position", "HOST_/dev/ttyUSB0")]
        public void Sample_topic_gives_the_host_id(string topic, string hostId)
        {
            // The second case has '/' inside the host id, so only the last segment of the topic
            // may be cut off.
            Assert.Equal(hostId, topic.ParseHostIdFromSampleTopic());
        }
    }
}
