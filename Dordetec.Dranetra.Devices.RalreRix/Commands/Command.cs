/*
 * Base for device commands: each one supplies the query to send, decides from a device State
 * whether it has finished, and can be compared with another command for consistency.
 */
namespace Dordetec.Dranetra.Devices.RalreRix.Commands
{
  using System;
  using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
  using Dordetec.Dranetra.Devices.ControlPatterns;

  internal abstract class Command
  {
    protected abstract string Name { get; }
    public sealed override string ToString() => Name;
    public abstract OkQuery Query { get; }

    public abstract IOccurrence CheckState(State state);
    public abstract bool IsConsistent(Command other);
    public abstract int? Target { get; }
  }

  internal abstract class Command<T> : Command where T : Command<T>
  {
    protected abstract bool AreDetailsConsistent(T other);

    protected Command()
    {
      // Requires each concrete class to pass itself as T, so that IsConsistent only matches
      // commands of the same class.
      if (GetType() != typeof(T))
        throw new ArgumentException($"CRTP violation on {GetType()}.");
    }

    public sealed override bool IsConsistent(Command other) => other is T specific && AreDetailsConsistent(specific);
  }
}
