/*
 * Command that halts motion; it has no target and counts as finished once the device stops moving.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Commands
{
  using Dordetec.Dranetra.Devices.RalreRix.Protocol;
  using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
  using Dordetec.Dranetra.Devices.ControlPatterns;

  internal class StopCommand : Command<StopCommand>
  {
    public override int? Target => null;
    /// <summary>
    /// Any two stops are consistent, since they carry no details.
    /// </summary>
    protected override bool AreDetailsConsistent(StopCommand other) => true;
    protected override string Name => "Stop";
    public override OkQuery Query => Protocol.Queries.Query.Position.StopQuery;

    public override IOccurrence CheckState(State state) =>
      state.Summary.State.IsMoving() ? null : (IOccurrence) BlankOccurrence.Instance;
  }
}
