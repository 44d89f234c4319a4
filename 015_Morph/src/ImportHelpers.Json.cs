using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

internal static partial class ImportHelpers
{
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportJsonAsync(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportJsonAction action, string filePath, Morph.DataDrivers.Common.ImportContext importContext)
    {
        var jsonImportDriverOptions = new Morph.DataDrivers.Json.JsonImportDriverOptions(action, context.Model.Parameters);
        var jsonImportDriver = new Morph.DataDrivers.Json.JsonImportDriver(jsonImportDriverOptions, context.CancellationToken);
        // The action's encoding is converted with false as its argument, the same for every file
        // of this action.
        return Task.FromResult(
            jsonImportDriver.ImportFromFile(filePath, action.Encoding.ToEncoding(false)));
    }

    internal static Morph.Engine.Types.ActionResult ExecuteJsonImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportJsonAction action)
    {
        return RunImportAction(context, action, new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new JsonImportState(context, action).idr));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed partial class JsonImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public ImportJsonAction Action;

        public JsonImportState(Morph.Engine.EvaluationContext context, ImportJsonAction action)
        {
            Context = context;
            Action = action;
        }
    }
}
