// The Invoke body of the closure declared in DataverseImportActions.cs.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.MicrosoftDataverse;
using Morph.Engine;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using Types = Morph.Engine.Types;

static partial class DataverseImportActions
{
    /// <summary>
    /// Runs the action's command with the driver (each command type its own import) and builds the
    /// result from the fields it gives.
    /// </summary>
    internal static Ply<Types.ActionResult> RunImport(ImportMicrosoftDataverseAction action, CancellationToken token, MicrosoftDataverseDriver driver)
    {
        Task<Field[]> import;
        switch (action.CommandType)
        {
            case Morph.CSContracts.ImportMicrosoftDataverseCommandType.ImportEntities:
                import = driver.ImportEntities(action.ImportEntities, token);
                break;
            case Morph.CSContracts.ImportMicrosoftDataverseCommandType.ImportEntity:
                import = driver.ImportEntity(action.ImportEntity, token);
                break;
            case Morph.CSContracts.ImportMicrosoftDataverseCommandType.ImportEntityAttributes:
                import = driver.ImportEntityAttributes(action.ImportEntityAttributes, token);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        TaskAwaiter<Field[]> awaiter = import.GetAwaiter();
        return TplPrimitives.Binder<Types.ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new DataverseFieldsContinuation(action, awaiter));
    }

    partial class DataverseFieldsContinuation
    {
        public override Ply<Types.ActionResult> Invoke(Unit unit)
        {
            return BuildImportResult(ImportAction, FieldsAwaiter.GetResult());
        }
    }

    partial class DriverDisposer
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unitVar)
        {
            if (Driver != null)
                Driver.Dispose();
            return null;
        }
    }
}
