/*
 * Holds a value or nothing, with mapping, chaining and matching that call the given function only
 * when a value is held and otherwise pass None on. The two readonly fields are set only by the
 * private constructor, so hasValue is false exactly for default instances. Callers make one with
 * Option.Some and read it with Match, WithDefault, TryGetValue or Value.
 */
using System;
using System.Collections.Generic;

namespace Dordetec.Functional
{
    /// <summary>
    /// A value that may be absent. As a struct, default(Option&lt;T&gt;) is None. Some may hold
    /// null, which is still a value.
    /// </summary>
    public readonly struct Option<T> : IEquatable<Option<T>>
    {
        readonly bool hasValue;
        readonly T value;

        Option(T value)
        {
            this.hasValue = true;
            this.value = value;
        }

        public static Option<T> None => default(Option<T>);

        public bool HasValue => hasValue;

        /// <exception cref="InvalidOperationException">When this option is None.</exception>
        public T Value =>
            hasValue
                ? value
                : throw new InvalidOperationException("This Option is None.");

        internal static Option<T> Some(T value) => new Option<T>(value);

        /// <summary>
        /// The mapper's result is wrapped even when it is null, giving Some(null) rather than None.
        /// </summary>
        public Option<R> Map<R>(Func<T, R> mapper) =>
            hasValue
                ? Option<R>.Some(mapper(value))
                : Option<R>.None;

        public Option<R> Bind<R>(Func<T, Option<R>> binder) =>
            hasValue
                ? binder(value)
                : Option<R>.None;

        public R Match<R>(Func<T, R> some, Func<R> none) =>
            hasValue
                ? some(value)
                : none();

        public T WithDefault(T defaultValue) =>
            hasValue
                ? value
                : defaultValue;

        /// <summary>
        /// On None the out value is default(T), for example 0 for int, and the result is false.
        /// </summary>
        public bool TryGetValue(out T value)
        {
            value = this.value;
            return hasValue;
        }

        /// <summary>
        /// With the true and false operators, a || b gives a when it has a value, else b.
        /// </summary>
        public static Option<T> operator |(Option<T> a, Option<T> b) => a.hasValue ? a : b;

        public static bool operator true(Option<T> option) => option.hasValue;

        public static bool operator false(Option<T> option) => !option.hasValue;

        public bool Equals(Option<T> other) =>
            hasValue == other.hasValue
            && (!hasValue || EqualityComparer<T>.Default.Equals(value, other.value));

        public override bool Equals(object obj) =>
            obj is Option<T> other && Equals(other);

        /// <summary>
        /// None and Some(null) both hash to 0; they still differ under Equals because hasValue
        /// differs.
        /// </summary>
        public override int GetHashCode() =>
            hasValue && value != null
                ? value.GetHashCode()
                : 0;

        public static bool operator ==(Option<T> a, Option<T> b) => a.Equals(b);

        public static bool operator !=(Option<T> a, Option<T> b) => !a.Equals(b);

        public override string ToString() =>
            hasValue
                ? $"Some[{value}]"
                : "None";
    }

    public static class Option
    {
        /// <summary>
        /// Public way to build Some, since Option&lt;T&gt;.Some is internal; type inference lets
        /// callers write Option.Some(5) to get an Option&lt;int&gt;.
        /// </summary>
        public static Option<T> Some<T>(T value) => Option<T>.Some(value);
    }
}
