/*
 * Drives the mock device to hard position zero at the configured step rate, moving down from
 * positive and up from negative hard positions, and marks it Zeroed on arrival. Unlike the go
 * command, it never reads the soft limit, and it reports a movement even when already at zero.
 */
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using System;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
	/// <summary>
	/// Command telling the drive to reach the zero-position.
	/// </summary>
	internal class ZeroCommand : Command
	{
		public ZeroCommand(MockConfig config)
			: base(config)
		{ }

		public override String ToString() => "Zeroing";

		public override (bool finished, MockState state, Movement? movement) Start(MockState state, DateTimeOffset time)
		{
			// When the device is already at zero, the command finishes at once with a zero-length
			// movement from the current soft position to itself.
			if (state.HardPosition == 0)
				return (true, state.WithState(InnerState.Zeroed), new Movement(state.SoftPosition, state.SoftPosition, MovementSource.Zeroing));
			else
			{
				var s = state.HardPosition > 0 ? InnerState.GoingDown : InnerState.GoingUp;
				return (false, state.WithState(s), new Movement(state.SoftPosition, state.GetSoft(0), MovementSource.Zeroing));
			}
		}

		public override (bool finished, MockState state) Update(MockState state, DateTimeOffset time, TimeSpan elapsed)
		{
			if (state.HardPosition == 0)
				return (true, state.WithState(InnerState.Zeroed));
			else
			{
				var delta = GetMoveLength(elapsed);
				if (state.HardPosition > 0)
				{
					// From hard 300 at 250 steps per update, the first update leaves 50; the next
					// would reach -200, so the position snaps to 0 and the command finishes
					// Zeroed.
					var newPosition = state.HardPosition - delta;
					return newPosition <= 0
						? (true, state.WithHardPosition(0, InnerState.Zeroed))
						: (false, state.WithHardPosition(newPosition, InnerState.GoingDown));
				}
				else
				{
					var newPosition = state.HardPosition + delta;
					return newPosition >= 0
						? (true, state.WithHardPosition(0, InnerState.Zeroed))
						: (false, state.WithHardPosition(newPosition, InnerState.GoingUp));
				}
			}
		}
	}
}
