using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Parquet;

internal static partial class ImportHelpers
{
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportParquetAsync(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportApacheParquetAction action, string filePath,
        Morph.DataDrivers.Common.ImportContext importContext)
    {
        var parquetImportOptions = Morph.DataDrivers.Parquet.ParquetImportOptions.FromAction(action);
        var parquetImportDriver = new ParquetImportDriver(filePath, parquetImportOptions);
        // An empty array means all columns are loaded.
        var array = action.LoadAllColumns
            ? Array.Empty<string>()
            : SeqModule.ToArray(action.ColumnNames);
        return Task.FromResult(parquetImportDriver.LoadDataset(array, context.CancellationToken));
    }

    internal static Morph.Engine.Types.ActionResult ExecuteParquetImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportApacheParquetAction action)
    {
        return RunImportAction(context, action, new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new ParquetImportState(context, action).idz));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class ParquetImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public ImportApacheParquetAction Action;

        public ParquetImportState(Morph.Engine.EvaluationContext context, ImportApacheParquetAction action)
        {
            Context = context;
            Action = action;
        }
    }
}
