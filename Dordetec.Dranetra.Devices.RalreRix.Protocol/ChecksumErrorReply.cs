namespace Dordetec.Dranetra.Devices.RalreRix.Protocol
{
    /// <summary>
    /// Reply for a frame whose checksum did not match its content.
    /// </summary>
    public class ChecksumErrorReply : IReply
    {
        public int Expected { get; }

        public int Actual { get; }

        public ChecksumErrorReply(int expected, int actual)
        {
            Expected = expected;
            Actual = actual;
        }

        public override string ToString() => $"Checksum error: expected {Expected:X2}, got {Actual:X2}";
    }
}
