/*
 * Imports Pipedrive entities as fields. Run wraps a result built from fields it is handed in a Ply
 * and does not contact Pipedrive. Execute resolves the connector, fetches the record count and
 * then loads the fields in batches of the action's size. Both build the result the same way, with
 * no messages or warnings.
 */
using System;
using System.Threading.Tasks;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.FSContracts;

using Morph.DataDrivers.Pipedrive;

namespace Morph.Engine
{
  internal static class Pipedrive
  {
    ////////////////////// Execution
    internal static Ply.Ply<Types.ActionResult> Run(ImportPipedriveAction action, Field[] fields)
    {
      return new Ply.Ply<Types.ActionResult>(new Types.ActionResult(action.NewFields(fields), new string[0], new Warning[0], null));
    }

    internal static async Task<Types.ActionResult> Execute(EvaluationContext context, ImportPipedriveAction action)
    {
      var project = context.Project;
      var token = context.CancellationToken;
      var dataConnectors = context.DataConnectors;
      var cd = action.DataConnectorDefinition.GetDataConnector<PipedriveDataConnector>(dataConnectors, project.DataConnectors, action.Module.Parameters);

      //get the deal option
      PipedriveImportDealsOption? dealsOption;
      // Only the Deals entity carries an import option; every other entity passes null to the
      // driver.
      switch (action.Entity)
      {
        case PipedriveEntity.Deals:
          dealsOption = action.ImportDealsOption;
          break;
        default:
          dealsOption = null;
          break;
      }

      var disposable = new PipedriveDriver(cd);
      // The finally block disposes the driver whether the fetch succeeds, throws or is cancelled.
      try
      {
        long? count = await disposable.GetCountAsync(action.Entity, dealsOption);
        // A null count is passed as 0.
        Field[] fields = await disposable.GetFieldsAsync(action.Entity, dealsOption, count ?? 0L, action.BatchSize, token);

        return new Types.ActionResult(action.NewFields(fields), new string[0], new Warning[0], null);
      }
      finally
      {
        ((IDisposable)disposable).Dispose();
      }
    }
  }
}
