using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Qvd;

internal static partial class ImportHelpers
{
    /// <summary>
    /// A topRows of 0 is what ExecuteQlikViewImport passes when top rows are not used. An empty
    /// columns array means all columns.
    /// </summary>
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportQlikViewAsync(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportQlikViewAction action, string[] columns, int topRows, string filePath,
        Morph.DataDrivers.Common.ImportContext importContext)
    {
        var qvdImportDriver = new QvdImportDriver(action.Mode, action.ImportFileMetadata,
            action.ImportColumnMetadata, filePath, topRows, columns);
        return Task.FromResult(
            new Morph.DataDrivers.Common.ImportResult(
                qvdImportDriver.LoadDataset(importContext.RowsAlreadyImported, context.CancellationToken)));
    }

    internal static Morph.Engine.Types.ActionResult ExecuteQlikViewImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportQlikViewAction action)
    {
        // An empty array means all columns are loaded.
        var array = action.LoadAllColumns
            ? Array.Empty<string>()
            : SeqModule.ToArray(action.ColumnNames);
        // Top rows are evaluated once per action, not once per file.
        var num = action.UseTopRows
            ? action.TopRows.GetIntValue(context.Model.Parameters, action.FirstInput).Value
            : 0;
        var importDriver = new QlikViewImportState(context, action, array, num).iei;
        return RunImportAction(context, action, new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(importDriver));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class QlikViewImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public ImportQlikViewAction Action;

        public string[] Columns;

        public int TopRows;

        public QlikViewImportState(Morph.Engine.EvaluationContext context, ImportQlikViewAction action, string[] columns, int topRows)
        {
            Context = context;
            Action = action;
            Columns = columns;
            TopRows = topRows;
        }
    }
}
