// The Invoke bodies of the closures declared in GoogleSheetsExport.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.GoogleApi.Sheets;
using Morph.Engine.Types;

internal static partial class GoogleSheetsExport {
    partial class ExportRunner {
        /// <summary>
        /// Opens the export driver on the action's Google Drive connector with the input dataset and
        /// the action's batch size; the export goes on once the driver is ready.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit) {
            GoogleDriveDataConnector connector = Context.RequireConnector<GoogleDriveDataConnector>(Action);
            TaskAwaiter<GoogleSheetsExportDriver> awaiter = GoogleSheetsExportDriver.Create(connector, Action.FirstInput.Dataset, Action.BatchSize, Context.CancellationToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<GoogleSheetsExportDriver>, GoogleSheetsExportDriver>(ref awaiter, new ExportDriverStep(Context, Action, awaiter));
        }
    }

    partial class ExportDriverStep {
        /// <summary>
        /// Writes the dataset as the action's mode says: into a new spreadsheet, into a new sheet of an
        /// existing one, or over an existing sheet.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit) {
            GoogleSheetsExportDriver driver = DriverAwaiter.GetResult();
            var parameters = Context.Model.Parameters;
            Task<IReadOnlyCollection<string>> export =
                Action.Mode == ExportGoogleSheetsMode.CreateNewSpreadsheet
                    ? driver.CreateNewSpreadsheet(new CreateNewSpreadsheetOptions(Action, parameters))
                : Action.ExistingSpreadsheetDefinition.SheetMode == ExportGoogleSheetsSheetMode.CreateNew
                    ? driver.AddNewSheet(new AddNewSheetOptions(Action, parameters))
                    : driver.ReplaceExistingSheet(new ReplaceExistingSheetOptions(Action, parameters));
            TaskAwaiter<IReadOnlyCollection<string>> awaiter = export.GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<IReadOnlyCollection<string>>, IReadOnlyCollection<string>>(ref awaiter, new SheetNamesStep(Action, awaiter));
        }
    }

    partial class SheetNamesStep {
        /// <summary>
        /// The input passes through; the warnings the export gave become the result's messages.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit) {
            string[] messages = SheetNamesAwaiter.GetResult().ToArray();
            return new Ply.Ply<ActionResult>(new ActionResult(Action.FirstInput.Dataset.Fields, messages, Array.Empty<Warning>(), null));
        }
    }
}
