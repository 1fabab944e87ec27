using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ASCOM.SteelDriveII
{
    /// <summary>
    /// One ASCOM Action: a name the client passes to Action and what it does on the focuser client.
    /// </summary>
    internal class FocuserAction
    {
        public string Name { get; }

        public Func<ZeroMQFocuserClient, string, string> Executor { get; }

        private FocuserAction(string name, Func<ZeroMQFocuserClient, string, string> executor)
        {
            Name = name;
            Executor = executor;
        }

        /// <summary>
        /// The two actions of one client variable, named after the member in the selector:
        /// "Get" + member returns the current value as text (the parameter is ignored), and
        /// "Set" + member parses the parameter and waits until the controller has taken it.
        /// </summary>
        public static IEnumerable<FocuserAction> Create<T>(
            Expression<Func<ZeroMQFocuserClient, IClientFocuserVariable<T>>> selector,
            Func<T, string> format,
            Func<string, T> parse)
        {
            string name = ((MemberExpression)selector.Body).Member.Name;
            Func<ZeroMQFocuserClient, IClientFocuserVariable<T>> variable = selector.Compile();

            yield return new FocuserAction("Get" + name, (focuser, parameters) => format(variable(focuser).Value));
            yield return new FocuserAction("Set" + name, (focuser, parameters) =>
            {
                variable(focuser).SetAsync(parse(parameters)).GetAwaiter().GetResult();
                return string.Empty;
            });
        }
    }
}
