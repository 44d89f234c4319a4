using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Text;

internal static partial class ImportHelpers
{
    /// <summary>
    /// Plain text ignores importContext entirely, so it neither continues row numbering nor reports
    /// row progress.
    /// </summary>
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportPlainTextAsync(Morph.Engine.EvaluationContext context,
        PlainTextImportDriverOptions options, string filePath, Morph.DataDrivers.Common.ImportContext importContext)
    {
        var plainTextImportDriver = new PlainTextImportDriver(filePath, options);
        return Task.FromResult(plainTextImportDriver.LoadDataset(context.CancellationToken));
    }

    internal static Morph.Engine.Types.ActionResult ExecutePlainTextImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportPlainTextAction action)
    {
        var plainTextImportDriverOptions = new PlainTextImportDriverOptions(action);
        return RunImportAction(context, action,
            new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new PlainTextImportState(context, plainTextImportDriverOptions)
                    .icm));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class PlainTextImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public PlainTextImportDriverOptions Options;

        public PlainTextImportState(Morph.Engine.EvaluationContext context, PlainTextImportDriverOptions options)
        {
            Context = context;
            Options = options;
        }
    }
}
