/*
 * Represents the three outcomes of checking a message checksum as a closed set of nested
 * subclasses, since the private constructor lets only those types derive. Pass and Malformed carry
 * no data and are shared singletons. Fail keeps both checksums.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    public abstract class ChecksumCheckResult
    {
        private ChecksumCheckResult() { }

        public class Pass : ChecksumCheckResult
        {
            public static readonly Pass Instance = new Pass();
            private Pass() { }
        }

        public class Malformed : ChecksumCheckResult
        {
            public static readonly Malformed Instance = new Malformed();
            private Malformed() { }
        }

        public class Fail : ChecksumCheckResult
        {
            private readonly int expected, actual;

            public Fail(int expected, int actual)
            {
                this.expected = expected;
                this.actual = actual;
            }

            /// <summary>
            /// Turns the mismatch into a reply that carries the expected and received values.
            /// </summary>
            public ChecksumErrorReply GetReply() => new ChecksumErrorReply(expected, actual);
        }
    }
}
