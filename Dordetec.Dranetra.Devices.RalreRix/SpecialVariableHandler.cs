using System;
using System.Collections.Generic;
using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
using Dordetec.Functional;


namespace Dordetec.Dranetra.Devices.RalreRix
{

    /// <summary>
    ///   Strictly typed special variable handler.
    /// </summary>
    internal class SpecialVariableHandler<T>
        : ISpecialVariableHandler
    {
        /// <summary>
        /// Special variables are read from the whole controller state rather than mirrored by their
        /// own FocuserVariable.
        /// </summary>
        public VariableHandler<T> Handler { get; }


        /// <summary>
        ///   This function extracts the value of the special variable from the whole state of the focuser controller,
        ///   e.g. the current upper limit <see cref="State.Limit"/>.
        /// </summary>
        public Func<State, T> ValueExtractor { get; }


        public SpecialVariableHandler(
            VariableHandler<T> handler,
            Func<State, T> valueExtractor)
        {
            Handler = handler;
            ValueExtractor = valueExtractor;
        }


        /// <summary>
        /// Overwrites any entry already under the same name.
        /// </summary>
        public void Export(State state, Dictionary<string, string> settings)
        {
            settings[Handler.Name] = Handler.Formatter(ValueExtractor(state));
        }


        /// <summary>
        /// Returns none when the settings lack this name, so an import skips the variable instead
        /// of failing.
        /// </summary>
        public Option<OkQuery> TryGetImportingQuery(IReadOnlyDictionary<string, string> settings)
        {
            return settings.TryGetValue(Handler.Name)
                .Map(Handler.GetSetterFromStringValue);
        }
    }

}
