using System;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

internal static partial class ImportHelpers
{
    internal static Morph.Engine.Types.ActionResult ExecuteExcelImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportExcelAction action)
    {
        return RunImportAction(context, action, new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new ExcelImportState(context, action).idf));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class ExcelImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public ImportExcelAction Action;

        public ExcelImportState(Morph.Engine.EvaluationContext context, ImportExcelAction action)
        {
            Context = context;
            Action = action;
        }
    }
}
