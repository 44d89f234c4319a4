/*
 * Turns OLE Automation date serials into calendar table cells, starts Salesforce import, export
 * and command actions as tasks, and hashes and compares run-session commands. CalendarRowFiller is
 * called once per date serial and appends one cell to each mapped column's builder, so the
 * builders grow in step row by row. Each Salesforce entry point hands a closure to runAsTask. When
 * invoked, the closure resolves the connector from the evaluation context and builds a driver. It
 * then passes tryFinally a continuation and a cleanup function that both hold that same driver.
 * The command comparer functions fold or test fields in a fixed order, so reordering them changes
 * the hash values.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Engine;

internal static class CalendarFunctions
{
    /// <summary>
    /// Callable object that takes one date serial and writes that date's calendar attributes into
    /// the builders listed in ColumnMappings, one cell per mapping in array order. Its only effect
    /// is on those builders; the Unit result carries nothing.
    /// </summary>
    internal sealed class CalendarRowFiller : global::Microsoft.FSharp.Core.FSharpFunc<decimal, global::Microsoft.FSharp.Core.Unit>
    {
        /// <summary>
        /// Pairs of column kind and the builder collecting that column; if the same builder appears
        /// twice it receives one cell per occurrence on each call.
        /// </summary>
        public System.Tuple<global::Morph.CSContracts.CalendarColumn, global::Morph.FSContracts.ColumnBuilder>[] ColumnMappings;
        /// <summary>
        /// Pattern passed to funFormat for DateText columns only; every other column kind ignores
        /// it.
        /// </summary>
        public string DateFormat;

        internal CalendarRowFiller(System.Tuple<global::Morph.CSContracts.CalendarColumn, global::Morph.FSContracts.ColumnBuilder>[] columnMappings, string dateFormat)
        {
            ColumnMappings = columnMappings;
            DateFormat = dateFormat;
        }

        /// <summary>
        /// Converts the serial once, then walks every mapping and picks the cell by column kind.
        /// Example: serial 45000 is 15 March 2023, a Wednesday. With mappings [Year, DayOfWeek,
        /// DayName, IsWeekend], the builders receive 2023, 4, Wednesday and false.
        /// </summary>
        public override global::Microsoft.FSharp.Core.Unit Invoke(decimal dateSerial)
        {
            // FromOADate takes a double, so the decimal is narrowed first. A fractional serial
            // such as 45000.5 keeps its time of day in dateT, but the Year, Month and Day cells
            // read only the date. Serials outside the range FromOADate accepts throw
            // ArgumentException before any builder is touched.
            DateTime dateT = System.Convert.ToDateTime(System.DateTime.FromOADate(System.Convert.ToDouble(dateSerial)));
            // A null mapping array throws ArgumentNullException here, after the date conversion
            // and before any cell is added; an empty array adds nothing and returns at once.
            int length =
                ColumnMappings == null
                ? throw new System.ArgumentNullException(StringLookup.LookupString(-1667703484))
                : ColumnMappings.Length;
            for (int i = 0; i <= length - 1; i = i + 1)
            {
                Tuple<global::Morph.CSContracts.CalendarColumn, global::Morph.FSContracts.ColumnBuilder> mapping = ColumnMappings[i];
                global::Morph.CSContracts.CalendarColumn column = mapping.Item1;
                global::Morph.FSContracts.ColumnBuilder builder = mapping.Item2;
                global::Morph.FSContracts.Cell cell;
                // Column kinds are tested in a fixed if-else chain, so exactly one branch yields
                // the cell for the current mapping.
                if (column == global::Morph.CSContracts.CalendarColumn.DateKey)
                {
                    // DateKey stores the incoming serial unchanged, including any fractional part,
                    // so the key matches exactly what the caller passed in.
                    cell = global::Morph.FSContracts.Cell.NewNumber(dateSerial);
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.DateText)
                {
                    // DateText formats from the original serial rather than from dateT, with
                    // DateFormat as the pattern.
                    cell = global::Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsDateTime.funFormat(global::Morph.FSContracts.Cell.NewNumber(dateSerial), global::Morph.FSContracts.Cell.NewText(DateFormat));
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.Year)
                {
                    cell = global::Morph.FSContracts.Cell.NewNumber(System.Convert.ToDecimal(dateT.Year));
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.Month)
                {
                    cell = global::Morph.FSContracts.Cell.NewNumber(System.Convert.ToDecimal(dateT.Month));
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.Quarter)
                {
                    // Quarter is a text cell produced by DateTime.ToString with a looked-up format
                    // string, unlike the numeric Year, Month and Day cells.
                    cell = global::Morph.FSContracts.Cell.NewText(dateT.ToString(StringLookup.LookupString(-1667709712)));
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.Day)
                {
                    cell = global::Morph.FSContracts.Cell.NewNumber(System.Convert.ToDecimal(dateT.Day));
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.DayOfWeek)
                {
                    DayOfWeek dayOfWeek = dateT.DayOfWeek;
                    // The DayOfWeek enum numbers Sunday 0 through Saturday 6; adding 1 shifts this
                    // to 1..7, so Sunday becomes 1, Wednesday 4 and Saturday 7.
                    decimal dayOfWeek2 = System.Convert.ToDecimal((int)dayOfWeek);
                    cell = global::Morph.FSContracts.Cell.NewNumber(1m + dayOfWeek2);
                }
                else if (column == global::Morph.CSContracts.CalendarColumn.DayName)
                {
                    DayOfWeek dayOfWeek3 = dateT.DayOfWeek;
                    // Enum ToString returns the member name, such as Wednesday, and does not
                    // depend on the current culture.
                    cell = global::Morph.FSContracts.Cell.NewText(dayOfWeek3.ToString());
                }
                else
                {
                    // IsWeekend is true only for Saturday and Sunday. Any column kind not handled
                    // above reaches Helper.systemfail with a looked-up message, and that call is
                    // evaluated only on this branch.
                    cell =
                        column == global::Morph.CSContracts.CalendarColumn.IsWeekend
                        ? global::Morph.FSContracts.Cell.NewBoolean(dateT.DayOfWeek.Equals(DayOfWeek.Saturday) || dateT.DayOfWeek.Equals(DayOfWeek.Sunday))
                        : global::Morph.FSContracts.Helper.systemfail<global::Morph.FSContracts.Cell>(StringLookup.LookupString(-1667709698));
                }
                // Adding exactly once per mapping keeps each builder's count equal to the number
                // of serials processed, as long as no step above throws.
                builder.Add(cell);
            }
            // F# unit is represented as null in C#, so returning null satisfies the Unit result
            // type.
            return null;
        }
    }

    /// <summary>
    /// Function object that widens an int to decimal wherever an F# int -&gt; decimal function is
    /// expected; the conversion is exact for every int value.
    /// </summary>
    internal sealed class IntToDecimalConverter : global::Microsoft.FSharp.Core.FSharpFunc<int, decimal>
    {
        internal IntToDecimalConverter()
        {
        }

        /// <summary>
        /// Shared instance; the class holds no state, so one object can serve all callers.
        /// </summary>
        internal static readonly IntToDecimalConverter Instance = new IntToDecimalConverter();

        public override decimal Invoke(int value)
        {
            return System.Convert.ToDecimal(value);
        }
    }
}

internal static partial class SalesforceActions
{
    /// <summary>
    /// Wraps a finished ActionResult in a Ply. The fields come from action.NewFields, both message
    /// arrays are empty, and the last argument is null.
    /// </summary>
    internal static Ply.Ply<global::Morph.Engine.Types.ActionResult> CreateImportResult(global::Morph.CSContracts.Actions.ImportSalesforceAction action, global::Morph.FSContracts.Field[] fields)
    {
        return new Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(action.NewFields(fields), System.Array.Empty<string>(), System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    /// <summary>
    /// Starts nothing itself: runAsTask invokes ImportSalesforceClosure, which does the work and
    /// whose Ply result is exposed as a Task.
    /// </summary>
    internal static System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunImportAsync(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ImportSalesforceAction action)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new ImportSalesforceClosure(context, action));
    }

    /// <summary>
    /// Builds the result from a completed command. The dataset's fields and the command's Warnings
    /// strings are passed through, with an empty Warning array and null as the last argument.
    /// </summary>
    internal static Ply.Ply<global::Morph.Engine.Types.ActionResult> ToActionResult(global::Morph.DataDrivers.Integrators.CommandResult result)
    {
        string[] warnings = result.Warnings;
        return new Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(result.Dataset.Fields, warnings, System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    /// <summary>
    /// Same pattern as RunImportAsync, with ExportSalesforceClosure as the deferred body.
    /// </summary>
    internal static System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunExportAsync(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ExportSalesforceAction action)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new ExportSalesforceClosure(context, action));
    }

    /// <summary>
    /// Same construction as ToActionResult: dataset fields plus the command's Warnings strings, an
    /// empty Warning array and null.
    /// </summary>
    internal static Ply.Ply<global::Morph.Engine.Types.ActionResult> CreateExportResult(global::Morph.DataDrivers.Integrators.CommandResult result)
    {
        string[] warnings = result.Warnings;
        return new Ply.Ply<global::Morph.Engine.Types.ActionResult>(new global::Morph.Engine.Types.ActionResult(result.Dataset.Fields, warnings, System.Array.Empty<global::Morph.CSContracts.Errors.Warning>(), null));
    }

    /// <summary>
    /// Same pattern as the import and export entry points, with SalesforceCommandClosure as the
    /// deferred body.
    /// </summary>
    internal static System.Threading.Tasks.Task<global::Morph.Engine.Types.ActionResult> RunCommandAsync(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.SalesforceCommandAction action)
    {
        return global::Ply.TplPrimitives.runAsTask<global::Morph.Engine.Types.ActionResult>(new SalesforceCommandClosure(context, action));
    }

    /// <summary>
    /// Entry function for an export; runAsTask calls Invoke with unit to begin the work.
    /// </summary>
    internal sealed class ExportSalesforceClosure : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        internal ExportSalesforceClosure(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ExportSalesforceAction action)
        {
            this.Context = context;
            this.Action = action;
        }

        public global::Morph.Engine.EvaluationContext Context;

        public global::Morph.CSContracts.Actions.ExportSalesforceAction Action;

        public override Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            // The token is read once, when the action starts, and copied into the continuation by
            // value.
            System.Threading.CancellationToken cancellationToken = this.Context.CancellationToken;
            // Casting the action to IActionWithDataConnector lets the context resolve the
            // Salesforce connector the action refers to; an action type that does not implement
            // the interface makes the cast throw InvalidCastException.
            global::Morph.CSContracts.DataConnectors.SalesforceDataConnector connector = this.Context.RequireConnector<global::Morph.CSContracts.DataConnectors.SalesforceDataConnector>((global::Morph.CSContracts.Actions.IActionWithDataConnector<global::Morph.CSContracts.DataConnectors.SalesforceDataConnector>)this.Action);
            // A new driver is created on every invocation and shared by the continuation and the
            // cleanup function below.
            global::Morph.DataDrivers.Salesforce.SalesforceDriver driver = new global::Morph.DataDrivers.Salesforce.SalesforceDriver(connector);
            // tryFinally runs the continuation and then the cleanup function whether the
            // continuation completes or fails, so cleanup receives this driver after the export
            // ends either way.
            return global::Ply.TplPrimitives.tryFinally<global::Morph.Engine.Types.ActionResult>(new ExportSalesforceContinuation(this.Context, this.Action, cancellationToken, driver), new ExportDriverDisposer(driver));
        }
    }

    internal sealed partial class ImportFieldsAwaiterState : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Keeps the import action together with the awaiter of a pending field array, so a later
        /// step can resume with both once the fields are ready.
        /// </summary>
        internal ImportFieldsAwaiterState(global::Morph.CSContracts.Actions.ImportSalesforceAction action, TaskAwaiter<global::Morph.FSContracts.Field[]> fieldsAwaiter)
        {
            this.Action = action;
            this.FieldsAwaiter = fieldsAwaiter;
        }

        public global::Morph.CSContracts.Actions.ImportSalesforceAction Action;
        public TaskAwaiter<global::Morph.FSContracts.Field[]> FieldsAwaiter;
    }

    /// <summary>
    /// Body run inside tryFinally for a command action; it forwards the captured context, action,
    /// token and driver to RunCommandWithDriver.
    /// </summary>
    internal sealed class SalesforceCommandContinuation : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        internal SalesforceCommandContinuation(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.SalesforceCommandAction action, CancellationToken cancellationToken, global::Morph.DataDrivers.Salesforce.SalesforceDriver driver)
        {
            this.Context = context;
            this.Action = action;
            this.CancellationToken = cancellationToken;
            this.Driver = driver;
        }

        public global::Morph.Engine.EvaluationContext Context;
        public global::Morph.CSContracts.Actions.SalesforceCommandAction Action;
        public CancellationToken CancellationToken;
        public global::Morph.DataDrivers.Salesforce.SalesforceDriver Driver;

        public override Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            return SalesforceActions.RunCommandWithDriver(this.Context, this.Action, this.CancellationToken, this.Driver);
        }
    }

    /// <summary>
    /// Entry function for an import. It follows the same steps as ExportSalesforceClosure but uses
    /// the import continuation and cleanup function.
    /// </summary>
    internal sealed class ImportSalesforceClosure : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        internal ImportSalesforceClosure(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ImportSalesforceAction action)
        {
            this.Context = context;
            this.Action = action;
        }

        public global::Morph.Engine.EvaluationContext Context;
        public global::Morph.CSContracts.Actions.ImportSalesforceAction Action;

        public override Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            System.Threading.CancellationToken cancellationToken = this.Context.CancellationToken;
            global::Morph.CSContracts.DataConnectors.SalesforceDataConnector connector = this.Context.RequireConnector<global::Morph.CSContracts.DataConnectors.SalesforceDataConnector>((global::Morph.CSContracts.Actions.IActionWithDataConnector<global::Morph.CSContracts.DataConnectors.SalesforceDataConnector>)this.Action);
            global::Morph.DataDrivers.Salesforce.SalesforceDriver driver = new global::Morph.DataDrivers.Salesforce.SalesforceDriver(connector);
            // ImportDriverDisposer receives the same driver instance that the continuation uses.
            return global::Ply.TplPrimitives.tryFinally<global::Morph.Engine.Types.ActionResult>(new ImportSalesforceContinuation(this.Context, this.Action, cancellationToken, driver), new ImportDriverDisposer(driver));
        }
    }

    /// <summary>
    /// Entry function for a command action; the same connector-driver-tryFinally steps as the
    /// import and export closures.
    /// </summary>
    internal sealed class SalesforceCommandClosure : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        internal SalesforceCommandClosure(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.SalesforceCommandAction action)
        {
            this.Context = context;
            this.Action = action;
        }

        public global::Morph.Engine.EvaluationContext Context;

        public global::Morph.CSContracts.Actions.SalesforceCommandAction Action;

        public override Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            System.Threading.CancellationToken cancellationToken = this.Context.CancellationToken;
            global::Morph.CSContracts.DataConnectors.SalesforceDataConnector connector = this.Context.RequireConnector<global::Morph.CSContracts.DataConnectors.SalesforceDataConnector>((global::Morph.CSContracts.Actions.IActionWithDataConnector<global::Morph.CSContracts.DataConnectors.SalesforceDataConnector>)this.Action);
            global::Morph.DataDrivers.Salesforce.SalesforceDriver driver = new global::Morph.DataDrivers.Salesforce.SalesforceDriver(connector);
            return global::Ply.TplPrimitives.tryFinally<global::Morph.Engine.Types.ActionResult>(new SalesforceCommandContinuation(this.Context, this.Action, cancellationToken, driver), new SalesforceCommandDisposer(driver));
        }
    }

    internal sealed partial class CommandResultAwaiterState : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Holds the awaiter of a pending CommandResult so a later step can read the completed
        /// result.
        /// </summary>
        internal CommandResultAwaiterState(TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awaiter)
        {
            this.Awaiter = awaiter;
        }

        public TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> Awaiter;
    }

    internal sealed partial class SalesforceCommandDisposer : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
    {
        /// <summary>
        /// Cleanup function for the command path, holding the driver built in
        /// SalesforceCommandClosure.
        /// </summary>
        internal SalesforceCommandDisposer(global::Morph.DataDrivers.Salesforce.SalesforceDriver driver)
        {
            this.Driver = driver;
        }

        public global::Morph.DataDrivers.Salesforce.SalesforceDriver Driver;
    }

    /// <summary>
    /// Body run inside tryFinally for an import; it forwards its captured values to
    /// RunImportWithDriver.
    /// </summary>
    internal sealed class ImportSalesforceContinuation : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        internal ImportSalesforceContinuation(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ImportSalesforceAction action, CancellationToken cancellationToken, global::Morph.DataDrivers.Salesforce.SalesforceDriver driver)
        {
            this.Context = context;
            this.Action = action;
            this.CancellationToken = cancellationToken;
            this.Driver = driver;
        }

        public global::Morph.Engine.EvaluationContext Context;
        public global::Morph.CSContracts.Actions.ImportSalesforceAction Action;
        public CancellationToken CancellationToken;
        public global::Morph.DataDrivers.Salesforce.SalesforceDriver Driver;

        public override Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            return SalesforceActions.RunImportWithDriver(this.Context, this.Action, this.CancellationToken, this.Driver);
        }
    }

    internal sealed partial class ImportCommandResultAwaiterState : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        /// <summary>
        /// Holds the awaiter of the CommandResult that an import is waiting on.
        /// </summary>
        internal ImportCommandResultAwaiterState(TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> awaiter)
        {
            this.Awaiter = awaiter;
        }

        public TaskAwaiter<global::Morph.DataDrivers.Integrators.CommandResult> Awaiter;
    }

    internal sealed partial class ImportDriverDisposer : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
    {
        /// <summary>
        /// Cleanup function for the import path, holding the driver built in
        /// ImportSalesforceClosure.
        /// </summary>
        internal ImportDriverDisposer(global::Morph.DataDrivers.Salesforce.SalesforceDriver driver)
        {
            this.Driver = driver;
        }

        public global::Morph.DataDrivers.Salesforce.SalesforceDriver Driver;
    }

    /// <summary>
    /// Body run inside tryFinally for an export; it forwards its captured values to
    /// RunExportWithDriver.
    /// </summary>
    internal sealed class ExportSalesforceContinuation : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<global::Morph.Engine.Types.ActionResult>>
    {
        internal ExportSalesforceContinuation(global::Morph.Engine.EvaluationContext context, global::Morph.CSContracts.Actions.ExportSalesforceAction action, CancellationToken cancellationToken, global::Morph.DataDrivers.Salesforce.SalesforceDriver driver)
        {
            this.Context = context;
            this.Action = action;
            this.CancellationToken = cancellationToken;
            this.Driver = driver;
        }

        public global::Morph.Engine.EvaluationContext Context;
        public global::Morph.CSContracts.Actions.ExportSalesforceAction Action;
        public CancellationToken CancellationToken;
        public global::Morph.DataDrivers.Salesforce.SalesforceDriver Driver;

        public override Ply.Ply<global::Morph.Engine.Types.ActionResult> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            return SalesforceActions.RunExportWithDriver(this.Context, this.Action, this.CancellationToken, this.Driver);
        }
    }

    internal sealed partial class ExportDriverDisposer : global::Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
    {
        /// <summary>
        /// Cleanup function for the export path, holding the driver built in
        /// ExportSalesforceClosure.
        /// </summary>
        internal ExportDriverDisposer(global::Morph.DataDrivers.Salesforce.SalesforceDriver driver)
        {
            this.Driver = driver;
        }

        public global::Morph.DataDrivers.Salesforce.SalesforceDriver Driver;
    }
}

/// <summary>
/// Hashing and equality helpers for CreateRunSessionCommand; each takes a trailing Unit argument
/// that the body does not read.
/// </summary>
internal static class RunSessionCommandComparer
{
    /// <summary>
    /// 24 times 24 hours is 576 hours, which is 24 days.
    /// </summary>
    internal static readonly TimeSpan ExpiryWindow = TimeSpan.FromHours(24d * 24d);

    internal static int Sequence;

    /// <summary>
    /// Folds each field's hash into an accumulator that starts at 0, in the listed order. Fields of
    /// generic or reference shape go through GenericHashWithComparerIntrinsic, and the rest through
    /// their own GetHashCode(comparer). Adding, removing or reordering a line changes every
    /// resulting hash.
    /// </summary>
    internal static int ComputeCommandHash(IEqualityComparer comparer, CreateRunSessionCommand command, Unit unit)
    {
        int hash = 0;
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.Cancellation));
        hash = CombineHash(hash, command.Progress.GetHashCode(comparer));
        hash = CombineHash(hash, command.Upload.GetHashCode(comparer));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.Parameters));
        hash = CombineHash(hash, command.ExpectedOutcome.GetHashCode(comparer));
        hash = CombineHash(hash, command.SessionMode.GetHashCode(comparer));
        hash = CombineHash(hash, command.Limit.GetHashCode(comparer));
        hash = CombineHash(hash, command.CacheSetting.GetHashCode(comparer));
        hash = CombineHash(hash, command.LinkType.GetHashCode(comparer));
        hash = CombineHash(hash, command.RunExecutionMode.GetHashCode(comparer));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.InputDataReader));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.CertificateValidator));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.StateProvider));
        hash = CombineHash(hash, command.Client.GetHashCode(comparer));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.TypeMap));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.SharedConnectorSet));
        hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, command.BoundModel));
        return hash;
    }

    /// <summary>
    /// Mixes the running hash with the next part: the old hash shifted left 6 and right 2 is added
    /// to the part and a fixed constant. Example: hash 0 and part 5 give -1640531527 + 5 =
    /// -1640531522.
    /// </summary>
    private static int CombineHash(int hash, int part)
    {
        return -1640531527 + (part + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// Compares seven fields with the supplied comparer, stopping at the first mismatch through
    /// &amp;&amp;. The connection fields are tested separately by ConnectionSettingsEqual.
    /// </summary>
    internal static bool CommandsEqualWithComparer(CreateRunSessionCommand left, CreateRunSessionCommand right, IEqualityComparer comparer, Unit unit)
    {
        return left.Limit.Equals(right.Limit, comparer)
            && left.SessionMode.Equals(right.SessionMode, comparer)
            && left.ExpectedOutcome.Equals(right.ExpectedOutcome, comparer)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, left.Parameters, right.Parameters)
            && left.Upload.Equals(right.Upload, comparer)
            && left.Progress.Equals(right.Progress, comparer)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, left.Cancellation, right.Cancellation);
    }

    /// <summary>
    /// Tests Client, the three provider or reader fields and the execution settings first, then
    /// reuses CommandsEqualWithComparer for the other seven, passing null as its unit value. Any
    /// mismatch short-circuits to false.
    /// </summary>
    internal static bool ConnectionSettingsEqual(CreateRunSessionCommand left, CreateRunSessionCommand right, IEqualityComparer comparer, Unit unit)
    {
        return left.Client.Equals(right.Client, comparer)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, left.StateProvider, right.StateProvider)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, left.CertificateValidator, right.CertificateValidator)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, left.InputDataReader, right.InputDataReader)
            && left.RunExecutionMode.Equals(right.RunExecutionMode, comparer)
            && left.LinkType.Equals(right.LinkType, comparer)
            && left.CacheSetting.Equals(right.CacheSetting, comparer)
            && CommandsEqualWithComparer(left, right, comparer, null);
    }

    /// <summary>
    /// Checks the same fields as ConnectionSettingsEqual except Client, StateProvider,
    /// CertificateValidator and InputDataReader. It uses each field's default Equals and F# generic
    /// equality instead of a supplied comparer.
    /// </summary>
    internal static bool CommandsEqual(CreateRunSessionCommand left, CreateRunSessionCommand right, Unit unit)
    {
        return left.RunExecutionMode.Equals(right.RunExecutionMode)
            && left.LinkType.Equals(right.LinkType)
            && left.CacheSetting.Equals(right.CacheSetting)
            && left.Limit.Equals(right.Limit)
            && left.SessionMode.Equals(right.SessionMode)
            && left.ExpectedOutcome.Equals(right.ExpectedOutcome)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Parameters, right.Parameters)
            && left.Upload.Equals(right.Upload)
            && left.Progress.Equals(right.Progress)
            && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Cancellation, right.Cancellation);
    }
}
