/*
 * Publishes semantic-logging event entries as JSON messages to a RabbitMQ topic exchange. The
 * constructor opens one connection and channel, declares the exchange, and precomputes the
 * routing-key function and message expiration, which every later publish reuses. OnNext rebuilds
 * each EventEntry's payload into a LogEntry and passes it to SendEntry, which serializes it, picks
 * a topic and publishes it, logging failures instead of throwing. Dispose releases the channel and
 * connection once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Text;

using Microsoft.Practices.EnterpriseLibrary.SemanticLogging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Dordetec.Logging.Configuration;
using Dordetec.Logging.Interfaces;
using RabbitMQ.Client;

namespace Dordetec.Logging.RabbitMQ
{
    public class RabbitMQSink : IObserver<EventEntry>, IDisposable
    {
        public const string Sender = "RabbitMQSink";

        public static readonly Encoding Encoding = new UTF8Encoding(false);

        /// <summary>
        /// Shared by all instances; the enum converter writes enum values such as the level as
        /// their names rather than numbers.
        /// </summary>
        private static readonly JsonSerializer serializer;

        #region Static
        
        static RabbitMQSink()
        {
            serializer = new JsonSerializer
            {
                Converters = { new StringEnumConverter() }
            };
        }

        #endregion -- Static --        

        /// <summary>
        /// Entries carrying this sender name are skipped by SendEntry, so a delivery-failure
        /// message that reaches this sink is not published again.
        /// </summary>
        private readonly ILogger logger = new Logger(Sender);
        private readonly Func<LogEntry, string> topicGetter;
        private readonly IRabbitMQSinkConfig config;
        private readonly IModel channel;
        private readonly IConnection connection;
        private readonly string expiration;
        private bool disposed;

        public RabbitMQSink(IRabbitMQSinkConfig config)
        {
            this.config = config;

            var factory = new ConnectionFactory
            {
                Endpoint = new AmqpTcpEndpoint(config.Endpoint),
                VirtualHost = config.VirtualHost
            };

            if (config.Credentials != null)
            {
                factory.UserName = config.Credentials.UserName;
                factory.Password = config.Credentials.Password;
            }
            // Created outside the try because a failure here leaves nothing open to release.
            connection = factory.CreateConnection();
            try
            {
                channel = connection.CreateModel();
                channel.ExchangeDeclare(config.ExchangeName, ExchangeType.Topic, config.ExchangeDurable);
            }
            catch
            {
                // A sink that cannot be built does not keep its broker connection open.
                channel?.Dispose();
                connection.Dispose();
                throw;
            }

            topicGetter = Topics.GetTopicGetter(config);
            // The broker takes expiration as a whole-millisecond string, so the TTL is rounded up:
            // 30 s gives "30000", 1.2 ms gives "2". Invariant culture keeps the digits free of
            // separators.
            expiration = ((long)Math.Ceiling(config.MessageTtl.TotalMilliseconds)).ToString(CultureInfo.InvariantCulture);
        }

        public void OnNext(EventEntry value)
        {
            var payload = new EventPayload(value.Payload);
            var entry = new LogEntry(
                value.Timestamp,
                value.Schema.Level.ToDordetecLevel(),
                payload.Sender,
                payload.RawMessage,
                payload.Counter,
                payload.EventId,
                null,
                new MachineInfo(payload.MachineId, payload.MachineName),
                new ProcessInfo(payload.ProcessId, payload.ProcessName, payload.ProcessCommandLine, payload.ProcessRunId),
                null);
            SendEntry(entry);
        }

        public void SendEntry(LogEntry entry)
        {
            // Loop guard for this sink's own error logs.
            if (entry.Sender == Sender)
                return;

            try
            {
                var body = Serialize(entry);
                var topic = topicGetter(entry);
                var properties = channel.CreateBasicProperties();
                // Persistent asks the broker to store the message on disk; with Expiration set,
                // the message is discarded if it is not consumed within the TTL.
                properties.Persistent = true;
                properties.ContentType = "application/json";
                properties.Expiration = expiration;
                // Mandatory is false, so a message whose topic matches no binding is dropped by
                // the broker without notice.
                channel.BasicPublish(config.ExchangeName, topic, false, properties, body);
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so one bad publish does not break the
                // observer chain.
                logger.Error(
                    $"Failed to deliver {entry.Level} log #{entry.Counter} from {entry.Sender}: {entry.Message}. Reason: {e.GetFlatFullInfo("\n")}");
            }
        }

        private byte[] Serialize(LogEntry entry)
        {
            using (var memory = new MemoryStream())
            {
                // The encoding writes UTF-8 without a byte-order mark, so the body starts directly
                // with JSON.
                using (var writer = new StreamWriter(memory, Encoding))
                {
                    using (var jsonWriter = new JsonTextWriter(writer))
                    {
                        jsonWriter.Formatting = config.Minify
                            ? Newtonsoft.Json.Formatting.None
                            : Newtonsoft.Json.Formatting.Indented;
                        serializer.Serialize(jsonWriter, entry);
                    }
                }
                // Read only after the writers are disposed, which flushes buffered text into the
                // stream.
                return memory.ToArray();
            }
        }

        #region Implementation of IObserver<in EventEntry>

        /// <summary>
        /// Stream errors and completion are ignored; the connection stays open until Dispose.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            // From the finalizer, disposing is false and the channel and connection are left
            // untouched.
            if (disposing)
            {
                channel.Dispose();
                connection.Dispose();
            }
            disposed = true;
        }

        ~RabbitMQSink()
        {
            Dispose(false);
        }
    }
}
