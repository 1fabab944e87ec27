/*
 * Command that sends the zeroing query and expects the device to end at position 0.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Commands
{
  using Dordetec.Dranetra.Devices.RalreRix.Protocol;
  using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
  using Dordetec.Dranetra.Devices.ControlPatterns;

  internal class ZeroCommand : Command<ZeroCommand>
  {
    /// <summary>
    /// Matches the position that CheckState expects after zeroing.
    /// </summary>
    public override int? Target => 0;
    protected override string Name => "Zero";
    public override OkQuery Query => Protocol.Queries.Query.Position.ZeroingQuery;

    public override IOccurrence CheckState(State state)
    {
      if (state.Summary.State.IsMoving())
        return null;
      // Stopping anywhere but 0, say on 3, yields the warning "Zero finished on position 3."
      return state.Summary.Position != 0
               ? new WarningOccurrence($"{Name} finished on position {state.Summary.Position}.")
                 : (IOccurrence) BlankOccurrence.Instance;
    }

    protected override bool AreDetailsConsistent(ZeroCommand other) => true;
  }
}
