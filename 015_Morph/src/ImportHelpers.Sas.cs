// The SAS import runner, moved unchanged out of ImportHelpers.cs: its reader SasFieldReader has no Invoke anywhere and
// no .sas7bdat file opener stands in the tree.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;

internal static partial class ImportHelpers
{
    internal static FSharpFunc<string, Morph.FSContracts.Field[]> CreateSasFieldReader(Morph.CSContracts.Actions.ImportSasAction action,
        CancellationToken token)
    {
        return new SasFieldReader(action, token);
    }

    internal static Morph.Engine.Types.ActionResult ExecuteSasImport(Morph.Engine.EvaluationContext context,
        Morph.CSContracts.Actions.ImportSasAction action)
    {
        return RunImportAction(context, action, CreateFileImporter(CreateSasFieldReader(action, context.CancellationToken)));
    }

    [Serializable]
    internal sealed partial class SasFieldReader : FSharpFunc<string, Morph.FSContracts.Field[]>
    {
        public ImportSasAction Action;

        public CancellationToken Token;

        [DebuggerNonUserCode]
        internal SasFieldReader(ImportSasAction action, CancellationToken token)
        {
            Action = action;
            Token = token;
        }
    }
}
