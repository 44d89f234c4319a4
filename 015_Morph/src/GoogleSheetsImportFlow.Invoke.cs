// The Invoke bodies of the closures declared in GoogleSheetsImportFlow.cs.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Sheets;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class GoogleSheetsImportFlow
{
    /// <summary>
    /// Lists the spreadsheet's sheets, or loads the table of the chosen sheet.
    /// </summary>
    internal static Ply.Ply<ActionResult> RunImport(ImportGoogleSheetsAction action, CancellationToken cancellationToken, GoogleSheetsImportMode importMode, GoogleSheetsImportDriver driver)
    {
        Task<Field[]> load = importMode == GoogleSheetsImportMode.ListSheets
            ? driver.LoadSheets(cancellationToken)
            : driver.LoadDatasetAsync(cancellationToken);
        TaskAwaiter<Field[]> awaiter = load.GetAwaiter();
        return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<Field[]>, Field[]>(ref awaiter, new ImportFieldsContinuation(action, awaiter));
    }

    partial class ImportRunClosure
    {
        /// <summary>
        /// Opens the spreadsheet the action names on the Google Drive connector (with the sheet to
        /// import when it imports a table); the import goes on once the driver is ready.
        /// </summary>
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            CancellationToken cancellationToken = Context.CancellationToken;
            var parameters = Context.Model.Parameters;
            GoogleDriveDataConnector connector = Context.RequireConnector<GoogleDriveDataConnector>(Action);
            GoogleSheetsImportMode importMode = Action.ImportMode;
            string fileName = Action.SpreadsheetName.GetTextValue(parameters, Action.FirstInput);
            string worksheetName = importMode == GoogleSheetsImportMode.ImportTable
                ? Action.SheetName.GetTextValue(parameters, Action.FirstInput)
                : null;
            var options = new GoogleSheetsImportDriverOptions(Action, parameters);
            TaskAwaiter<GoogleSheetsImportDriver> awaiter = GoogleSheetsImportDriver.CreateWithFilename(connector, fileName, worksheetName, options, cancellationToken).GetAwaiter();
            return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<GoogleSheetsImportDriver>, GoogleSheetsImportDriver>(ref awaiter, new ImportDriverContinuation(Action, cancellationToken, importMode, awaiter));
        }
    }

    partial class ImportDriverContinuation
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return RunImportWithCancellation(Action, CancellationToken, ImportMode, DriverAwaiter.GetResult());
        }
    }

    partial class ImportFieldsContinuation
    {
        public override Ply.Ply<ActionResult> Invoke(Unit unit)
        {
            return CreateImportResult(Action, FieldsAwaiter.GetResult());
        }
    }

    partial class ImportDriverDisposer
    {
        /// <summary>
        /// The finally part of the driver's use block: disposes the driver when there is one.
        /// </summary>
        public override Unit Invoke(Unit unit)
        {
            if (Driver != null)
                Driver.Dispose();
            return null;
        }
    }
}
