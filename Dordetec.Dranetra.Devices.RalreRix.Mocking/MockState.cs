/*
 * Holds one immutable snapshot of the mocked device. The snapshot keeps the hard position and hard
 * limit as raw values, and derives the soft values from them by adding Offset. Each With method
 * returns a new instance that copies every field it does not change. GetInitial starts from the
 * config values with a zero offset and a stopped state.
 */
using Dordetec.Dranetra.Devices.RalreRix.Protocol;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
    public class MockState
    {
        public int HardPosition { get; }
        public int Offset { get; }
        public int SoftPosition => GetSoft(HardPosition);
        public InnerState State { get; }
        public int HardLimit { get; }
        public int SoftLimit => GetSoft(HardLimit);

        private MockState(int hardPosition, int offset, InnerState state, int hardLimit)
        {
            HardPosition = hardPosition;
            Offset = offset;
            State = state;
            HardLimit = hardLimit;
        }

        public static MockState GetInitial(MockConfig config) => new MockState(config.InitialPosition, 0, InnerState.Stopped, config.InitialLimit);

        public MockState WithHardPosition(int hardPosition, InnerState? state = null)
            => new MockState(hardPosition, Offset, state ?? State, HardLimit);

        public MockState WithSoftPosition(int softPosition, InnerState? state = null)
            => new MockState(GetHard(softPosition), Offset, state ?? State, HardLimit);

        public MockState WithState(InnerState state)
            => new MockState(HardPosition, Offset, state, HardLimit);

        /// <summary>
        /// Chooses the offset so that the current hard position reads as newSoftPosition; for
        /// example, hard 100 with new soft 0 gives offset -100.
        /// </summary>
        public MockState WithNewOffset(int newSoftPosition)
            => new MockState(HardPosition, newSoftPosition - HardPosition, State, HardLimit);

        /// <summary>
        /// The limit is stored as a hard value through the current offset, so a later offset change
        /// shifts SoftLimit while HardLimit stays put.
        /// </summary>
        public MockState WithSoftLimit(int softLimit) => new MockState(HardPosition, Offset, State,
                GetHard(softLimit));

        /// <summary>
        /// This is the inverse of GetSoft; with offset 5, soft 12 maps to hard 7.
        /// </summary>
        public int GetHard(int soft)
        {
            return soft - Offset;
        }

        public int GetSoft(int hard)
        {
            return hard + Offset;
        }

        public override string ToString() => $"{State} H={HardPosition} S={SoftPosition} HL={HardLimit} SL={SoftLimit} O={Offset}";
    }
}
