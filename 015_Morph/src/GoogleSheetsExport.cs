/*
 * Runs a Google Sheets export action as a Task by passing an ExportRunner to Ply's runAsTask. The
 * three closure classes are F# function values from unit to a Ply of ActionResult, each holding as
 * public fields the values it needs. The two step classes also hold the awaiter of a task they
 * wait on: one for a GoogleSheetsExportDriver and one for a read-only collection of strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.GoogleApi.Sheets;

internal static partial class GoogleSheetsExport {
    /// <summary>
    /// Returns a Task that completes with the action's result; the context and action are captured
    /// in the runner.
    /// </summary>
    internal static Task<Morph.Engine.Types.ActionResult> ExportAsync(Morph.Engine.EvaluationContext context, ExportGoogleSheetsAction action) {
        return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new ExportRunner(context, action));
    }
    [Serializable()]
    internal sealed partial class ExportDriverStep : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
        public Morph.Engine.EvaluationContext Context;
        public ExportGoogleSheetsAction Action;
        /// <summary>
        /// Awaiter for the task that yields the export driver, kept alongside the context and
        /// action.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<GoogleSheetsExportDriver> DriverAwaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExportDriverStep(Morph.Engine.EvaluationContext context, ExportGoogleSheetsAction action, System.Runtime.CompilerServices.TaskAwaiter<GoogleSheetsExportDriver> driverAwaiter) {
            Context = context;
            Action = action;
            DriverAwaiter = driverAwaiter;
        }
    }
    [Serializable()]
    internal sealed partial class ExportRunner : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
        /// <summary>
        /// The runner holds only the context and the action, with no awaiter.
        /// </summary>
        public Morph.Engine.EvaluationContext Context;
        public ExportGoogleSheetsAction Action;
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExportRunner(Morph.Engine.EvaluationContext context, ExportGoogleSheetsAction action) {
            Context = context;
            Action = action;
        }
    }
    [Serializable()]
    internal sealed partial class SheetNamesStep : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>> {
        /// <summary>
        /// Carries the action together with the awaiter for the warnings of the pending export.
        /// </summary>
        public ExportGoogleSheetsAction Action;
        /// <summary>
        /// Awaiter for the read-only collection of strings this step waits on.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<System.Collections.Generic.IReadOnlyCollection<string>> SheetNamesAwaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SheetNamesStep(ExportGoogleSheetsAction action, System.Runtime.CompilerServices.TaskAwaiter<System.Collections.Generic.IReadOnlyCollection<string>> sheetNamesAwaiter) {
            Action = action;
            SheetNamesAwaiter = sheetNamesAwaiter;
        }
    }
}
