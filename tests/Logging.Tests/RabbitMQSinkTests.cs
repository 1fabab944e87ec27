/*
 * Tests the RabbitMQ sink against the broker of the Broker class fixture. The test turns off the
 * console and file sinks, points the RabbitMQ sink at the broker's port, and binds its own queue
 * to the "logs.tx" topic exchange with the pattern "logs.#". It then logs one entry and checks the
 * routing key, message properties and JSON body of the single message that arrives.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Dordetec.Logging;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace Logging.Tests
{
    public class RabbitMQSinkTests : IClassFixture<Broker>
    {
        private readonly Broker broker;

        public RabbitMQSinkTests(Broker broker)
        {
            this.broker = broker;
        }

        [Fact]
        public void PublishesJsonEntryUnderSenderAndLevelTopic()
        {
            var config = TestConfig.Load(out _);
            config.ConsoleSink.Enabled = false;
            config.FileSink.Enabled = false;
            config.RabbitMQSink.Enabled = true;
            config.RabbitMQSink.Endpoint = new Uri("amqp://127.0.0.1:" + broker.Port);

            using (var connection = broker.Connect())
            using (var channel = connection.CreateModel())
            {
                // The exchange and binding exist before anything is logged, because a message
                // published to a topic exchange with no matching binding is dropped.
                channel.ExchangeDeclare("logs.tx", ExchangeType.Topic, true);
                // QueueDeclare with no arguments gives a server-named queue, so this test's queue
                // holds only what it bound.
                var queue = channel.QueueDeclare().QueueName;
                channel.QueueBind(queue, "logs.tx", "logs.#");

                // The sink drops entries of its own sender, so its failure reports cannot loop.
                new Logger("RabbitMQSink").Error("never published");
                new Logger("Tests.Rabbit").Info("hello broker");

                var message = Receive(channel, queue);
                // The routing key is "logs.", then the sender, then "." and the level name.
                Assert.Equal("logs.Tests.Rabbit.Informational", message.RoutingKey);
                Assert.Equal("application/json", message.BasicProperties.ContentType);
                // The expiration is in milliseconds: 3600000 is one hour.
                Assert.Equal("3600000", message.BasicProperties.Expiration);

                var json = JObject.Parse(Encoding.UTF8.GetString(message.Body.ToArray()));
                Assert.Equal("Tests.Rabbit", (string)json["Sender"]);
                Assert.Equal("Informational", (string)json["Level"]);
                Assert.Equal("hello broker", (string)json["Message"]);
                Assert.Equal(config.MachineId, (Guid)json["MachineInfo"]["Id"]);
                Assert.Equal(Process.GetCurrentProcess().Id, (int)json["ProcessInfo"]["Id"]);

                // The RabbitMQSink entry was logged first, so had it been published it would have
                // failed the routing key check above; an empty queue now also rules out a second
                // copy.
                Assert.Null(channel.BasicGet(queue, true));
            }
        }

        /// <summary>
        /// Polls with auto-acknowledge every 50 ms; Assert.True throws once 10 s have passed, which
        /// is the only way out of the loop without a message.
        /// </summary>
        private static BasicGetResult Receive(IModel channel, string queue)
        {
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(10);
            while (true)
            {
                var result = channel.BasicGet(queue, true);
                if (result != null)
                    return result;
                Assert.True(DateTime.UtcNow < deadline, "No message within 10 s");
                Thread.Sleep(50);
            }
        }
    }
}
