/*
 * Device variable that refreshes itself asynchronously, formats its value, builds an import setter
 * from text and reports whether it belongs in the summary.
 */
namespace Dordetec.Dranetra.Devices.RalreRix
{
  using System.Threading;
  using System.Threading.Tasks;
  using Data;

  internal interface IVariable: IFocuserVariable
  {
    bool InSummary { get; }
    Task UpdateItselfAsync(bool refresh, CancellationToken token);
    string Name { get; }
    ImportPack GetImportingSetter(string value);
    string GetFormattedValue();
  }
}
