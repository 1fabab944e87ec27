/*
 * Command that drives the device to an absolute step position and checks where it came to rest.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Commands
{
  using Dordetec.Dranetra.Devices.RalreRix.Protocol;
  using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
  using Dordetec.Dranetra.Devices.ControlPatterns;

  internal class MoveCommand : Command<MoveCommand>
  {
    private readonly int steps;

    public override int? Target => steps;
    public MoveCommand(int steps) => this.steps = steps;

    /// <summary>
    /// Two moves are consistent only when they target the same step count.
    /// </summary>
    protected override bool AreDetailsConsistent(MoveCommand other) => steps == other.steps;
    protected override string Name => $"Move {steps}";
    public override OkQuery Query => Protocol.Queries.Query.Position.GetGoQuery(steps);

    public override IOccurrence CheckState(State state)
    {
      // Null means the outcome is not decided yet, because the device is still moving.
      if (state.Summary.State.IsMoving())
        return null;
      // For example, Move 500 ending on 498 gives a warning, while ending on 500 gives the blank
      // occurrence.
      return state.Summary.Position != steps
               ? new WarningOccurrence($"Move to {steps} finished on {state.Summary.Position}.")
                 : (IOccurrence) BlankOccurrence.Instance;
    }
  }
}
