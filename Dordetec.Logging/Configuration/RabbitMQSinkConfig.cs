/*
 * Settings for the RabbitMQ sink, off by default: exchange name and durability, the topic
 * template, a minify switch, broker endpoint and virtual host, a message time-to-live and a nested
 * credentials element. Credentials builds a RabbitMQCredentials object from that element only when
 * use is true, taking the password as stored or through Encryption.Decrypt when encrypted is set.
 * Because IsReadOnly returns false on both elements, all values can also be set in code after
 * loading.
 */
using Dordetec.Logging.Interfaces;
using Dordetec.Logging.RabbitMQ;
using System;
using System.Configuration;

namespace Dordetec.Logging.Configuration
{
    public class RabbitMQSinkConfig : SinkConfigElement, IRabbitMQSinkConfig
    {
        [ConfigurationProperty("enabled", DefaultValue = false)]
        public override bool Enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        [ConfigurationProperty("defaultLevel", DefaultValue = EventLevel.Verbose)]
        public override EventLevel DefaultLevel
        {
            get { return (EventLevel)this["defaultLevel"]; }
            set { this["defaultLevel"] = value; }
        }

        [ConfigurationProperty("exchangeName", DefaultValue = "logs.tx")]
        public string ExchangeName
        {
            get { return (string)this["exchangeName"]; }
            set { this["exchangeName"] = value; }
        }

        [ConfigurationProperty("exchangeDurable", DefaultValue = true)]
        public bool ExchangeDurable
        {
            get { return (bool)this["exchangeDurable"]; }
            set { this["exchangeDurable"] = value; }
        }

        /// <summary>
        /// Topics.GetTopicGetter expands this template per entry, so the default
        /// "logs.{sender}.{level}" with sender "Hubs.Chat" and a level printed as "Warning" gives
        /// "logs.Hubs.Chat.Warning".
        /// </summary>
        [ConfigurationProperty("topicTemplate", DefaultValue = Topics.DefaultTemplate)]
        public string TopicTemplate
        {
            get { return (string)this["topicTemplate"]; }
            set { this["topicTemplate"] = value; }
        }

        [ConfigurationProperty("minify", DefaultValue = true)]
        public bool Minify
        {
            get { return (bool)this["minify"]; }
            set { this["minify"] = value; }
        }

        /// <summary>
        /// The string default is converted to a Uri when read; it names a broker on the local
        /// machine at the standard AMQP port 5672.
        /// </summary>
        [ConfigurationProperty("endpoint", DefaultValue = "amqp://localhost:5672")]
        public Uri Endpoint
        {
            get { return (Uri)this["endpoint"]; }
            set { this["endpoint"] = value; }
        }

        [ConfigurationProperty("virtualHost", DefaultValue = "/")]
        public string VirtualHost
        {
            get { return (string)this["virtualHost"]; }
            set { this["virtualHost"] = value; }
        }

        /// <summary>
        /// Parsed as a TimeSpan in hours:minutes:seconds form, so the default is one hour.
        /// </summary>
        [ConfigurationProperty("messageTtl", DefaultValue = "01:00:00")]
        public TimeSpan MessageTtl
        {
            get { return (TimeSpan)this["messageTtl"]; }
            set { this["messageTtl"] = value; }
        }

        [ConfigurationProperty("credentials")]
        public CredentialsElement CredentialsConfig
        {
            get { return (CredentialsElement)this["credentials"]; }
            set { this["credentials"] = value; }
        }
        public RabbitMQCredentials Credentials
        {
            get
            {
                // A missing credentials element and use="false" both yield null, as does leaving
                // use unset, since it defaults to false.
                if (CredentialsConfig?.Use != true)
                    return null;

                // The encrypted flag is read on each access, so the stored password must match it;
                // UserName is passed on as stored, even when absent.
                string password = CredentialsConfig.Encrypted ? Encryption.Decrypt(CredentialsConfig.Password) : CredentialsConfig.Password;

                return new RabbitMQCredentials(CredentialsConfig.UserName, password);
            }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        /// <summary>
        /// Nested "credentials" element; Password holds either the plain password or, with
        /// encrypted="true", the text that Decrypt turns back into it.
        /// </summary>
        public class CredentialsElement: ConfigurationElement
        {
            [ConfigurationProperty("use", DefaultValue = false)]
            public bool Use
            {
                get { return (bool)this["use"]; }
                set { this["use"] = value; }
            }

            [ConfigurationProperty("userName")]
            public string UserName
            {
                get { return (string)this["userName"]; }
                set { this["userName"] = value; }
            }

            [ConfigurationProperty("encrypted", DefaultValue = false)]
            public bool Encrypted
            {
                get { return (bool)this["encrypted"]; }
                set { this["encrypted"] = value; }
            }

            [ConfigurationProperty("password")]
            public string Password
            {
                get { return (string)this["password"]; }
                set { this["password"] = value; }
            }

            public override bool IsReadOnly()
            {
                return false;
            }
        }
    }
}
