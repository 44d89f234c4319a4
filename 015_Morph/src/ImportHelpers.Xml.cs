using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

internal static partial class ImportHelpers
{
    internal static Task<Morph.DataDrivers.Common.ImportResult> ImportXmlAsync(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportXmlAction action, string filePath, Morph.DataDrivers.Common.ImportContext importContext)
    {
        var xmlImportDriverOptions = new Morph.DataDrivers.Xml.XmlImportDriverOptions(action, context.Model.Parameters);
        var xmlImportDriver = new Morph.DataDrivers.Xml.XmlImportDriver(xmlImportDriverOptions, context.CancellationToken);
        return Task.FromResult(xmlImportDriver.ImportFromFile(filePath));
    }

    internal static Morph.Engine.Types.ActionResult ExecuteXmlImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportXmlAction action)
    {
        return RunImportAction(context, action, new Morph.DataDrivers.Common.MultipleFilesImporter.FileImporter(new XmlImportState(context, action).ImportFromFile));
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class XmlImportState
    {
        public Morph.Engine.EvaluationContext Context;

        public ImportXmlAction Action;

        public XmlImportState(Morph.Engine.EvaluationContext context, ImportXmlAction action)
        {
            Context = context;
            Action = action;
        }

        internal Task<Morph.DataDrivers.Common.ImportResult> ImportFromFile(string filePath, Morph.DataDrivers.Common.ImportContext importContext)
        {
            return ImportXmlAsync(Context, Action, filePath, importContext);
        }
    }
}
