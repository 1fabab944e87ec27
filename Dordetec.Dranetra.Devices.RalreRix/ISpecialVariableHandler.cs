/*
 * Handlers that write settings from a device State into a dictionary, and may build a query that
 * restores them from settings.
 */
namespace Dordetec.Dranetra.Devices.RalreRix
{
  using System.Collections.Generic;
  using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;
  using Dordetec.Functional;

  internal interface ISpecialVariableHandler
  {
    void Export(State state, Dictionary<string, string> settings);
    Option<OkQuery> TryGetImportingQuery(IReadOnlyDictionary<string, string> settings);
  }
}
