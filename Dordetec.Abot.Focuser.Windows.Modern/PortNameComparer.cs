/*
 * Orders port names so that "COM2" sorts before "COM10". Each name is split into a text prefix and
 * trailing digits, the prefixes are compared case-insensitively, and then the digits are compared
 * as integers. Equals and GetHashCode compare whole names case-insensitively only, so "COM01" and
 * "COM1" order as equal but are not Equal.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public class PortNameComparer : IComparer<string>, IEqualityComparer<string>
    {
        private const string prefixGroup = "prefix";
        private const string numberGroup = "number";

        private static readonly System.StringComparer stringComparer = System.StringComparer.InvariantCultureIgnoreCase;

        public static readonly PortNameComparer Instance = new PortNameComparer();

        /// <summary>
        /// The lazy prefix lets the optional group take every trailing digit. "COM12" gives "COM"
        /// and 12, while for "LPT" the number group fails.
        /// </summary>
        private static readonly Regex pattern = new Regex(@"^(?<prefix>.*?)(?<number>\d+)?$", RegexOptions.Compiled);

        private PortNameComparer()
        {
        }

        public int Compare(string x, string y)
        {
            var xMatch = pattern.Match(x);
            var yMatch = pattern.Match(y);

            var xPrefix = xMatch.Groups[prefixGroup].Value;
            var yPrefix = yMatch.Groups[prefixGroup].Value;

            var result = stringComparer.Compare(xPrefix, yPrefix);
            if(result != 0)
            {
                return result;
            }

            var xHasNumber = xMatch.Groups[numberGroup].Success;
            var yHasNumber = yMatch.Groups[numberGroup].Success;

            if(xHasNumber && yHasNumber)
            {
                // A digit run above int.MaxValue makes int.Parse throw OverflowException.
                var xNumber = int.Parse(xMatch.Groups[numberGroup].Value);
                var yNumber = int.Parse(yMatch.Groups[numberGroup].Value);

                return xNumber.CompareTo(yNumber);
            }
            else if(xHasNumber)
            {
                return 1;
            }
            else if(yHasNumber)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        public bool Equals(string x, string y)
        {
            return stringComparer.Equals(x, y);
        }

        public int GetHashCode(string obj)
        {
            return stringComparer.GetHashCode(obj);
        }
    }
}
