using Dordetec.Logging.Interfaces;
using System;
using System.Linq;
using System.Text;

namespace Dordetec.Logging.Interfaces
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Joins the message of the exception and of each inner exception, outermost first, with
        /// the separator between them. With "\n" and one inner exception the result is
        /// "outer\ninner".
        /// </summary>
        public static string GetFlatMessage(this Exception e, string separator)
        {
            // traverse exception tree to build message:
            var buffer = new StringBuilder(e.Message);

            // The outer message is already in the buffer, so the loop steps inward before it
            // appends anything.
            do
            {
                e = e.InnerException;

                if (e != null)
                    buffer.Append(separator + e.Message);

            }
            while (e != null);

            return buffer.ToString();
        }

        /// <summary>
        /// Like GetFlatMessage, but each exception, outermost first, gives its type, its message
        /// and its stack trace, all joined with the separator.
        /// </summary>
        public static string GetFlatFullInfo(this Exception e, string separator = "\n")
        {
            var buffer = new StringBuilder();

            for (; e != null; e = e.InnerException)
            {
                if (buffer.Length > 0)
                    buffer.Append(separator);

                buffer.Append(e.GetType().FullName + ": " + e.Message);

                if (e.StackTrace != null)
                    buffer.Append(separator + e.StackTrace);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Type, message and stack trace of the exception and of each inner exception, one per line.
        /// </summary>
        public static string GetFullInfo(this Exception e)
        {
            return e.GetFlatFullInfo(Environment.NewLine);
        }
    }
}
