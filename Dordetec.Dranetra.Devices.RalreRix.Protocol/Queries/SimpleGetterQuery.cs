/*
 * Sends GET <name> with a checksum and accepts only a STATUS reply for that same name, passing its
 * value text to the supplied parser.
 */
using System;
using Dordetec.Functional;
using static Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries.Query;
using static Dordetec.Functional.Parsing;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public class SimpleGetterQuery<TValue> : Query<TValue>
    {
        private readonly string name;
        private readonly Func<string, Option<TValue>> valueParser;

        public SimpleGetterQuery(string name, Func<string, Option<TValue>> valueParser) : base(true)
        {
            this.name = name;
            this.valueParser = valueParser;
        }

        protected override string Message => $"GET {name}";

        /// <summary>
        /// A reply that names a different variable, such as "STATUS LIMIT:9" to GET POS, yields
        /// None without calling the parser.
        /// </summary>
        protected override Option<TValue> TryParseResponse(string input) =>
            SimpleGetQuery.TryMatchGroups(input, "name", "value").Bind(groups => groups.Item1 != name ? Option<TValue>.None : valueParser(groups.Item2));
    }
}
