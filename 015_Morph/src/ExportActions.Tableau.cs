using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.Tableau;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

internal static partial class ExportActions
{
    internal static Ply<ActionResult> BuildTableauResult(ExportTableauAction v, string[] ad, Unit @as)
    {
        return new Ply<ActionResult>(new ActionResult(v.FirstInput.Dataset.Fields, ad, new Warning[0], null));
    }

    internal static Task<ActionResult> ExportTableauAsync(EvaluationContext v, ExportTableauAction ad)
    {
        return TplPrimitives.runAsTask<ActionResult>(new TableauExportClosure(v, ad));
    }

    internal sealed class TableauExportThunk : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;

        public ExportTableauAction Action;

        public TableauExportDriver Driver;

        [DebuggerNonUserCode]
        internal TableauExportThunk(EvaluationContext v, ExportTableauAction ad, TableauExportDriver @as)
        {
            Context = v;
            Action = ad;
            Driver = @as;
        }

        /// <summary>
        /// Extension defaults to ".hyper" or ".tde" depending on UseHyper, and is applied only when
        /// the typed file name has no extension.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit v)
        {
            string item;
            if (Action.UseHyper)
                item = ".hyper";
            else
                item = ".tde";

            string path = AppendExtensionIfMissing(Action.FileName.GetTypifiedPathValue(Context.Model.Project, Context.Model.Parameters, true, Action.FirstInput), item);

            var exportToFileOptions = new TableauExportDriverFileOptions(path, Action);
            Driver.ExportToFile(exportToFileOptions);
            return new Ply<ActionResult>(ActionResults.CreateFromAction(Action));
        }
    }

    internal sealed partial class TableauExportStarter : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;

        public ExportTableauAction Action;

        public TableauExportDriver Driver;

        [DebuggerNonUserCode]
        internal TableauExportStarter(EvaluationContext v, ExportTableauAction ad, TableauExportDriver @as)
        {
            Context = v;
            Action = ad;
            Driver = @as;
        }
    }

    internal sealed partial class TableauAwaitContinuation : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public ExportTableauAction Action;

        public string[] Values;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter Awaiter;

        [DebuggerNonUserCode]
        internal TableauAwaitContinuation(ExportTableauAction v, string[] ad, TaskAwaiter @as)
        {
            Action = v;
            Values = ad;
            Awaiter = @as;
        }
    }

    internal sealed class ExportColumnMatcher : FSharpFunc<ExportColumn, bool>
    {
        public Field TargetField;

        [DebuggerNonUserCode]
        internal ExportColumnMatcher(Field v)
        {
            TargetField = v;
        }

        /// <summary>
        /// Matches an export column to a field by exact, case-sensitive name comparison.
        /// </summary>
        public override bool Invoke(ExportColumn v)
        {
            return System.String.Equals(v.Name,  TargetField.Name);
        }
    }

    internal sealed partial class TableauExportClosure : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;

        public ExportTableauAction Action;

        [DebuggerNonUserCode]
        internal TableauExportClosure(EvaluationContext v, ExportTableauAction ad)
        {
            Context = v;
            Action = ad;
        }
    }

    internal sealed partial class ActionResultAwaiter : FSharpFunc<Unit, Ply<ActionResult>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<ActionResult> Awaiter;

        [DebuggerNonUserCode]
        internal ActionResultAwaiter(TaskAwaiter<ActionResult> v)
        {
            Awaiter = v;
        }
    }

    internal sealed class FieldToExportColumn : FSharpFunc<Field, FSharpOption<ExportColumn>>
    {
        public ExportTableauAction Action;

        [DebuggerNonUserCode]
        internal FieldToExportColumn(ExportTableauAction v)
        {
            Action = v;
        }

        /// <summary>
        /// Returns the first export column whose name matches the field, or None when the field is
        /// not listed in the action's columns.
        /// </summary>
        public override FSharpOption<ExportColumn> Invoke(Field v)
        {
            return SeqModule.TryFind<ExportColumn>(new ExportColumnMatcher(v), Action.Columns);
        }
    }
}
