// The Invoke body of the closure declared in ImportODataActions.cs.
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.OData;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using System;
using System.Threading.Tasks;

static partial class ImportODataActions
{
    /// <summary>
    /// Runs the action's command with the driver (each command type its own import) and builds the
    /// result from the fields it gives.
    /// </summary>
    internal static Ply.Ply<ActionResult> ExecuteWithDriver(ImportODataAction action, System.Threading.CancellationToken token, ODataDriver driver) {
      Task<Field[]> import;
      switch (action.CommandType) {
        case ImportODataCommandType.ImportEntities:
          import = driver.ImportEntities(action.ImportEntities, token);
          break;
        case ImportODataCommandType.ImportEntity:
          import = driver.ImportEntity(action.ImportEntity, token);
          break;
        case ImportODataCommandType.ImportEntityAttributes:
          import = driver.ImportEntityAttributes(action.ImportEntityAttributes, token);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
      System.Runtime.CompilerServices.TaskAwaiter<Field[]> awaiter = import.GetAwaiter();
      return TplPrimitives.Binder<ActionResult>.Await<System.Runtime.CompilerServices.TaskAwaiter<Field[]>, Field[]>(ref awaiter, new AwaitFieldsContinuation(action, awaiter));
    }

    partial class AwaitFieldsContinuation
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unitVar) {
          return BuildActionResult(Action, Awaiter.GetResult());
        }
    }

    partial class DriverDisposer
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unitVar) {
          if (Driver != null)
            Driver.Dispose();
          return null;
        }
    }
}
