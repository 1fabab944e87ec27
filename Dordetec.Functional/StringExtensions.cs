/*
 * Joins a sequence into one string with a separator, optionally formatting each IConvertible
 * element through a format provider, for example to get culture-specific decimal separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dordetec.Functional
{
    public static class StringExtensions
    {
        public static String Join<T>(this IEnumerable<T> source, String separator)
            => String.Join(separator, source);

        public static String Join<T>(
            this IEnumerable<T> source,
            String separator,
            IFormatProvider formatProvider)
            where T : IConvertible
            => String.Join(separator, source.Select(s => s.ToString(formatProvider)));
    }
}
