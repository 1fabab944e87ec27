/*
 * Checks the device's query and reply protocol. It tests that a request carries its checksum and
 * line ending, that a reply's checksum decides whether its value is taken, that an error reply
 * becomes a device error, and that the status summary parses when a sensor reads as missing. Each
 * reply is fed through the query's parse session over a circular buffer, the way a communicator
 * would feed it.
 */
using System.Text;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
using Dordetec.Dranetra.Devices.SerialCommunication;
using Dordetec.Dranetra.Devices.SerialCommunication.Interfaces;
using Xunit;

namespace Controller.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void RequestCarriesCrc8MaximChecksum()
        {
            // The one checksum the code states: "$BS INFO*0F" (port identification).
            Assert.Equal("$BS INFO*0F\r\n", Encoding.UTF8.GetString(Query.InfoQuery.BytesToSend));
        }

        /// <summary>
        /// Opens the query's parse session before any bytes arrive, pushes the whole reply, and
        /// lets the session process it once. A session that built no result yields null, so a
        /// rejected reply and an ignored one look the same to the tests. The buffer starts at
        /// capacity 4, so every reply here makes it grow while being parsed.
        /// </summary>
        private static IReply Parse<T>(IQuery<T> query, string received)
        {
            var buffer = new CircularBuffer<byte>(4, 2);
            // The session is disposed on leaving, after its result has been read.
            using (var session = query.Parse(buffer))
            {
                buffer.PushBack(Encoding.UTF8.GetBytes(received));
                session.ProcessNewData();
                return session.HasResult ? session.Result : null;
            }
        }

        /// <summary>
        /// "*52" is accepted and "*53" is dropped, so only a wrong hexadecimal checksum rejects the
        /// reply. "XX" and a missing checksum are both let through. A reply that names another
        /// variable yields no result for the FOCUS getter.
        /// </summary>
        [Theory]
        [InlineData("$BS STATUS FOCUS:12*52\r\n", 12)]   // good checksum
        [InlineData("$BS STATUS FOCUS:12*XX\r\n", 12)]   // unchecked
        [InlineData("$BS STATUS FOCUS:12\r\n", 12)]      // no checksum
        [InlineData("$BS STATUS FOCUS:12*53\r\n", null)] // bad checksum: dropped
        [InlineData("$BS STATUS JOGSTEPS:12*XX\r\n", null)] // another variable's reply
        public void ReplyChecksumDecidesWhetherValueIsTaken(string received, int? expected)
        {
            var reply = Parse(Query.Position.FocusHandler.Getter, received);
            if (expected == null)
                Assert.Null(reply);
            else
                Assert.Equal(expected.Value, Assert.IsAssignableFrom<IValueReply<int>>(reply).Value);
        }

        [Fact]
        public void ErrorReplyBecomesDeviceError()
        {
            // The message is the text between "ERROR: " and the checksum, with the leading space
            // and the checksum removed.
            var reply = Parse(Query.Position.StopQuery, "$BS ERROR: Unknown command*XX\r\n");
            Assert.Equal("Unknown command", Assert.IsType<DeviceErrorReply>(reply).Message);
        }

        [Fact]
        public void SummaryIsParsedWithMissingSensor()
        {
            // TEMP0 and TEMP_AVG both read -128.00, and the asserts below expect both sensors to
            // come out as null, not as a temperature.
            var text = "STATUS NAME:Mock;FOCUS:3;TEMP0:-128.00;TEMP1:21.50;TEMP_AVG:-128.00;TCOMP:1;PWM:40;PID_CTRL:0;PID_TARGET:31.00;POS:5000;STATE:GOING_UP;LIMIT:15000";
            Assert.True(Summary.TryParse(text).TryGetValue(out var s));
            Assert.Equal("Mock", s.Name);
            Assert.Equal(3, s.Focus);
            Assert.Null(s.FirstSensor);
            Assert.Equal(21.5, s.SecondSensor.Value.CelsiusDegrees);
            Assert.Null(s.AveragingSensor);
            Assert.True(s.CompensationEnabled);
            Assert.Equal(new PwmLevel(40), s.Pwm);
            Assert.False(s.PidEnabled);
            Assert.Equal(31.0, s.PidTarget.CelsiusDegrees);
            Assert.Equal(5000, s.Position);
            Assert.Equal(InnerState.GoingUp, s.State);
            Assert.Equal(15000, s.Limit);

            // An unknown state name fails the whole summary, not just the STATE field.
            Assert.False(Summary.TryParse(text.Replace("GOING_UP", "RUNNING")).HasValue);
        }
    }
}
