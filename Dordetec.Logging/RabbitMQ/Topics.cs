/*
 * Builds RabbitMQ topic strings from a template by replacing known tokens with values from a
 * LogEntry. GetTopicGetter picks the tokens present in the template once and returns a function
 * that fills them in per entry.
 */
using Dordetec.Logging.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Logging.RabbitMQ
{
    public static class Topics
    {
        public const string DefaultTemplate = "logs.{sender}.{level}";
        
        
        /// <summary>
        /// Tokens not listed here stay in the topic as written; a token whose value is null, such
        /// as {machineId} without machine info, is removed, since StringBuilder.Replace treats a
        /// null replacement as empty.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, Func<LogEntry, string>> tokens = new Dictionary<string, Func<LogEntry, string>>()
        {
            { "{sender}", e => e.Sender },
            { "{level}", e => e.Level.ToString() },
            { "{machineId}", e => e.MachineInfo?.Id.ToString() },
            { "{machineName}", e => e.MachineInfo?.MachineName },
            { "{eventId}", e => e.EventId }
        };

        public static Func<LogEntry, string> GetTopicGetter(IRabbitMQSinkConfig config)
        {
            // Prepare template and get only implied tokens:
            var presentTokens = tokens.Where(t => config.TopicTemplate.Contains(t.Key)).ToList();

            // The token list is fixed here while the template is read again on each call, so a
            // template changed later has only these tokens replaced.
            return e =>
            {
                var result = new System.Text.StringBuilder(config.TopicTemplate);

                foreach (var token in presentTokens)
                {
                    result.Replace(token.Key, token.Value(e));
                }

                return result.ToString();

            };
        }
    }

}
