/*
 * Declares the broker settings the message broker sink reads on top of the shared sink settings.
 */
using System;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// What RabbitMQSink reads from its settings.
    /// </summary>
    public interface IRabbitMQSinkConfig : ISinkConfig
    {
        string ExchangeName { get; }
        bool ExchangeDurable { get; }
        string TopicTemplate { get; }
        bool Minify { get; }
        Uri Endpoint { get; }
        string VirtualHost { get; }
        TimeSpan MessageTtl { get; }
        RabbitMQCredentials Credentials { get; }
    }

    /// <summary>
    /// An immutable user name and password pair; the constructor stores both as given.
    /// </summary>
    public class RabbitMQCredentials
    {
        public RabbitMQCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }
}
