using System;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
    /// <summary>
    /// A controller variable, value which can be set or read on the controller.
    /// </summary>
    public abstract class Variable
    {
        /// <summary>
        /// Name of the variable.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Set value of the variable.
        /// </summary>
        /// <param name="state">Current mock state.</param>
        /// <param name="newValue">New value, in raw format as sent by the controller.</param>
        /// <returns>New mock state (may be the same).</returns>
        public abstract MockState SetValue(MockState state, string newValue);

        /// <summary>
        /// Get value of a variable.
        /// </summary>
        /// <param name="state">Current mock state.</param>
        /// <returns>Current value, in raw format as expected by the controller.</returns>
        public abstract string GetValue(MockState state);

        /// <summary>
        /// Reset the variable to its initial state. Only usefull for free variable.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Private, so only the nested Free, Special and State classes can derive from Variable.
        /// </summary>
        private Variable(string name)
        {
            Name = name;
        }


        public class Free : Variable
        {
            string value;
            readonly string initialValue;

            public Free(string name, string initialValue) : base(name)
            {
                this.initialValue = initialValue;
                value = initialValue;
            }

            public override string GetValue(MockState state)
            {
                return value;
            }

            /// <summary>
            /// The value is kept in this instance, so the mock state is returned unchanged.
            /// </summary>
            public override MockState SetValue(MockState state, string newValue)
            {
                value = newValue;
                return state;
            }

            /// <summary>
            /// Free is the only kind where Reset has an effect, restoring the value given at
            /// construction.
            /// </summary>
            public override void Reset()
            {
                value = initialValue;
            }
        }

        /// <summary>
        /// Values come from the supplied functions rather than the mock state, which is passed
        /// through unchanged.
        /// </summary>
        public class Special : Variable
        {
            readonly Func<string> getter;
            readonly Action<string> setter;

            public Special(string name, Func<string> getter, Action<string> setter) : base(name)
            {
                this.getter = getter;
                this.setter = setter;
            }

            public override MockState SetValue(MockState state, string newValue)
            {
                // A Special variable built without a setter is read-only, and setting it throws.
                if (setter == null)
                    throw new Exception($"Variable {Name} is not settable.");
                else
                    setter(newValue);
                return state;
            }

            public override string GetValue(MockState state)
            {
                return getter();
            }

            /// <summary>
            /// There is no stored value here to restore.
            /// </summary>
            public override void Reset() { }
        }

        public class State : Variable
        {
            readonly Func<MockState, string> getter;
            readonly Func<MockState, string, MockState> setter;

            public State(string name, Func<MockState, string> getter, Func<MockState, string, MockState> setter) : base(name)
            {
                this.getter = getter;
                this.setter = setter;
            }

            public override MockState SetValue(MockState state, string newValue)
            {
                // The caller must keep the returned state, because this variable stores nothing
                // itself and the value lives only in MockState.
                return setter(state, newValue);
            }

            public override string GetValue(MockState state)
            {
                return getter(state);
            }

            public override void Reset()
            {
            }
        }
    }
}
