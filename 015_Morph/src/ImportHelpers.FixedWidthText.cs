using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Text;

internal static partial class ImportHelpers
{
    /// <summary>
    /// Fixed-width import does not subscribe to row progress. It only passes on the row count
    /// already imported.
    /// </summary>
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportFixedWidthTextAsync(Morph.Engine.EvaluationContext context,
        FixedWidthTextImportDriverOptions options, string filePath, Morph.DataDrivers.Common.ImportContext importContext)
    {
        var fixedWidthTextImportDriver = new FixedWidthTextImportDriver(filePath, options, context.CancellationToken);
        return Task.FromResult(fixedWidthTextImportDriver.LoadDataset(importContext.RowsAlreadyImported));
    }

    internal static Morph.Engine.Types.ActionResult ExecuteFixedWidthTextImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportFixedWidthTextAction action)
    {
        var fixedWidthTextImportDriverOptions =
            new FixedWidthTextImportDriverOptions(action, context.Model.Parameters);
        return RunImportAction(context, action,
            new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new FixedWidthImportState(context, fixedWidthTextImportDriverOptions)
                    .icu));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class FixedWidthImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public FixedWidthTextImportDriverOptions Options;

        public FixedWidthImportState(Morph.Engine.EvaluationContext context, FixedWidthTextImportDriverOptions options)
        {
            Context = context;
            Options = options;
        }
    }
}
