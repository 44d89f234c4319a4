/*
 * Runs a Microsoft Dataverse import action as a Task by wrapping F#-style closures in Ply task
 * primitives. ExecuteAsync hands a DataverseImportFunc to runAsTask. When that closure is invoked,
 * it reads the context's cancellation token, resolves the Dataverse connector for the action and
 * builds a driver. It then runs DataverseImportStep inside tryFinally, with a DriverDisposer as
 * the finally handler. The step and the disposer share the one driver instance, so each import
 * gets its own driver. BuildImportResult turns the imported fields into an ActionResult.
 */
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

[CompilationMapping(SourceConstructFlags.Module)]
internal static partial class DataverseImportActions
{
    internal static Task<Types.ActionResult> ExecuteAsync(EvaluationContext context, ImportMicrosoftDataverseAction action)
    {
      // The work is held in a closure, so the connector is not resolved until runAsTask invokes
      // it.
      return TplPrimitives.runAsTask<Types.ActionResult>(new DataverseImportFunc(context, action));
    }

    /// <summary>
    /// Only the ImportEntity, ImportEntities and ImportEntityAttributes command types pass the
    /// imported fields through the action's NewFields. Any other command type returns them
    /// unchanged. The result always carries empty string and warning arrays and a null last item.
    /// </summary>
    internal static Ply<Types.ActionResult> BuildImportResult(ImportMicrosoftDataverseAction action, Field[] importedFields)  {
      // NewFields is reached through the ActionBase view of the action, so the cast comes first.
      var actionBase = (ActionBase)action;
      Field[] fields;
      if (action.CommandType == Morph.CSContracts.ImportMicrosoftDataverseCommandType.ImportEntity)
      {
        fields = actionBase.NewFields(importedFields);
      }
      else if (action.CommandType == Morph.CSContracts.ImportMicrosoftDataverseCommandType.ImportEntities)
      {
        fields = actionBase.NewFields(importedFields);
      }
      else if (action.CommandType == Morph.CSContracts.ImportMicrosoftDataverseCommandType.ImportEntityAttributes)
      {
        fields = actionBase.NewFields(importedFields);
      }
      else
      {
        // Every other command type hands back the same importedFields array, not a copy built by
        // NewFields.
        fields = importedFields;
      }
      return new Ply<Types.ActionResult>(new Types.ActionResult(
                fields,
                new String[] { },
                new Warning[] { },
                null));
    }

    /// <summary>
    /// Serves as the try body given to tryFinally. It captures the action, the token and the driver
    /// at construction, so it can run later with no other arguments.
    /// </summary>
    [Serializable]
    internal sealed class DataverseImportStep : FSharpFunc<Unit, Ply<Types.ActionResult>>
    {
        public ImportMicrosoftDataverseAction ImportAction;
        public CancellationToken CancelToken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public MicrosoftDataverseDriver Driver;

        [DebuggerNonUserCode]
        internal DataverseImportStep(ImportMicrosoftDataverseAction importAction, CancellationToken cancelToken, MicrosoftDataverseDriver driver)
        {
            ImportAction = importAction;
            CancelToken = cancelToken;
            Driver = driver;
        }

        public override Ply<Types.ActionResult> Invoke(Unit unit)
        {
            // The unit argument carries nothing. The captured fields are forwarded to RunImport.
            return RunImport(ImportAction, CancelToken, Driver);
        }
    }

    [Serializable]
    internal sealed class DataverseImportFunc : FSharpFunc<Unit, Ply<Types.ActionResult>>
    {
        public EvaluationContext Context;
        public ImportMicrosoftDataverseAction ImportAction;

        [DebuggerNonUserCode]
        internal DataverseImportFunc(EvaluationContext context, ImportMicrosoftDataverseAction importAction)
        {
            Context = context;
            ImportAction = importAction;
        }

        public override Ply<Types.ActionResult> Invoke(Unit unit)
        {
            var cancellationToken = Context.CancellationToken;
            // If RequireConnector throws, no driver exists yet and tryFinally is never reached, so
            // no finally handler is set up.
            var connector = Context.RequireConnector<MicrosoftDataverseDataConnector>(ImportAction);
            var driver = new MicrosoftDataverseDriver(connector);
            // The same driver object goes to both the step and the disposer. The finally handler
            // therefore acts on the driver the import used, after the step completes or fails.
            return TplPrimitives.tryFinally<Types.ActionResult>(
                new DataverseImportStep(ImportAction, cancellationToken, driver),
                new DriverDisposer(driver));
        }
    }

    [Serializable]
    internal sealed partial class DriverDisposer : FSharpFunc<Unit, Unit>
    {
        /// <summary>
        /// Holds the driver shared with DataverseImportStep, captured when DataverseImportFunc
        /// builds both closures.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public MicrosoftDataverseDriver Driver;

        [DebuggerNonUserCode]
        internal DriverDisposer(MicrosoftDataverseDriver driver)
        {
            Driver = driver;
        }
    }

    [Serializable]
    internal sealed partial class DataverseFieldsContinuation : FSharpFunc<Unit, Ply<Types.ActionResult>>
    {
        /// <summary>
        /// Pairs the import action with an awaiter over a pending Field[] task, so the fields, once
        /// they arrive, can be matched to the action they belong to.
        /// </summary>
        public ImportMicrosoftDataverseAction ImportAction;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Field[]> FieldsAwaiter;

        [DebuggerNonUserCode]
        internal DataverseFieldsContinuation(ImportMicrosoftDataverseAction importAction, TaskAwaiter<Field[]> fieldsAwaiter)
        {
            ImportAction = importAction;
            FieldsAwaiter = fieldsAwaiter;
        }
    }
}
