/*
 * Ties one device variable name to its text formatter and parser, creating the getter query once
 * and building a new SET query on each call. For example, JogStepsHandler.GetSetterQuery(200)
 * sends "SET JOGSTEPS:200".
 */
using System;
using Dordetec.Functional;
using static Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries.Query;

namespace Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries
{
    public class VariableHandler<T>
    {
        public VariableHandler(string name, Func<T, string> formatter, Func<string, Option<T>> parser)
        {
            this.Name = name;
            this.Formatter = formatter;
            this.Parser = parser;
            this.Getter = new SimpleGetterQuery<T>(Name, Parser);
        }

        public string Name { get; }

        public Func<T, string> Formatter { get; }

        public Func<string, Option<T>> Parser { get; }

        public SimpleGetterQuery<T> Getter { get; }

        /// <summary>
        /// Bypasses the Formatter, so checks such as FormatName's are not applied to this text.
        /// </summary>
        public OkQuery GetSetterFromStringValue(string value) => new OkQuery($"SET {Name}:{value}");

        public OkQuery GetSetterQuery(T value) => GetSetterFromStringValue(Formatter(value));
    }
}
