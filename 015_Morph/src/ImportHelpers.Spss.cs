using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Spss;

internal static partial class ImportHelpers
{
    internal static Morph.Engine.Types.ActionResult ExecuteSpssImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportSpssAction action)
    {
        FSharpFunc<string, Morph.FSContracts.Field[]> spssReader = new SpssFieldReader(context, action);
        return RunImportAction(context, action, CreateFileImporter(spssReader));
    }

    [Serializable]
    internal sealed class SpssFieldReader : FSharpFunc<string, Morph.FSContracts.Field[]>
    {
        public Morph.Engine.EvaluationContext Context;

        public ImportSpssAction Action;

        [DebuggerNonUserCode]
        internal SpssFieldReader(Morph.Engine.EvaluationContext context, ImportSpssAction action)
        {
            Context = context;
            Action = action;
        }

        /// <summary>
        /// A new driver is created per file. It uses the action's value-label setting and the
        /// context's cancellation token.
        /// </summary>
        public override Morph.FSContracts.Field[] Invoke(string filePath)
        {
            var spssImportDriver = new SpssImportDriver(filePath, Action.UseValueLabels, Context.CancellationToken);
            return spssImportDriver.LoadDataset();
        }
    }
}
