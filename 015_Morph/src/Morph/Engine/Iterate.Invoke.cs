// The per-row run of the Iterate and IterateTable runners, which stood nowhere: the iteration body
// (RunIterationBody), one run of the called model (RunSubModelOnceBody) and the row steps of the two
// loops (RunRow, RunRowIntoColumn), written from their callers and the members beside them in
// Iterate.cs, after the built call runner (CallActionHelpers.Invoke.cs). For each input row the call
// parameters take their row values (validateCallParametersIfAny), the called model's cached outputs
// are dropped (Utils.InvalidateOutputs), it runs through the session's function, and its outcome is
// turned into the row's fields (ProcessRunResult); the rows are then collected as the aggregation
// mode and the failure option say (Finish or AppendResultField per row and the rows appended,
// CollectErrors into a status column, or CollectWarnings only).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine.Types;
using Morph.FSContracts;

using Ply;

namespace Morph.Engine
{
    internal static partial class Iterate
    {
        /// <summary>
        /// Runs one row and keeps only its warnings (a failure under Fail has already thrown in
        /// ProcessRunResult).
        /// </summary>
        internal static Ply<Unit> RunRow(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, ActionBase tranBase, IterateOptions options, List<Warning> warnings, Model subModel, EvaluationContext context, ParameterConfiguration[] parametersWithValues, int rowIndex)
        {
            TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> awaiter = RunSubModelOnce(tranBase, options, run, subModel, context, parametersWithValues, rowIndex).GetAwaiter();
            TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> held = awaiter;
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>, Tuple<FSharpOption<Field[]>, Error[], Warning[]>>(ref awaiter, FSharpFunc<Unit, Ply<Unit>>.FromConverter(unit =>
            {
                Tuple<FSharpOption<Field[]>, Error[], Warning[]> row = held.GetResult();
                return CollectWarnings(warnings, row.Item1, row.Item2, row.Item3);
            }));
        }

        /// <summary>
        /// Runs one row and adds its status cell (Nothing, or its first error) to the column.
        /// </summary>
        internal static Ply<Unit> RunRowIntoColumn(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, ActionBase tranBase, IterateOptions options, List<Warning> warnings, Model subModel, EvaluationContext context, ParameterConfiguration[] parametersWithValues, ColumnBuilder columnBuilder, int rowIndex)
        {
            TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> awaiter = RunSubModelOnce(tranBase, options, run, subModel, context, parametersWithValues, rowIndex).GetAwaiter();
            TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> held = awaiter;
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>, Tuple<FSharpOption<Field[]>, Error[], Warning[]>>(ref awaiter, FSharpFunc<Unit, Ply<Unit>>.FromConverter(unit =>
            {
                Tuple<FSharpOption<Field[]>, Error[], Warning[]> row = held.GetResult();
                return CollectErrors(warnings, columnBuilder, row.Item1, row.Item2, row.Item3);
            }));
        }

        /// <summary>
        /// One run of the called model for one row: the parameters take the row's values; a value a
        /// parameter refuses is the row's error and the model is not run; otherwise the model runs
        /// and its outcome goes to ProcessRunResult.
        /// </summary>
        internal sealed class RunSubModelOnceBody : FSharpFunc<Unit, Ply<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>>
        {
            public ActionBase TranBase;
            public IterateOptions Options;
            public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> Run;
            public Model CalledModel;
            public EvaluationContext Context;
            public ParameterConfiguration[] ParametersWithValues;
            public int RowIndex;

            internal RunSubModelOnceBody(ActionBase tranBase, IterateOptions options, FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, Model calledModel, EvaluationContext context, ParameterConfiguration[] parametersWithValues, int rowIndex)
            {
                TranBase = tranBase;
                Options = options;
                Run = run;
                CalledModel = calledModel;
                Context = context;
                ParametersWithValues = parametersWithValues;
                RowIndex = rowIndex;
            }

            public override Ply<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> Invoke(Unit unit)
            {
                Context.CancellationToken.ThrowIfCancellationRequested();
                Error[] refused = validateCallParametersIfAny(CalledModel, ParametersWithValues, RowIndex);
                if (refused.Length > 0)
                {
                    return ProcessRunResult(TranBase, Options, CalledModel, ParametersWithValues, RowIndex, false, refused, new Warning[0], null);
                }
                // The same called model runs once per row: what it computed for the previous row
                // (with other parameter values) is dropped first.
                Utils.InvalidateOutputs(CalledModel.Actions);
                TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> awaiter = Run.Invoke(CalledModel).GetAwaiter();
                TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>> held = awaiter;
                return TplPrimitives.Binder<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>.Await<TaskAwaiter<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>, Tuple<bool, Error[], Warning[], FSharpOption<Table>>>(ref awaiter, FSharpFunc<Unit, Ply<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>>.FromConverter(u =>
                {
                    Tuple<bool, Error[], Warning[], FSharpOption<Table>> outcome = held.GetResult();
                    return ProcessRunResult(TranBase, Options, CalledModel, ParametersWithValues, RowIndex, outcome.Item1, outcome.Item2, outcome.Item3, outcome.Item4);
                }));
            }
        }

        /// <summary>
        /// The iteration over the input rows (RunIteration has set the step count and marked the
        /// result table). Without aggregation the input passes through, with a status column when
        /// failed rows are kept (Continue); with AppendRows the rows' fields are appended one below
        /// the other (an input of no rows gives the parameter columns with no rows).
        /// </summary>
        internal sealed class RunIterationBody : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> Run;
            public ActionBase TranBase;
            public IterateOptions Options;
            public int Length;
            public Dataset Input;
            public Field[] Fields;
            public List<Warning> Warnings;
            public bool AppendMode;
            public Model SubModel;
            public EvaluationContext Context;

            internal RunIterationBody(FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run, ActionBase tranBase, IterateOptions options, int length, Dataset input, Field[] fields, List<Warning> warnings, bool appendMode, Model subModel, EvaluationContext context)
            {
                Run = run;
                TranBase = tranBase;
                Options = options;
                Length = length;
                Input = input;
                Fields = fields;
                Warnings = warnings;
                AppendMode = appendMode;
                SubModel = subModel;
                Context = context;
            }

            public override Ply<ActionResult> Invoke(Unit unit)
            {
                ParameterConfiguration[] parameters = CreateParameterConfigurations(SubModel, Input, Context.CurrentModel.Parameters, Options.IncomingCallParameters);
                IEnumerator<int> rows = Enumerable.Range(0, Length).GetEnumerator();
                bool keepFailedRows = Options.FailureOption.Equals(Iterate.FailureOption.Continue, LanguagePrimitives.GenericEqualityComparer);

                if (!AppendMode)
                {
                    if (keepFailedRows)
                    {
                        ColumnBuilder status = new ColumnBuilder(Length);
                        return TplPrimitives.combine<ActionResult>(
                            Loop(Run, TranBase, Options, Warnings, SubModel, Context, parameters, status, rows),
                            FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(u =>
                                CreateActionResult(Warnings, Morph.DataServices.DatasetModule.AppendField(TranBase.NewField(FSharpString.Create(-1604484279), status.ToColumn(), null, default(Nullable<int>), default(Nullable<ColumnFormat>)), Fields))));
                    }
                    return TplPrimitives.combine<ActionResult>(
                        Loop(Run, TranBase, Options, Warnings, SubModel, Context, parameters, rows),
                        FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(u => CreateActionResult(Warnings, Fields)));
                }

                List<Field[]> results = new List<Field[]>();
                Ply<Unit> loop = TplPrimitives.whileLoop(
                    FSharpFunc<Unit, bool>.FromConverter(u => rows.MoveNext()),
                    FSharpFunc<Unit, Ply<Unit>>.FromConverter(u =>
                    {
                        TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> awaiter = RunSubModelOnce(TranBase, Options, Run, SubModel, Context, parameters, rows.Current).GetAwaiter();
                        TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>> held = awaiter;
                        return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Tuple<FSharpOption<Field[]>, Error[], Warning[]>>, Tuple<FSharpOption<Field[]>, Error[], Warning[]>>(ref awaiter, FSharpFunc<Unit, Ply<Unit>>.FromConverter(v =>
                        {
                            Tuple<FSharpOption<Field[]>, Error[], Warning[]> row = held.GetResult();
                            Ply<Field[]> rowFields = keepFailedRows
                                ? AppendResultField(TranBase, Warnings, row.Item1, row.Item2, row.Item3)
                                : Finish(Warnings, row.Item1, row.Item2, row.Item3);
                            results.Add(rowFields.Result);
                            return TplPrimitives.zero;
                        }));
                    }));
                return TplPrimitives.combine<ActionResult>(loop, FSharpFunc<Unit, Ply<ActionResult>>.FromConverter(u =>
                {
                    Field[] appended = results.Count == 0
                        ? parameters.Select(p => createParameterField(TranBase, p)).ToArray()
                        : Morph.DataServices.DatasetModule.appendMany(Context.CancellationToken, results);
                    return CreateActionResult(Warnings, appended);
                }));
            }
        }
    }
}
