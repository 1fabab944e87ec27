/*
 * Occurrence carrying a text message; commands return it when motion ends off target.
 */
namespace Dordetec.Dranetra.Devices.RalreRix
{
  using Dordetec.Dranetra.Devices.ControlPatterns;

  public class WarningOccurrence:IOccurrence
  {
    public string Message { get; }

    public WarningOccurrence(string message)
    {
      Message = message;
    }
  }
}
