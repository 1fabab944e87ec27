/*
 * Moves the mock device toward a soft-position target. Start either finishes at once or picks a
 * direction, and each Update advances the soft position by the steps covered in the elapsed time
 * until the target is reached. Upward travel stops at the soft limit, but nothing here bounds
 * downward travel.
 */
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.Protocol;
using System;

namespace Dordetec.Dranetra.Devices.RalreRix.Mocking
{
	/// <summary>
	/// Command telling the device to go to a certain position.
	/// </summary>
	internal sealed class GoCommand : Command
	{
		private readonly int softTarget;

		public GoCommand(MockConfig config, int softTarget)
			: base(config) => this.softTarget = softTarget;

		public override (bool finished, MockState state, Movement? movement) Start(MockState state, DateTimeOffset time)
		{
			// A target above the soft limit still starts moving up, and the movement records the
			// unclamped target.
			if (softTarget > state.SoftLimit)
			{
				if (state.SoftPosition >= state.SoftLimit)
					return (true, state.WithState(InnerState.Stopped), null);
				else
					return (false, state.WithState(InnerState.GoingUp), new Movement(state.SoftPosition, softTarget, MovementSource.Go));
			}
			else if (state.SoftPosition == softTarget)
				return (true, state.WithState(InnerState.Stopped), null);
			else
			{
				var s = softTarget > state.SoftPosition ? InnerState.GoingUp : InnerState.GoingDown;
				return (false, state.WithState(s), new Movement(state.SoftPosition, softTarget, MovementSource.Go));
			}
		}

		public override (bool finished, MockState state) Update(MockState state, DateTimeOffset time, TimeSpan elapsed)
		{
			var delta = GetMoveLength(elapsed);
			if (state.State == InnerState.GoingDown)
			{
				if (state.SoftPosition <= softTarget)
					return (true, state.WithState(InnerState.Stopped));
				else
				{
					// With 1000 steps per second and 0.25 s elapsed, delta is 250: from 5200
					// toward 5100 the step lands on 4950, so the position snaps to 5100 and stops
					// rather than overshooting.
					var newPosition = state.SoftPosition - delta;
					return newPosition <= softTarget
						? (true, state.WithSoftPosition(softTarget, InnerState.Stopped))
						: (false, state.WithSoftPosition(newPosition));
				}
			}
			else
			{
				// The limit is reread on every update, so a target of 16000 with a limit of 15000
				// ends stopped at 15000.
				var target = Math.Min(softTarget, state.SoftLimit);
				if (state.SoftPosition >= target)
					return (true, state.WithState(InnerState.Stopped));
				else
				{
					var newPosition = state.SoftPosition + delta;
					return newPosition >= target
						? (true, state.WithSoftPosition(target, InnerState.Stopped))
						: (false, state.WithSoftPosition(newPosition));
				}
			}
		}

		public override String ToString() => $"Move to soft {softTarget}";
	}
}
