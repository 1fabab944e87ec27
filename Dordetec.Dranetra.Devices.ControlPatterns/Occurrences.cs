/*
 * Occurrence types. ErrorOccurrence carries a message and a drop flag that defaults to true.
 * PreviousOverriddenOccurrence keeps the replaced value alongside the current one. BlankOccurrence
 * is a data-free singleton. Data-contract state lives in private readonly fields marked
 * DataMember, so serializers read and write the fields directly.
 */
using System;
using System.Runtime.Serialization;

using Dordetec.ControlPatterns.Primitives;

namespace Dordetec.Dranetra.Devices.ControlPatterns {

    [Serializable]
    [DataContract]
    public class ErrorOccurrence : IOccurrence {
        #region Attributes
        [DataMember]
        private readonly string message;
        [DataMember]
        private readonly bool requiresDrop;
        #endregion
        public string Message {
            get { return message; }
        }

        public bool RequiresDrop {
            get { return requiresDrop; }
        }

        public ErrorOccurrence(string message, bool requiresDrop = true) {
            this.message = message;
            this.requiresDrop = requiresDrop;
        }

        /// <summary>
        /// requiresDrop comes first so this overload does not clash with the (message,
        /// requiresDrop) one. For example, (false, "code {0}", 5) yields message "code 5" with no
        /// drop.
        /// </summary>
        public ErrorOccurrence(bool requiresDrop, string format, params object[] args)
            : this(string.Format(format, args), requiresDrop) { }

        public override string ToString() {
            return Message;
        }
    }

    [DataContract]
    public class PreviousOverriddenOccurrence<T> : OverriddenOccurrence<T>, IPreviousOverriddenOccurrence<T> {
        #region Attributes
        [DataMember]
        private readonly T previous;
        #endregion
        public T Previous {
            get { return previous; }
        }

        /// <summary>
        /// The non-generic interface view returns the same value typed as object, boxing value
        /// types.
        /// </summary>
        object IPreviousOverriddenOccurrence.Previous {
            get { return previous; }
        }

        public PreviousOverriddenOccurrence(T previous, T current)
            : base(current) {
            this.previous = previous;
        }

        /// <summary>
        /// For Previous 3 and Current 5, this gives "3 overridden by 5".
        /// </summary>
        public override string ToString() {
            return string.Format(
                "{0} overridden by {1}",
                Previous,
                Current);
        }
    }

    [Serializable]
    public class BlankOccurrence : IOccurrence {
        /// <summary>
        /// The private constructor leaves Instance as the only BlankOccurrence that can be created.
        /// </summary>
        public static BlankOccurrence Instance { get; } = new BlankOccurrence();
        private BlankOccurrence() { }
        public override string ToString() {
            return "BlankOccurrence";
        }
    }
}
