using System;
using System.Runtime.ExceptionServices;

namespace Dordetec.Functional
{
    public static class ResultExtensions
    {
        /// <summary>
        /// Executes the success with the corresponding selector. Converting this into a LINQ
        /// query comprehension.
        /// </summary>
        public static Result<TS2, TF> Select<TS1, TS2, TF>(
            this Result<TS1, TF> result,
            Func<TS1, TS2> selector) =>
                result.Map(selector);

        /// <summary>
        /// Executes the success with the corresponding binder. Converting this into a LINQ
        /// query comprehension.
        /// </summary>
        public static Result<TS2, TF> SelectMany<T1, TS2, TF>(
            this Result<T1, TF> result,
            Func<T1, Result<TS2, TF>> binder) =>
                result.Bind(binder);

        /// <summary>
        /// Executes the success with the corresponding selector. Converting this into a LINQ
        /// query comprehension.
        /// </summary>
        public static Result<TS3, TF> SelectMany<TS1, TS2, TS3, TF>(
            this Result<TS1, TF> result,
            Func<TS1, Result<TS2, TF>> binder,
            Func<TS1,TS2,TS3> selector) =>
            result.Bind(t1 => binder(t1)
                 .Map(t2 => selector(t1, t2)));

        /// <summary>
        /// Gets the success value of the result or throws the failure value as exception.
        /// </summary>
        /// <param name="keepStackTrace">Whether to keep the stack trace of the original exception.</param>
        public static TSuccess UnwrapOrThrow<TSuccess, TException>(
            this Result<TSuccess, TException> result, bool keepStackTrace = true)
            where TException : Exception
        {
            // A null failure makes Capture throw ArgumentNullException, and throwing it yields
            // NullReferenceException.
            if (result.IsSuccess)
            {
                return result.Success;
            }
            if (keepStackTrace)
            {
                // Rethrows the failure with its original stack trace preserved.
                ExceptionDispatchInfo
                    .Capture(result.Failure)
                    .Throw();
            }
            // Reached only when keepStackTrace is false. Throwing here resets the exception's
            // stack trace to this method.
            throw result.Failure;
        }

        /// <summary>
        /// Executes the success value with the given mapper. If the mapper throws
        /// then returns the failure with the thrown exception.
        /// </summary>
        public static Result<TMapped, TException> TryMap<TSuccess, TMapped, TException>(
            this Result<TSuccess, TException> result,
            Func<TSuccess, TMapped> mapper)
            where TException : Exception =>
            result.Bind(success =>
            {
                // Only exceptions assignable to TException are caught; any other exception escapes
                // TryMap. An incoming failure passes through without calling mapper.
                try
                {
                    return Result<TMapped, TException>.FromSuccess(mapper(success));
                }
                catch (TException exception)
                {
                    return Result<TMapped, TException>.FromFailure(exception);
                }
            });

        /// <summary>
        /// Executes the success value with the given mapper. If the mapper throws
        /// then returns the failure with the thrown exception.
        /// </summary>
        public static Result<TMapped, Exception> TryMapCatchAll<TSuccess, TMapped, TException>(
            this Result<TSuccess, TException> result,
            Func<TSuccess, TMapped> mapper)
            where TException : Exception =>
            result.Match(
                success =>
                {
                    // Catches every exception, which is why the failure type widens to Exception.
                    // An existing failure is carried over, since the TException constraint makes
                    // it an Exception.
                    try
                    {
                        return Result<TMapped, Exception>.FromSuccess(mapper(success));
                    }
                    catch (Exception exception)
                    {
                        return Result<TMapped, Exception>.FromFailure(exception);
                    }
                },
                exception => Result<TMapped, Exception>.FromFailure(exception));
    }
}
