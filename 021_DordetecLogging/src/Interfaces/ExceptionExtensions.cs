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
    }
}
