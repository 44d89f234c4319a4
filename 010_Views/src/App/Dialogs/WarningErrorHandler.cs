/*
 * Creates warning records from runtime events cast to Warning; any event that is not a Warning
 * reaches the record as null.
 */
using Morph.CSContracts.Errors;

namespace App.Dialogs
{
  internal sealed class WarningErrorHandler : ErrorHandlerBase
  {
    protected override ErrorRecord CreateRecord(RuntimeEvent runtimeEvent, ErrorSource source, Morph.CSContracts.Project project, string context)
    {
      return (ErrorRecord) new WarningRecord(runtimeEvent as Warning, source, project, context);
    }
  }
}
