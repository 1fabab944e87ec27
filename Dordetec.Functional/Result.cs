using System;

namespace Dordetec.Functional
{
    /// <summary>
    /// As a struct, default(Result) has hasSucceeded false, so it reads as a failure holding
    /// default(TFailure).
    /// </summary>
    public readonly struct Result<TSuccess, TFailure> : IEquatable<Result<TSuccess, TFailure>>
    {
        /// <summary>
        /// Only the payload selected by hasSucceeded is meaningful; the other one always holds its
        /// type's default.
        /// </summary>
        readonly bool hasSucceeded;
        readonly TSuccess success;
        readonly TFailure failure;

        /// <summary>
        /// Indicates whether this result is a success.
        /// </summary>
        public bool IsSuccess => hasSucceeded;

        /// <summary>
        /// Gets the success of this result.
        /// </summary>
        /// <exception cref="InvalidOperationException">When this result is a failure.</exception>
        public TSuccess Success =>
            IsSuccess
                ? success 
                : throw new InvalidOperationException("This Result is a failure.");

        /// <summary>
        /// Gets the failure of this result.
        /// </summary>
        /// <exception cref="InvalidOperationException">When this result is a success.</exception>
        public TFailure Failure =>
            IsSuccess
                ? throw new InvalidOperationException("This Result is a success.")
                : failure;

        /// <summary>
        /// Private, so FromSuccess and FromFailure are the only ways to build a non-default value.
        /// </summary>
        Result(bool isSuccess, TSuccess success, TFailure failure)
        {
            this.hasSucceeded = isSuccess;
            this.success = success;
            this.failure = failure;
        }

        /// <summary>
        /// Creates a new instance of Result from a success.
        /// </summary>
        public static Result<TSuccess, TFailure> FromSuccess(TSuccess success) =>
            new Result<TSuccess, TFailure>(
                isSuccess: true, 
                success: success,
                failure: default);

        /// <summary>
        /// Creates a new instance of Result from a failure.
        /// </summary>
        public static Result<TSuccess, TFailure> FromFailure(TFailure failure) =>
            new Result<TSuccess, TFailure>(
                isSuccess: false,
                success: default,
                failure: failure);

        /// <summary>
        /// Execute the corresponding action when this result is a success or a failure.
        /// </summary>
        public void Match(Action<TSuccess> onSuccess, Action<TFailure> onFailure)
        {
            // Exactly one of the two actions runs.
            if (IsSuccess)
            {
                onSuccess(success);
            }
            else
            {
                onFailure(failure);
            }
        }

        /// <summary>
        /// Execute the corresponding function when this result is a success or a failure.
        /// </summary>
        /// <typeparam name="TResult">The type of the returned value of the corresponding functions.</typeparam>
        /// <returns>The resulting value of the executed function.</returns>
        public TResult Match<TResult>(Func<TSuccess, TResult> onSuccess, Func<TFailure, TResult> onFailure)
        {
            if (!IsSuccess)
            {
                return onFailure(failure);
            }
            return onSuccess(success);
        }

        /// <summary>
        /// Executes the success with the corresponding binder.
        /// </summary>
        public Result<TBound, TFailure> Bind<TBound>(Func<TSuccess, Result<TBound, TFailure>> binder)
        {
            // A failure is carried over unchanged under the new success type, and binder is not
            // called.
            if (!IsSuccess)
            {
                return Result<TBound, TFailure>.FromFailure(failure);
            }
            return binder(success);
        }

        /// <summary>
        /// Executes the failure with the corresponding binder.
        /// </summary>
        public Result<TSuccess, TBound> BindFailure<TBound>(Func<TFailure, Result<TSuccess, TBound>> binder)
        {
            // The mirror of Bind: a success passes through and binder sees only failures.
            if (IsSuccess)
            {
                return Result<TSuccess, TBound>.FromSuccess(success);
            }
            return binder(failure);
        }

        /// <summary>
        /// Executes the success with the corresponding mapper.
        /// </summary>
        public Result<TMapped, TFailure> Map<TMapped>(Func<TSuccess, TMapped> mapper)
        {
            if (!IsSuccess)
            {
                return Result<TMapped, TFailure>.FromFailure(failure);
            }

            return Result<TMapped, TFailure>.FromSuccess(mapper(success));
        }

        /// <summary>
        /// Executes the failure with the corresponding mapper.
        /// </summary>
        public Result<TSuccess, TMapped> MapFailure<TMapped>(Func<TFailure, TMapped> mapper)
        {
            // mapper runs only on failures; a success is rebuilt as-is under the new failure type.
            if (!IsSuccess)
            {
                return Result<TSuccess, TMapped>.FromFailure(mapper(failure));
            }
            return Result<TSuccess, TMapped>.FromSuccess(success);
        }

        /// <summary>
        /// Indicates whether the current value and <paramref name="other"/> are equal
        /// </summary>
        public bool Equals(Result<TSuccess, TFailure> other) =>
            IsSuccess
                ? other.IsSuccess && object.Equals(this.success, other.success)
                : !other.IsSuccess && object.Equals(this.failure, other.failure);

        /// <summary>
        /// A success never equals a failure, even with equal payloads. Payloads are compared with
        /// object.Equals, so two null payloads of the same kind are equal. GetHashCode hashes only
        /// the active payload, with null giving 0, so Success(x) and Failure(x) hash alike while
        /// remaining unequal.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is Result<TSuccess, TFailure> value && Equals(value);

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        public override int GetHashCode() 
            => (IsSuccess ? (success as object) : (failure as object)) is var value
                && value != null
                ? value.GetHashCode()
                : 0;

        public static bool operator ==(Result<TSuccess, TFailure> a, Result<TSuccess, TFailure> b) => a.Equals(b);

        public static bool operator !=(Result<TSuccess, TFailure> a, Result<TSuccess, TFailure> b) => !a.Equals(b);

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        public override string ToString() =>
            IsSuccess
                ? $"Success[{success}]"
                : $"Failure[{failure}]";
    }
}
