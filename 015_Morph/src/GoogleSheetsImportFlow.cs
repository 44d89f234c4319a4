/*
 * Runs a Google Sheets import as a Ply task pipeline, with each step written as an F# function
 * object that carries the values it needs. RunImportAsTask starts the pipeline from an
 * ImportRunClosure holding the evaluation context and action. RunImportWithCancellation pairs an
 * ImportFlowStep, which forwards its captured action, token, mode and driver to RunImport, with an
 * ImportDriverDisposer in a try/finally, so the disposer runs whether the step completes or
 * throws. The continuation classes hold awaiters for the driver and for the fetched fields between
 * asynchronous steps. CreateImportResult wraps the imported fields in an already-completed result.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.GoogleApi.Sheets;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class GoogleSheetsImportFlow
{
    /// <summary>
    /// The result carries the action's new fields together with empty string and warning arrays and
    /// a null final argument, wrapped in an already-completed Ply value.
    /// </summary>
    internal static Ply.Ply<ActionResult> CreateImportResult(ImportGoogleSheetsAction action, Field[] fields)
    {
        return new Ply.Ply<ActionResult>(new ActionResult(action.NewFields(fields), System.Array.Empty<string>(), System.Array.Empty<Warning>(), null));
    }

    internal static Ply.Ply<ActionResult> RunImportWithCancellation(ImportGoogleSheetsAction action, CancellationToken cancellationToken, GoogleSheetsImportMode importMode, GoogleSheetsImportDriver driver)
    {
        return Ply.TplPrimitives.tryFinally<ActionResult>(
            new ImportFlowStep(action, cancellationToken, importMode, driver),
            new ImportDriverDisposer(driver));
    }

    internal static Task<ActionResult> RunImportAsTask(EvaluationContext context, ImportGoogleSheetsAction action)
    {
        return Ply.TplPrimitives.runAsTask<ActionResult>(new ImportRunClosure(context, action));
    }

    internal sealed partial class ImportFieldsContinuation : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public ImportGoogleSheetsAction Action;
        public TaskAwaiter<Field[]> FieldsAwaiter;

        internal ImportFieldsContinuation(ImportGoogleSheetsAction action, TaskAwaiter<Field[]> fieldsAwaiter)
        {
            Action = action;
            FieldsAwaiter = fieldsAwaiter;
        }
    }

    internal sealed class ImportFlowStep : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public ImportGoogleSheetsAction Action;
        public CancellationToken CancellationToken;
        public GoogleSheetsImportMode ImportMode;
        public GoogleSheetsImportDriver Driver;

        internal ImportFlowStep(ImportGoogleSheetsAction action, CancellationToken cancellationToken, GoogleSheetsImportMode importMode, GoogleSheetsImportDriver driver)
        {
            Action = action;
            CancellationToken = cancellationToken;
            ImportMode = importMode;
            Driver = driver;
        }

        /// <summary>
        /// The Unit argument is ignored; everything comes from the fields set at construction.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return RunImport(Action, CancellationToken, ImportMode, Driver);
        }
    }

    internal sealed partial class ImportRunClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public EvaluationContext Context;
        public ImportGoogleSheetsAction Action;

        internal ImportRunClosure(EvaluationContext context, ImportGoogleSheetsAction action)
        {
            Context = context;
            Action = action;
        }
    }

    internal sealed partial class ImportDriverDisposer : FSharpFunc<Unit, Unit>
    {
        public GoogleSheetsImportDriver Driver;

        internal ImportDriverDisposer(GoogleSheetsImportDriver driver)
        {
            Driver = driver;
        }
    }

    internal sealed partial class ImportDriverContinuation : FSharpFunc<Unit, Ply.Ply<ActionResult>>
    {
        public ImportGoogleSheetsAction Action;
        public CancellationToken CancellationToken;
        public GoogleSheetsImportMode ImportMode;
        public TaskAwaiter<GoogleSheetsImportDriver> DriverAwaiter;

        internal ImportDriverContinuation(ImportGoogleSheetsAction action, CancellationToken cancellationToken, GoogleSheetsImportMode importMode, TaskAwaiter<GoogleSheetsImportDriver> driverAwaiter)
        {
            Action = action;
            CancellationToken = cancellationToken;
            ImportMode = importMode;
            DriverAwaiter = driverAwaiter;
        }
    }
}
