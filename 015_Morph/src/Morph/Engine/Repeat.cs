/*
 * Runs a called module or project over and over as a repeat action and merges the iterations into
 * one action result. config checks the action's iteration limit and its repeat mode, with an
 * optional delay, and builds a RepeatConfig from them. runPure then loads the callable model,
 * keeps only its tables, selects the result table, assigns the iteration parameters and hands all
 * of it to runIteration. runIteration keeps one shared RepeatState reference and loops while it is
 * Running: each step checks the remaining count, runs the model on the current input, treats an
 * empty output as None and lets determineIterationState choose the next Running, Finished or
 * Failed state for the RepeatWhile case. Each run's result becomes the next run's input, warnings
 * from every run are gathered in one list, and errorMessage turns a RepeatError into text or an
 * exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class Repeat
    {
        /// <summary>
        /// Builds the action result as a chain of result binds. An Error from config, from
        /// parameter assignment or from the loop skips the later steps and becomes the returned
        /// Error. On success the output fields are the ones chosen by the final loop state, or the
        /// input dataset's own fields when that state carries none.
        /// </summary>
        public static Task<FSharpResult<ActionResult, RepeatError>> runPure(
            FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runFn,
            EvaluationContext context,
            RepeatAction action)
        {
            // config is evaluated before the bind, so an invalid iteration limit or delay is
            // reported before any callable model is loaded.
            return Helper.taskResult.Bind<RepeatConfig, RepeatError, ActionResult>(
                config(runFn, context, action),
                FSharpFunc<RepeatConfig, Task<FSharpResult<ActionResult, RepeatError>>>.FromConverter(repeatConfig =>
                {
                    // The callable model is resolved from the calling model. It is then cut down
                    // to its tables and pointed at the result table. ResultTableName is None when
                    // the action uses the default table, and SelectTable receives that option
                    // unchanged.
                    Model calledModel = CallActionHelpers.LoadCallableModel(repeatConfig.Context.Model, repeatConfig.CallableUnitDefinition);
                    calledModel.KeepOnlyTables();
                    CallActionHelpers.SelectTable(calledModel, repeatConfig.ResultTableName);
                    // Parameters are assigned against the caller's parameters and the action's
                    // first input metadataset. Any IterateColumn assign error is wrapped as
                    // RepeatError.ParameterAssignError, so the whole chain shares one error type.
                    return Helper.taskResult.Bind<ParameterBase[], RepeatError, ActionResult>(
                        ResultModule.MapError<IterateColumn.ParameterAssignError, RepeatError, ParameterBase[]>(
                            FSharpFunc<IterateColumn.ParameterAssignError, RepeatError>.FromConverter(RepeatError.NewParameterAssignError),
                            IterateColumn.assignParameters(
                                calledModel,
                                repeatConfig.Context.Model.Parameters,
                                repeatConfig.IterationParameters,
                                repeatConfig.InputMetaDataset)),
                        FSharpFunc<ParameterBase[], Task<FSharpResult<ActionResult, RepeatError>>>.FromConverter(parametersWithValues =>
                            Helper.taskResult.Bind<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError, ActionResult>(
                                runIteration(repeatConfig, calledModel, parametersWithValues),
                                FSharpFunc<Tuple<FSharpOption<Field[]>, Warning[]>, Task<FSharpResult<ActionResult, RepeatError>>>.FromConverter(iterationResult =>
                                {
                                    // Item2 holds the warnings gathered over every run of the
                                    // loop, not only the last run.
                                    Warning[] warnings = iterationResult.Item2;
                                    // Item1 holds the fields chosen by the Finished state that
                                    // ended the loop.
                                    FSharpOption<Field[]> resultFields = iterationResult.Item1;
                                    Field[] fields;
                                    // None comes from a finished state without fields, such as the
                                    // one the NotEmpty mode produces. The action then passes the
                                    // fields of its input dataset through unchanged.
                                    if (resultFields == null)
                                    {
                                        fields = repeatConfig.InputMetaDataset.Dataset.Fields;
                                    }
                                    else
                                    {
                                        // Otherwise each result field is rebuilt through the
                                        // action, keeping only its name and column. The other
                                        // three arguments are passed as null.
                                        fields = Array.ConvertAll(
                                            resultFields.Value,
                                            field => action.NewField(field.Name, field.Column, null, null, null));
                                    }
                                    // Nothing further is awaited at this point, so the result is
                                    // wrapped in a completed task. The array of extra strings is
                                    // empty and the last argument is null.
                                    return Task.FromResult(FSharpResult<ActionResult, RepeatError>.NewOk(
                                        new ActionResult(fields, new string[0], warnings, null)));
                                }))));
                }));
        }

        /// <summary>
        /// Public asynchronous entry point. It packs the run function, context and action into a
        /// RunBody and starts it through Ply's runAsTask, which returns the ActionResult as a task.
        /// </summary>
        public static Task<ActionResult> Run(
            FSharpFunc<Model, Task<
                Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runFn,
            EvaluationContext context, RepeatAction action)

        {
            return TplPrimitives.runAsTask<ActionResult>(new RunBody(runFn, context, action));
        }

        /// <summary>
        /// Read-only bundle of everything the iteration loop needs. config builds it once the limit
        /// and the repeat mode have passed their checks. runPure, runIteration and runIterationStep
        /// read it and never change it.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class RepeatConfig
        {
            public RepeatConfig(
                MetaDataset inputMetaDataset,
                EvaluationContext context,
                CallableUnitDefinition callableUnitDefinition,
                CallParameterCollection iterationParameters,
                FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runModelFunction,
                RepeatWhile repeatWhile,
                FSharpOption<int> iterationLimit,
                FSharpOption<string> resultTableName)
            {
                // Input Meta Dataset containing Dataset
                this.InputMetaDataset = inputMetaDataset;

                // Evaluation Context
                this.Context = context;

                // The used callable unit
                this.CallableUnitDefinition = callableUnitDefinition;

                // Parameters used when iterating
                this.IterationParameters = iterationParameters;

                // Run Model Function
                this.RunModelFunction = runModelFunction;

                // Chooses the stop condition and how results are kept; determineIterationState
                // branches on this value.
                this.RepeatWhile = repeatWhile;

                // None means no limit. Some n is at least 1, because config rejects smaller
                // values, and it seeds RemainingIterations of the first running state.
                this.IterationLimit = iterationLimit;

                // None means the called model's default result table; Some holds the table name
                // set on the action.
                this.ResultTableName = resultTableName;
            }

            public Morph.CSContracts.MetaDataset InputMetaDataset { get; }

            public EvaluationContext Context { get; }

            public CallableUnitDefinition CallableUnitDefinition { get; }

            public CallParameterCollection IterationParameters { get; }

            public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>>
                RunModelFunction
            { get; }

            public RepeatWhile RepeatWhile { get; }

            public FSharpOption<int> IterationLimit { get; }

            public FSharpOption<string> ResultTableName { get; }

            /// <summary>
            /// Uses F# %A structural printing, so the text shows every field, including the run
            /// function value.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RepeatConfig, string>>(
                    new PrintfFormat<FSharpFunc<RepeatConfig, string>, Unit, string, string, RepeatConfig>("%A")).Invoke(this);
            }
        }

        /// <summary>
        /// The loop state as a three-case union. Running carries the per-run data, Finished carries
        /// the optional output fields and Failed carries the error that ended the loop. Tag is 0, 1
        /// and 2 in that order, and the equality members compare Tag before they cast to a case.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class RepeatState : IEquatable<RepeatState>, IStructuralEquatable
        {
            /// <summary>
            /// The constructor is internal, so only the nested cases in this assembly can derive
            /// from it.
            /// </summary>
            internal RepeatState() { }

            /// <summary>
            /// Wraps the running data in the Running case; runIterationStep and the state functions
            /// use it whenever the loop should keep going.
            /// </summary>
            public static RepeatState NewRunning(RepeatRunningState item)
            {
                return new RepeatState.Running(item);
            }

            public bool IsRunning
            {
                get
                {
                    return this is RepeatState.Running;
                }
            }

            /// <summary>
            /// Wraps the output fields in the terminal Finished case. None means the mode returns
            /// no fields; Some may hold an empty array.
            /// </summary>
            public static RepeatState NewFinished(FSharpOption<Field[]> item)
            {
                return new RepeatState.Finished(item);
            }

            public bool IsFinished
            {
                get
                {
                    return this is RepeatState.Finished;
                }
            }

            /// <summary>
            /// Wraps an error in the terminal Failed case; updateState uses it for every Error
            /// result.
            /// </summary>
            public static RepeatState NewFailed(RepeatError item)
            {
                return new RepeatState.Failed(item);
            }

            public bool IsFailed
            {
                get
                {
                    return this is RepeatState.Failed;
                }
            }

            /// <summary>
            /// Derived from the runtime type, not stored. Failed gives 2, Finished gives 1, and
            /// anything else, which is Running, gives 0.
            /// </summary>
            public int Tag
            {
                get
                {
                    int result;
                    if (this is RepeatState.Failed)
                    {
                        result = 2;
                    }
                    else if (this is RepeatState.Finished)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Same test as IsRunning; the loop condition in runIteration checks for the Running
            /// case directly instead.
            /// </summary>
            public bool ShouldContinue
            {
                get
                {
                    return this is RepeatState.Running;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RepeatState, string>>(
                    new PrintfFormat<FSharpFunc<RepeatState, string>, Unit, string, string, RepeatState>("%A")).Invoke(this);
            }

            /// <summary>
            /// Seeds the hash with the case tag, so equal payloads in different cases hash
            /// differently. It then folds in the payload's hash under the given comparer, using the
            /// same shift-and-add step as every other hash in this file.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                if (this is RepeatState.Finished finished)
                {
                    num = 1;
                    num = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<FSharpOption<Field[]>>(comp, finished.item) + ((num << 6) + (num >> 2)));
                    return num;
                }
                if (this is RepeatState.Failed failed)
                {
                    num = 2;
                    num = -1640531527 + (failed.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    return num;
                }
                // Reaching this point means neither type test matched, so the value is taken as
                // Running; any other subclass would make this cast throw InvalidCastException.
                RepeatState.Running running = (RepeatState.Running)this;
                num = 0;
                num = -1640531527 + (running.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares Tag first, so the later casts of other to this value's case cannot fail.
            /// Payloads are then compared under the supplied comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                RepeatState other = obj as RepeatState;
                if (other == null || this.Tag != other.Tag)
                {
                    return false;
                }
                if (this is RepeatState.Finished finished)
                {
                    RepeatState.Finished finished2 = (RepeatState.Finished)other;
                    return LanguagePrimitives.GenericEqualityWithComparer<FSharpOption<Field[]>>(comp, finished.item, finished2.item);
                }
                if (this is RepeatState.Failed failed)
                {
                    RepeatState.Failed failed2 = (RepeatState.Failed)other;
                    return failed.item.Equals(failed2.item, comp);
                }
                RepeatState.Running running = (RepeatState.Running)this;
                RepeatState.Running running2 = (RepeatState.Running)other;
                return running.item.Equals(running2.item, comp);
            }

            /// <summary>
            /// Same shape as the comparer overload. It uses F# ER equality for the Finished payload
            /// and each payload type's own Equals for the other two cases.
            /// </summary>
            public bool Equals(RepeatState obj)
            {
                if (obj == null || this.Tag != obj.Tag)
                {
                    return false;
                }
                if (this is RepeatState.Finished finished)
                {
                    RepeatState.Finished finished2 = (RepeatState.Finished)obj;
                    return LanguagePrimitives.GenericEqualityER<FSharpOption<Field[]>>(finished.item, finished2.item);
                }
                if (this is RepeatState.Failed failed)
                {
                    RepeatState.Failed failed2 = (RepeatState.Failed)obj;
                    return failed.item.Equals(failed2.item);
                }
                RepeatState.Running running = (RepeatState.Running)this;
                RepeatState.Running running2 = (RepeatState.Running)obj;
                return running.item.Equals(running2.item);
            }

            /// <summary>
            /// Null or an object that is not a RepeatState compares unequal and never reaches the
            /// typed Equals.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                RepeatState repeatState = obj as RepeatState;
                return repeatState != null && Equals(repeatState);
            }

            /// <summary>
            /// Terminal case holding the error; runIteration turns it into the Error result of the
            /// whole loop.
            /// </summary>
            [Serializable]
            public class Failed : RepeatState
            {
                internal readonly RepeatError item;

                internal Failed(RepeatError item)
                {
                    this.item = item;
                }

                public RepeatError Item
                {
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Terminal case holding the fields to output, or None when the mode returns none.
            /// </summary>
            [Serializable]
            public class Finished : RepeatState
            {
                internal readonly FSharpOption<Field[]> item;

                internal Finished(FSharpOption<Field[]> item)
                {
                    this.item = item;
                }

                public FSharpOption<Field[]> Item
                {
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// The only case that is not terminal; the loop in runIteration keeps stepping while
            /// the shared reference holds this case.
            /// </summary>
            [Serializable]
            public class Running : RepeatState
            {
                internal readonly RepeatRunningState item;

                internal Running(RepeatRunningState item)
                {
                    this.item = item;
                }

                public RepeatRunningState Item
                {
                    get
                    {
                        return item;
                    }
                }
            }
        }

        /// <summary>
        /// Per-run data carried from one step to the next: the remaining count (None when there is
        /// no limit), the results kept so far with the newest first, and the dataset fed into the
        /// next model run.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class RepeatRunningState : IEquatable<RepeatRunningState>, IStructuralEquatable
        {
            public RepeatRunningState(
                FSharpOption<int> remainingIterations,
                FSharpList<Dataset> resultDatasets,
                FSharpOption<Dataset> inputDataset)
            {
                this.RemainingIterations = remainingIterations;
                this.ResultDatasets = resultDatasets;
                this.InputDataset = inputDataset;
            }

            /// <summary>
            /// Decreased by one after each step that stays Running; runIterationStep stops with an
            /// error before running the model when the count reaches 0.
            /// </summary>
            public FSharpOption<int> RemainingIterations { get; }

            /// <summary>
            /// The newest result is at the head. NotEmptyAppend pushes every non-empty result,
            /// NotEmptyReturn keeps at most the latest one, and NotEmpty leaves the list as it
            /// received it.
            /// </summary>
            public FSharpList<Dataset> ResultDatasets { get; }

            /// <summary>
            /// Starts as the action's first input dataset and is replaced by each step's result,
            /// which may be None after an empty output.
            /// </summary>
            public FSharpOption<Dataset> InputDataset { get; }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RepeatRunningState, string>>(
                    new PrintfFormat<FSharpFunc<RepeatRunningState, string>, Unit, string, string, RepeatRunningState>("%A")).Invoke(this);
            }

            /// <summary>
            /// Folds the three fields in reverse order of declaration (input, results, remaining
            /// count), starting from 0.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<FSharpOption<Dataset>>(comp, this.InputDataset) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (this.ResultDatasets.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<FSharpOption<int>>(comp, this.RemainingIterations) + ((num << 6) + (num >> 2)));
                return num;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares the remaining count first, then the result list, then the input, and
            /// returns false at the first difference.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                RepeatRunningState other = obj as RepeatRunningState;
                if (other == null)
                {
                    return false;
                }
                if (!LanguagePrimitives.GenericEqualityWithComparer<FSharpOption<int>>(comp, this.RemainingIterations, other.RemainingIterations))
                {
                    return false;
                }
                if (!this.ResultDatasets.Equals(other.ResultDatasets, comp))
                {
                    return false;
                }
                return LanguagePrimitives.GenericEqualityWithComparer<FSharpOption<Dataset>>(comp, this.InputDataset, other.InputDataset);
            }

            /// <summary>
            /// Same order as the comparer overload, using F# ER equality for all three fields.
            /// </summary>
            public bool Equals(RepeatRunningState obj)
            {
                if (obj == null)
                {
                    return false;
                }
                bool flag = !LanguagePrimitives.GenericEqualityER<FSharpOption<int>>(this.RemainingIterations, obj.RemainingIterations);
                bool result;
                if (flag)
                {
                    result = false;
                }
                else
                {
                    bool flag2 = !LanguagePrimitives.GenericEqualityER<FSharpList<Dataset>>(this.ResultDatasets, obj.ResultDatasets);
                    if (flag2)
                    {
                        result = false;
                    }
                    else
                    {
                        result = LanguagePrimitives.GenericEqualityER<FSharpOption<Dataset>>(this.InputDataset, obj.InputDataset);
                    }
                }
                return result;
            }

            public sealed override bool Equals(object obj)
            {
                RepeatRunningState repeatRunningState = obj as RepeatRunningState;
                return repeatRunningState != null && Equals(repeatRunningState);
            }
        }

        /// <summary>
        /// Union of the five loop modes. Tags 0 to 2 (NotEmptyAppend, NotEmpty, NotEmptyReturn)
        /// carry nothing and are shared single instances. Tags 3 (IsEmptyReturn) and 4 (IsEmpty)
        /// are subclasses carrying an optional delay between runs. Ordering, hashing and equality
        /// all branch on the tag first.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class RepeatWhile : IEquatable<RepeatWhile>, IStructuralEquatable, IComparable<RepeatWhile>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Set once by the constructor. The two subclasses pass 3 and 4 to the base, and the
            /// shared instances use 0, 1 and 2.
            /// </summary>
            internal readonly int _tag;

            /// <summary>
            /// The static properties below return these same instances each time. Equality still
            /// compares tags, not references.
            /// </summary>
            internal static readonly RepeatWhile _unique_NotEmptyAppend = new RepeatWhile(0);

            internal static readonly RepeatWhile _unique_NotEmpty = new RepeatWhile(1);

            internal static readonly RepeatWhile _unique_NotEmptyReturn = new RepeatWhile(2);

            internal RepeatWhile(int tag)
            {
                this._tag = tag;
            }

            /// <summary>
            /// Repeat-while mode that config picks for DontReturnResult; delay is None when the
            /// action has no delay.
            /// </summary>
            [Serializable]
            public class IsEmpty : RepeatWhile
            {
                internal readonly FSharpOption<TimeSpan> _delay;

                /// <summary>
                /// Calls base(4), which ties this subclass to tag 4 and to the IsIsEmpty check.
                /// </summary>
                internal IsEmpty(FSharpOption<TimeSpan> _delay) : base(4)
                {
                    this._delay = _delay;
                }

                public FSharpOption<TimeSpan> delay
                {
                    get
                    {
                        return _delay;
                    }
                }
            }

            /// <summary>
            /// Repeat-while mode that config picks for ReturnFirstNotEmptyResult, with the same
            /// optional delay.
            /// </summary>
            [Serializable]
            public class IsEmptyReturn : RepeatWhile
            {
                internal readonly FSharpOption<TimeSpan> _delay;

                /// <summary>
                /// Calls base(3), which ties this subclass to tag 3 and to the IsIsEmptyReturn
                /// check.
                /// </summary>
                internal IsEmptyReturn(FSharpOption<TimeSpan> _delay) : base(3)
                {
                    this._delay = _delay;
                }

                public FSharpOption<TimeSpan> delay
                {
                    get
                    {
                        return _delay;
                    }
                }
            }

            /// <summary>
            /// Repeat-until mode that appends every non-empty result; stateNotEmptyAppend handles
            /// it.
            /// </summary>
            public static RepeatWhile NotEmptyAppend
            {
                get
                {
                    return _unique_NotEmptyAppend;
                }
            }

            public bool IsNotEmptyAppend
            {
                get
                {
                    return Tag == 0;
                }
            }

            /// <summary>
            /// Repeat-until mode that returns no result; stateNotEmpty handles it.
            /// </summary>
            public static RepeatWhile NotEmpty
            {
                get
                {
                    return _unique_NotEmpty;
                }
            }

            public bool IsNotEmpty
            {
                get
                {
                    return Tag == 1;
                }
            }

            /// <summary>
            /// Repeat-until mode that returns the last non-empty result; stateNotEmptyReturn
            /// handles it.
            /// </summary>
            public static RepeatWhile NotEmptyReturn
            {
                get
                {
                    return _unique_NotEmptyReturn;
                }
            }

            public bool IsNotEmptyReturn
            {
                get
                {
                    return Tag == 2;
                }
            }

            public static RepeatWhile NewIsEmptyReturn(FSharpOption<TimeSpan> _delay)
            {
                return new RepeatWhile.IsEmptyReturn(_delay);
            }

            public bool IsIsEmptyReturn
            {
                get
                {
                    return Tag == 3;
                }
            }

            public static RepeatWhile NewIsEmpty(FSharpOption<TimeSpan> _delay)
            {
                return new RepeatWhile.IsEmpty(_delay);
            }

            public bool IsIsEmpty
            {
                get
                {
                    return Tag == 4;
                }
            }

            /// <summary>
            /// The stored _tag that every Is property and comparison reads.
            /// </summary>
            public int Tag
            {
                get
                {
                    return _tag;
                }
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RepeatWhile, string>>(
                    new PrintfFormat<FSharpFunc<RepeatWhile, string>, Unit, string, string, RepeatWhile>("%A")).Invoke(this);
            }

            /// <summary>
            /// Orders by tag difference first, so NotEmpty (1) compared with IsEmpty (4) gives -3.
            /// With equal tags, the two delay cases compare their delays with the generic comparer
            /// and the nullary cases are equal (0). Null ranks below any instance, so the result is
            /// 1.
            /// </summary>
            public int CompareTo(RepeatWhile obj)
            {
                if (obj == null)
                {
                    return 1;
                }
                int tag = this._tag;
                int tag2 = obj._tag;
                if (tag != tag2)
                {
                    return tag - tag2;
                }
                switch (this.Tag)
                {
                    case 3:
                        {
                            RepeatWhile.IsEmptyReturn isEmptyReturn = (RepeatWhile.IsEmptyReturn)this;
                            RepeatWhile.IsEmptyReturn isEmptyReturn2 = (RepeatWhile.IsEmptyReturn)obj;
                            return LanguagePrimitives.GenericComparisonWithComparer<FSharpOption<TimeSpan>>(LanguagePrimitives.GenericComparer, isEmptyReturn._delay, isEmptyReturn2._delay);
                        }
                    case 4:
                        {
                            RepeatWhile.IsEmpty isEmpty = (RepeatWhile.IsEmpty)this;
                            RepeatWhile.IsEmpty isEmpty2 = (RepeatWhile.IsEmpty)obj;
                            return LanguagePrimitives.GenericComparisonWithComparer<FSharpOption<TimeSpan>>(LanguagePrimitives.GenericComparer, isEmpty._delay, isEmpty2._delay);
                        }
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Casts directly, so an argument that is not a RepeatWhile throws InvalidCastException
            /// instead of being ordered.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((RepeatWhile)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, but the delays are compared with the supplied
            /// comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                RepeatWhile repeatWhile = (RepeatWhile)obj;
                if (repeatWhile == null)
                {
                    return 1;
                }
                int tag = this._tag;
                int tag2 = repeatWhile._tag;
                if (tag != tag2)
                {
                    return tag - tag2;
                }
                switch (this.Tag)
                {
                    case 3:
                        {
                            RepeatWhile.IsEmptyReturn isEmptyReturn = (RepeatWhile.IsEmptyReturn)this;
                            RepeatWhile.IsEmptyReturn isEmptyReturn2 = (RepeatWhile.IsEmptyReturn)repeatWhile;
                            return LanguagePrimitives.GenericComparisonWithComparer<FSharpOption<TimeSpan>>(comp, isEmptyReturn._delay, isEmptyReturn2._delay);
                        }
                    case 4:
                        {
                            RepeatWhile.IsEmpty isEmpty = (RepeatWhile.IsEmpty)this;
                            RepeatWhile.IsEmpty isEmpty2 = (RepeatWhile.IsEmpty)repeatWhile;
                            return LanguagePrimitives.GenericComparisonWithComparer<FSharpOption<TimeSpan>>(comp, isEmpty._delay, isEmpty2._delay);
                        }
                    default:
                        return 0;
                }
            }

            /// <summary>
            /// Nullary cases hash to their bare tag (0, 1 or 2). The delay cases mix the tag with
            /// the delay's hash, so equal delays in IsEmpty and IsEmptyReturn still hash apart.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (this.Tag)
                {
                    case 3:
                        {
                            RepeatWhile.IsEmptyReturn isEmptyReturn = (RepeatWhile.IsEmptyReturn)this;
                            num = 3;
                            num = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<FSharpOption<TimeSpan>>(comp, isEmptyReturn._delay) + ((num << 6) + (num >> 2)));
                            return num;
                        }
                    case 4:
                        {
                            RepeatWhile.IsEmpty isEmpty = (RepeatWhile.IsEmpty)this;
                            num = 4;
                            num = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<FSharpOption<TimeSpan>>(comp, isEmpty._delay) + ((num << 6) + (num >> 2)));
                            return num;
                        }
                    default:
                        return this._tag;
                }
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Different tags are unequal. Equal nullary tags are equal without further checks, and
            /// the delay cases compare their optional delays under the comparer.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                RepeatWhile repeatWhile = obj as RepeatWhile;
                if (repeatWhile == null || this._tag != repeatWhile._tag)
                {
                    return false;
                }
                switch (this.Tag)
                {
                    case 3:
                        {
                            RepeatWhile.IsEmptyReturn isEmptyReturn = (RepeatWhile.IsEmptyReturn)this;
                            RepeatWhile.IsEmptyReturn isEmptyReturn2 = (RepeatWhile.IsEmptyReturn)repeatWhile;
                            return LanguagePrimitives.GenericEqualityWithComparer<FSharpOption<TimeSpan>>(comp, isEmptyReturn._delay, isEmptyReturn2._delay);
                        }
                    case 4:
                        {
                            RepeatWhile.IsEmpty isEmpty = (RepeatWhile.IsEmpty)this;
                            RepeatWhile.IsEmpty isEmpty2 = (RepeatWhile.IsEmpty)repeatWhile;
                            return LanguagePrimitives.GenericEqualityWithComparer<FSharpOption<TimeSpan>>(comp, isEmpty._delay, isEmpty2._delay);
                        }
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Same rules as the comparer overload, using F# ER equality for the delays.
            /// </summary>
            public bool Equals(RepeatWhile obj)
            {
                if (obj == null || this._tag != obj._tag)
                {
                    return false;
                }
                switch (this.Tag)
                {
                    case 3:
                        {
                            RepeatWhile.IsEmptyReturn isEmptyReturn = (RepeatWhile.IsEmptyReturn)this;
                            RepeatWhile.IsEmptyReturn isEmptyReturn2 = (RepeatWhile.IsEmptyReturn)obj;
                            return LanguagePrimitives.GenericEqualityER<FSharpOption<TimeSpan>>(isEmptyReturn._delay, isEmptyReturn2._delay);
                        }
                    case 4:
                        {
                            RepeatWhile.IsEmpty isEmpty = (RepeatWhile.IsEmpty)this;
                            RepeatWhile.IsEmpty isEmpty2 = (RepeatWhile.IsEmpty)obj;
                            return LanguagePrimitives.GenericEqualityER<FSharpOption<TimeSpan>>(isEmpty._delay, isEmpty2._delay);
                        }
                    default:
                        return true;
                }
            }

            public sealed override bool Equals(object obj)
            {
                RepeatWhile repeatWhile = obj as RepeatWhile;
                return repeatWhile != null && Equals(repeatWhile);
            }
        }

        /// <summary>
        /// Union of the seven ways a repeat can fail, tags 0 to 6: IterationLimitIsNotDefined,
        /// ParameterAssignError, ErrorDuringIteration, IterationCancelled, IterationLimitExceeded,
        /// NoResultTableDefined and InvalidDelay. The three cases without data are shared
        /// instances; the rest are nested subclasses. Hashing and equality are delegated to
        /// hashError and equalsError.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public class RepeatError : IEquatable<RepeatError>, IStructuralEquatable
        {
            internal readonly int _tag;

            internal static readonly RepeatError _unique_IterationLimitIsNotDefined = new RepeatError(0);

            internal static readonly RepeatError _unique_IterationCancelled = new RepeatError(3);

            internal static readonly RepeatError _unique_InvalidDelay = new RepeatError(6);

            /// <summary>
            /// The tag is the only state on the base. Each subclass passes its own fixed tag.
            /// </summary>
            internal RepeatError(int tag) => this._tag = tag;

            /// <summary>
            /// The iteration limit is used but its value is missing or less than one.
            /// </summary>
            public static RepeatError IterationLimitIsNotDefined => _unique_IterationLimitIsNotDefined;

            public bool IsIterationLimitIsNotDefined => this.Tag == 0;

            /// <summary>
            /// At least one parameter could not be assigned
            /// </summary>
            public static RepeatError NewParameterAssignError(IterateColumn.ParameterAssignError item) =>
                new ParameterAssignError(item);

            public bool IsParameterAssignError => this.Tag == 1;

            /// <summary>
            /// An error occurred during iteration
            /// </summary>
            public static RepeatError NewErrorDuringIteration(ModuleLocation item1, Error[] item2, ParameterBase[] item3, ParameterBase[] item4) =>
                new ErrorDuringIteration(item1, item2, item3, item4);

            public bool IsErrorDuringIteration => this.Tag == 2;

            /// <summary>
            /// The iteration was cancelled
            /// </summary>
            public static RepeatError IterationCancelled => _unique_IterationCancelled;

            public bool IsIterationCancelled => this.Tag == 3;

            /// <summary>
            /// The iteration limit has been reached.
            /// </summary>
            public static RepeatError NewIterationLimitExceeded(string _calledModuleName, string _moduleLiteral) =>
                new IterationLimitExceeded(_calledModuleName, _moduleLiteral);

            public bool IsIterationLimitExceeded => this.Tag == 4;

            /// <summary>
            /// No result table defined
            /// </summary>
            public static RepeatError NewNoResultTableDefined(string _locationDescription) =>
                new NoResultTableDefined(_locationDescription);

            public bool IsNoResultTableDefined => this.Tag == 5;

            /// <summary>
            /// The delay on the repeat is not valid (1 to 99999 seconds delay allowed)
            /// </summary>
            public static RepeatError InvalidDelay => _unique_InvalidDelay;

            public bool IsInvalidDelay => this.Tag == 6;

            public int Tag => this._tag;

            /// <summary>
            /// Uses F# %A structural printing, which shows the case and its fields.
            /// </summary>
            public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RepeatError, string>>(
                new PrintfFormat<FSharpFunc<RepeatError, string>, Unit, string, string, RepeatError>("%A")).Invoke(this);

            /// <summary>
            /// Delegates to hashError, so the hash for each case is defined in one place.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => Repeat.hashError(comp, this);

            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Checks the tags here before calling the comparer overload of equalsError, because
            /// that overload casts b to a's case without checking.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                RepeatError repeatError = obj as RepeatError;
                if (repeatError == null)
                {
                    return false;
                }
                if (this._tag != repeatError._tag)
                {
                    return false;
                }
                return Repeat.equalsError(this, repeatError, comp);
            }

            /// <summary>
            /// Calls the two-argument equalsError, which checks the tags itself, so no tag test is
            /// needed here.
            /// </summary>
            public bool Equals(RepeatError obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return Repeat.equalsError(this, obj);
            }

            public sealed override bool Equals(object obj)
            {
                RepeatError repeatError = obj as RepeatError;
                return repeatError != null && Equals(repeatError);
            }

            /// <summary>
            /// Item1 is the called model's location and Item2 the execution errors. Item3 holds the
            /// parameters assigned for the iteration and Item4 what the model returned when those
            /// were applied. errorMessage passes all four to a CallException.
            /// </summary>
            [Serializable]
            public class ErrorDuringIteration : RepeatError
            {
                internal readonly ModuleLocation item1;

                internal readonly Error[] item2;

                internal readonly ParameterBase[] item3;

                internal readonly ParameterBase[] item4;

                internal ErrorDuringIteration(ModuleLocation item1, Error[] item2, ParameterBase[] item3, ParameterBase[] item4) : base(2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                    this.item4 = item4;
                }

                public ModuleLocation Item1 => item1;

                public Error[] Item2 => item2;

                public ParameterBase[] Item3 => item3;

                public ParameterBase[] Item4 => item4;
            }

            /// <summary>
            /// Holds the called module name or project path, and the callable unit's type name,
            /// which errorMessage puts into the limit message.
            /// </summary>
            [Serializable]
            public class IterationLimitExceeded : RepeatError
            {
                internal readonly string _calledModuleName;

                internal readonly string _moduleLiteral;

                internal IterationLimitExceeded(string _calledModuleName, string _moduleLiteral) : base(4)
                {
                    this._calledModuleName = _calledModuleName;
                    this._moduleLiteral = _moduleLiteral;
                }

                public string calledModuleName => _calledModuleName;

                public string moduleLiteral => _moduleLiteral;
            }

            /// <summary>
            /// Holds the called model's location description, which names the place missing a
            /// result table.
            /// </summary>
            [Serializable]
            public class NoResultTableDefined : RepeatError
            {
                internal readonly string _locationDescription;

                internal NoResultTableDefined(string _locationDescription) : base(5) =>
                    this._locationDescription = _locationDescription;

                public string locationDescription => _locationDescription;
            }

            /// <summary>
            /// Wraps the assignment error from IterateColumn unchanged; errorMessage unpacks it by
            /// its own tag.
            /// </summary>
            [Serializable]
            public class ParameterAssignError : RepeatError
            {
                internal readonly IterateColumn.ParameterAssignError item;

                internal ParameterAssignError(IterateColumn.ParameterAssignError item) : base(1) =>
                    this.item = item;

                public IterateColumn.ParameterAssignError Item => item;
            }
        }

        /// <summary>
        /// Hash for each RepeatError case. Tags 1, 2, 4 and 5 seed with their tag and mix in their
        /// fields; every other tag (0, 3 or 6) returns the bare tag. Fields are folded from last to
        /// first, so for ErrorDuringIteration item4 goes in first and item1 last. Strings use their
        /// own GetHashCode with null counted as 0, so the comparer only affects the nested error,
        /// array and location fields.
        /// </summary>
        internal static int hashError(IEqualityComparer comp, RepeatError error)
        {
            int result = 0;
            switch (error.Tag)
            {
                case 1:
                    {
                        RepeatError.ParameterAssignError parameterAssignError = (RepeatError.ParameterAssignError)error;
                        result = 1;
                        result = -1640531527 + (parameterAssignError.item.GetHashCode(comp) + ((result << 6) + (result >> 2)));
                        return result;
                    }

                case 2:
                    {
                        RepeatError.ErrorDuringIteration errorDuringIteration = (RepeatError.ErrorDuringIteration)error;
                        result = 2;
                        result = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<ParameterBase[]>(comp, errorDuringIteration.item4) + ((result << 6) + (result >> 2)));
                        result = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<ParameterBase[]>(comp, errorDuringIteration.item3) + ((result << 6) + (result >> 2)));
                        result = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<Error[]>(comp, errorDuringIteration.item2) + ((result << 6) + (result >> 2)));
                        result = -1640531527 + (LanguagePrimitives.GenericHashWithComparer<ModuleLocation>(comp, errorDuringIteration.item1) + ((result << 6) + (result >> 2)));
                        return result;
                    }

                case 4:
                    {
                        RepeatError.IterationLimitExceeded iterationLimitExceeded = (RepeatError.IterationLimitExceeded)error;
                        result = 4;
                        result = -1640531527 + ((iterationLimitExceeded._moduleLiteral == null ? 0 : iterationLimitExceeded._moduleLiteral.GetHashCode()) + ((result << 6) + (result >> 2)));
                        result = -1640531527 + ((iterationLimitExceeded._calledModuleName == null ? 0 : iterationLimitExceeded._calledModuleName.GetHashCode()) + ((result << 6) + (result >> 2)));
                        return result;
                    }

                case 5:
                    {
                        RepeatError.NoResultTableDefined noResultTableDefined = (RepeatError.NoResultTableDefined)error;
                        result = 5;
                        result = -1640531527 + ((noResultTableDefined._locationDescription == null ? 0 : noResultTableDefined._locationDescription.GetHashCode()) + ((result << 6) + (result >> 2)));
                        return result;
                    }

                default:
                    return error._tag;
            }
        }

        /// <summary>
        /// Assumes the caller has already checked that a and b share a tag, because it casts b to
        /// a's case. Strings compare with ordinal string.Equals whatever comparer is passed. The
        /// nullary cases drop out of the switch and count as equal.
        /// </summary>
        internal static bool equalsError(RepeatError a, RepeatError b, IEqualityComparer c)
        {
            switch (a.Tag)
            {
                case 1:
                    {
                        RepeatError.ParameterAssignError parameterAssignError = (RepeatError.ParameterAssignError)a;
                        RepeatError.ParameterAssignError parameterAssignError2 = (RepeatError.ParameterAssignError)b;
                        return parameterAssignError.item.Equals(parameterAssignError2.item, c);
                    }

                case 2:
                    {
                        RepeatError.ErrorDuringIteration errorDuringIteration = (RepeatError.ErrorDuringIteration)a;
                        RepeatError.ErrorDuringIteration errorDuringIteration2 = (RepeatError.ErrorDuringIteration)b;
                        // All four fields must match. They are compared under the comparer with F#
                        // generic equality, so the arrays are compared element by element.
                        return LanguagePrimitives.GenericEqualityWithComparer<ModuleLocation>(c, errorDuringIteration.item1, errorDuringIteration2.item1) && LanguagePrimitives.GenericEqualityWithComparer<Error[]>(c, errorDuringIteration.item2, errorDuringIteration2.item2) && LanguagePrimitives.GenericEqualityWithComparer<ParameterBase[]>(c, errorDuringIteration.item3, errorDuringIteration2.item3) && LanguagePrimitives.GenericEqualityWithComparer<ParameterBase[]>(c, errorDuringIteration.item4, errorDuringIteration2.item4);
                    }

                case 4:
                    {
                        RepeatError.IterationLimitExceeded iterationLimitExceeded = (RepeatError.IterationLimitExceeded)a;
                        RepeatError.IterationLimitExceeded iterationLimitExceeded2 = (RepeatError.IterationLimitExceeded)b;
                        return string.Equals(iterationLimitExceeded._calledModuleName, iterationLimitExceeded2._calledModuleName) && string.Equals(iterationLimitExceeded._moduleLiteral, iterationLimitExceeded2._moduleLiteral);
                    }

                case 5:
                    {
                        RepeatError.NoResultTableDefined noResultTableDefined = (RepeatError.NoResultTableDefined)a;
                        RepeatError.NoResultTableDefined noResultTableDefined2 = (RepeatError.NoResultTableDefined)b;
                        return string.Equals(noResultTableDefined._locationDescription, noResultTableDefined2._locationDescription);
                    }
            }

            return true;
        }

        /// <summary>
        /// Variant that checks the tags, used by Equals(RepeatError). Different tags are unequal
        /// and equal nullary tags are equal. Cases with data compare with F# ER equality and
        /// ordinal strings.
        /// </summary>
        internal static bool equalsError(RepeatError a, RepeatError b)
        {
            int tag = a._tag;
            int tag2 = b._tag;

            if (tag == tag2)
            {
                switch (a.Tag)
                {
                    case 1:
                        {
                            RepeatError.ParameterAssignError parameterAssignError = (RepeatError.ParameterAssignError)a;
                            RepeatError.ParameterAssignError parameterAssignError2 = (RepeatError.ParameterAssignError)b;
                            return parameterAssignError.item.Equals(parameterAssignError2.item);
                        }

                    case 2:
                        {
                            RepeatError.ErrorDuringIteration errorDuringIteration = (RepeatError.ErrorDuringIteration)a;
                            RepeatError.ErrorDuringIteration errorDuringIteration2 = (RepeatError.ErrorDuringIteration)b;
                            return LanguagePrimitives.GenericEqualityER<ModuleLocation>(errorDuringIteration.item1, errorDuringIteration2.item1) && LanguagePrimitives.GenericEqualityER<Error[]>(errorDuringIteration.item2, errorDuringIteration2.item2) && LanguagePrimitives.GenericEqualityER<ParameterBase[]>(errorDuringIteration.item3, errorDuringIteration2.item3) && LanguagePrimitives.GenericEqualityER<ParameterBase[]>(errorDuringIteration.item4, errorDuringIteration2.item4);
                        }

                    case 4:
                        {
                            RepeatError.IterationLimitExceeded iterationLimitExceeded = (RepeatError.IterationLimitExceeded)a;
                            RepeatError.IterationLimitExceeded iterationLimitExceeded2 = (RepeatError.IterationLimitExceeded)b;
                            return string.Equals(iterationLimitExceeded._calledModuleName, iterationLimitExceeded2._calledModuleName) && string.Equals(iterationLimitExceeded._moduleLiteral, iterationLimitExceeded2._moduleLiteral);
                        }

                    case 5:
                        {
                            RepeatError.NoResultTableDefined noResultTableDefined = (RepeatError.NoResultTableDefined)a;
                            RepeatError.NoResultTableDefined noResultTableDefined2 = (RepeatError.NoResultTableDefined)b;
                            return string.Equals(noResultTableDefined._locationDescription, noResultTableDefined2._locationDescription);
                        }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a RepeatError into user-facing text, but not every case returns a string.
        /// ErrorDuringIteration throws a CallException, IterationCancelled throws
        /// OperationCanceledException and NoResultTableDefined throws an Exception. A caller must
        /// be ready for these exceptions as well as for the returned message.
        /// </summary>
        internal static string errorMessage(RepeatError error)
        {
            switch (error.Tag)
            {
                case 0:
                    return "The iteration limit is not defined";

                case 2:
                    {
                        RepeatError.ErrorDuringIteration errorDuringIteration = (RepeatError.ErrorDuringIteration)error;
                        ModuleLocation location = errorDuringIteration.item1;
                        // The message names only the location description; the error list and both
                        // parameter arrays travel inside the exception.
                        string message = string.Format("An error occurred during iteration in {0}", location.Description);
                        throw new Morph.CSContracts.CallException(message, errorDuringIteration.item2, location, errorDuringIteration.item3, errorDuringIteration.item4);
                    }

                case 3:
                    // Cancellation leaves as the standard cancellation exception, not as a
                    // message.
                    throw new OperationCanceledException();

                case 4:
                    {
                        RepeatError.IterationLimitExceeded iterationLimitExceeded = (RepeatError.IterationLimitExceeded)error;
                        string moduleLiteral = iterationLimitExceeded._moduleLiteral;
                        // For example, a moduleLiteral of "module" and a called name of "Load"
                        // give "Module 'Load' reached the iteration limit set for this module".
                        // Only the first use of the literal is title-cased.
                        string titleCaseLiteral = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(moduleLiteral);
                        return string.Format(
                            "{0} '{1}' reached the iteration limit set for this {2}",
                            titleCaseLiteral,
                            iterationLimitExceeded._calledModuleName,
                            moduleLiteral);
                    }

                case 5:
                    {
                        RepeatError.NoResultTableDefined noResultTableDefined = (RepeatError.NoResultTableDefined)error;
                        throw new Exception(string.Format("No result table is defined in {0}", noResultTableDefined._locationDescription));
                    }

                case 6:
                    // The same inclusive range of 1 to 99999 seconds that repeatWhile checks.
                    return "The delay must be between 1 and 99999 seconds";
            }

            // Only tag 1 gets here, because every other known tag returns or throws in the switch
            // above. The inner switch then names the parameter for each kind of assign error.
            IterateColumn.ParameterAssignError assignError = ((RepeatError.ParameterAssignError)error).item;
            switch (assignError.Tag)
            {
                case 1:
                    return string.Format(
                        "Calculated parameter '{0}' cannot be assigned",
                        ((IterateColumn.ParameterAssignError.CannotAssignCalculatedParameter)assignError)._parameterName);
                case 2:
                    return string.Format(
                        "Field parameter '{0}' cannot be assigned",
                        ((IterateColumn.ParameterAssignError.CannotAssignFieldParameter)assignError)._parameterName);
                case 3:
                    return string.Format(
                        "Parameter '{0}' is not evaluated",
                        ((IterateColumn.ParameterAssignError.ParameterIsNotEvaluated)assignError)._parameterName);
                case 4:
                    // The inner error's own message is used as it is, without a parameter name.
                    return ((IterateColumn.ParameterAssignError.ErrorWhenAssigningParameter)assignError)._error.Message;
                // Tag 0 and any tag not listed are cast to CannotFindParameterInProject; the cast
                // throws if the value is a different case.
                default:
                    {
                        IterateColumn.ParameterAssignError.CannotFindParameterInProject cannotFind =
                            (IterateColumn.ParameterAssignError.CannotFindParameterInProject)assignError;
                        return string.Format(
                            "Parameter '{0}' cannot be found in {1}",
                            cannotFind._parameterName,
                            cannotFind._locationDescription);
                    }
            }
        }

        /// <summary>
        /// Sorts the outcome of one model run, given the cancel flag, the execution errors, the
        /// extra warnings and the optional result table. The checks run in a fixed order:
        /// cancellation beats errors, and errors beat a missing table, so a cancelled run that also
        /// reported errors gives IterationCancelled. A result dataset of length 0 becomes Ok None,
        /// the empty signal that every RepeatWhile mode tests.
        /// </summary>
        internal static Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>> runIteration(
            Model calledModel,
            ParameterBase[] parametersWithValues,
            bool isCanceled,
            Error[] executionErrors,
            Warning[] additionalWarnings,
            FSharpOption<Table> resultTable)
        {
            FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError> result;
            if (isCanceled)
            {
                // The shared IterationCancelled instance is returned, so nothing about the run is
                // kept.
                result = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewError(RepeatError.IterationCancelled);
            }
            // Any form of error... internal module or data driver error => fail
            else if (executionErrors.Length > 0)
            {
                // Only on the error path, ApplyParameters is called with the assigned values as an
                // F# list. Its returned parameters are stored next to the values passed in, so the
                // error shows both.
                ParameterBase[] modelParameters = calledModel.ApplyParameters(ListModule.OfArray(parametersWithValues));
                result = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewError(RepeatError.NewErrorDuringIteration(
                    calledModel.Location,
                    executionErrors,
                    parametersWithValues,
                    modelParameters));
            }
            // Require that a result table is defined.
            else if (resultTable == null)
            {
                // A run with no errors but no result table fails, and the error carries the called
                // model's location description.
                result = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewError(RepeatError.NewNoResultTableDefined(calledModel.Location.Description));
            }
            else
            {
                Table value = resultTable.Value;
                // Length 0 is the only emptiness test. A non-empty dataset is passed on as Some
                // and becomes the next run's input in runIterationStep.
                FSharpOption<Dataset> item = value.Output.Dataset.Length == 0 ? null : FSharpOption<Dataset>.Some(value.Output.Dataset);
                result = FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>.NewOk(new Tuple<FSharpOption<Dataset>, Warning[]>(
                    item,
                    additionalWarnings));
            }

            // Wrapped in a Ply that is already complete, so it can be returned from a Ply body
            // without waiting.
            return new Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>(result);
        }

        /// <summary>
        /// Packs one iteration's model run into a RunModelBody and starts it as a task. The input
        /// dataset is the previous run's result, or the action's input on the first run.
        /// </summary>
        internal static Task<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>> runModel(
            FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run,
            Model calledModel,
            EvaluationContext context,
            ParameterBase[] parametersWithValues,
            FSharpOption<Dataset> inputDataset)
        {
            return TplPrimitives.runAsTask<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>(
                new RunModelBody(run, calledModel, context, parametersWithValues, inputDataset));
        }

        /// <summary>
        /// AppendAndReturnAllResults mode. A non-empty result is pushed onto the head of
        /// ResultDatasets and the loop keeps running. The first empty result ends the loop, with
        /// all kept results appended into one field array.
        /// </summary>
        internal static RepeatState stateNotEmptyAppend(
            CancellationToken token,
            FSharpOption<Dataset> resultDataset,
            RepeatRunningState runningState)
        {
            if (resultDataset == null)
            {
                // Cons puts the newest result first, so the list is reversed to restore run order.
                // Results d1, d2 and d3 are stored as [d3; d2; d1] and handed on as the fields of
                // d1, d2 and d3.
                FSharpList<Field[]> fieldsList = ListModule.Reverse<Field[]>(ListModule.Map<Dataset, Field[]>(
                    FSharpFunc<Dataset, Field[]>.FromConverter(dataset => dataset.Fields),
                    runningState.ResultDatasets));
                // appendMany receives the cancellation token together with the field arrays in run
                // order.
                Field[] fields = DatasetModule.appendMany(token, fieldsList);
                return RepeatState.NewFinished(FSharpOption<Field[]>.Some(fields));
            }

            // The remaining count and the input are left unchanged here; runIterationStep
            // decreases the count and replaces the input afterwards.
            return RepeatState.NewRunning(new RepeatRunningState(
                runningState.RemainingIterations,
                FSharpList<Dataset>.Cons(resultDataset.Value, runningState.ResultDatasets),
                runningState.InputDataset));
        }

        /// <summary>
        /// DontReturnResult mode of repeat-until. The first empty result finishes with no fields
        /// (None). Any other result keeps the running state unchanged, so no results are kept. The
        /// method is generic over the payload because it only tests whether the option is present.
        /// </summary>
        internal static RepeatState stateNotEmpty<T>(FSharpOption<T> resultDataset, RepeatRunningState runningState)
        {
            if (resultDataset == null)
            {
                return RepeatState.NewFinished(null);
            }
            return RepeatState.NewRunning(runningState);
        }

        /// <summary>
        /// ReturnLastNotEmptyResult mode. It keeps only the latest non-empty result as a
        /// one-element list. On the first empty result it finishes with that kept result's fields.
        /// </summary>
        internal static RepeatState stateNotEmptyReturn(FSharpOption<Dataset> resultDataset, RepeatRunningState runningState)
        {
            if (resultDataset == null)
            {
                FSharpOption<Dataset> lastDataset = ListModule.TryHead<Dataset>(runningState.ResultDatasets);
                // If the very first run is empty, nothing has been kept, so the loop finishes with
                // an empty field array, not None.
                Field[] fields = lastDataset == null ? new Field[0] : lastDataset.Value.Fields;
                return RepeatState.NewFinished(FSharpOption<Field[]>.Some(fields));
            }

            // The list is rebuilt from Empty each time, so earlier results are dropped and at most
            // one is kept.
            return RepeatState.NewRunning(new RepeatRunningState(
                runningState.RemainingIterations,
                FSharpList<Dataset>.Cons(resultDataset.Value, FSharpList<Dataset>.Empty),
                runningState.InputDataset));
        }

        /// <summary>
        /// Starts a DelayBody for the IsEmpty mode, passing it the optional wait, this run's
        /// result, the running state and the cancellation token.
        /// </summary>
        internal static Task<RepeatState> delay<T>(
            FSharpOption<TimeSpan> delay,
            FSharpOption<T> resultDataset,
            RepeatRunningState runningState,
            CancellationToken token)
        {
            return TplPrimitives.runAsTask<RepeatState>(new DelayBody<T>(delay, resultDataset, runningState, token));
        }

        /// <summary>
        /// Starts a DelayReturnBody for the IsEmptyReturn mode. C# prefers this non-generic
        /// overload for a FSharpOption&lt;Dataset&gt; argument, so the plain delay call in
        /// determineIterationState lands here. The IsEmpty branch names delay&lt;Dataset&gt;
        /// explicitly to reach DelayBody.
        /// </summary>
        internal static Task<RepeatState> delay(
            FSharpOption<TimeSpan> delay,
            FSharpOption<Dataset> resultDataset,
            RepeatRunningState runningState,
            CancellationToken token)
        {
            return TplPrimitives.runAsTask<RepeatState>(new DelayReturnBody(delay, resultDataset, runningState, token));
        }

        /// <summary>
        /// Chooses the next RepeatState from the mode and this run's result. The three NotEmpty
        /// modes decide at once and are wrapped in completed tasks. The two IsEmpty modes go
        /// through the delay bodies and may wait.
        /// </summary>
        internal static Task<RepeatState> determineIterationState(
            CancellationToken token,
            RepeatWhile repeatWhile,
            FSharpOption<Dataset> resultDataset,
            RepeatRunningState runningState)
        {
            Task<RepeatState> task;
            if (repeatWhile.IsIsEmptyReturn)
            {
                RepeatWhile.IsEmptyReturn isEmptyReturn2 = (RepeatWhile.IsEmptyReturn)repeatWhile;
                task = delay(isEmptyReturn2._delay, resultDataset, runningState, token);
            }
            else if (repeatWhile.IsNotEmptyAppend)
            {
                task = Task.FromResult<RepeatState>(stateNotEmptyAppend(token, resultDataset, runningState));
            }
            else if (repeatWhile.IsNotEmpty)
            {
                task = Task.FromResult<RepeatState>(stateNotEmpty<Dataset>(resultDataset, runningState));
            }
            else if (repeatWhile.IsNotEmptyReturn)
            {
                task = Task.FromResult<RepeatState>(stateNotEmptyReturn(resultDataset, runningState));
            }
            else
            {
                // The final else is cast to IsEmpty, since the other four tags are tested first.
                RepeatWhile.IsEmpty isEmpty = (RepeatWhile.IsEmpty)repeatWhile;
                task = delay<Dataset>(isEmpty._delay, resultDataset, runningState, token);
            }
            return task;
        }

        /// <summary>
        /// One pass of the loop. If the remaining count has reached 0, the step fails with
        /// IterationLimitExceeded before running anything. Otherwise it runs the model on the
        /// current input, adds the run's warnings to the shared list and lets
        /// determineIterationState choose the next state. For a Running next state it decreases the
        /// count and stores this run's result as the next input.
        /// </summary>
        internal static Task<FSharpResult<RepeatState, RepeatError>> runIterationStep(
            RepeatRunningState runningState,
            RepeatConfig config,
            Model calledModel,
            ParameterBase[] parametersWithValues,
            List<Warning> allWarnings)
        {
            FSharpOption<int> remainingIterations = runningState.RemainingIterations;
            // For example, a limit of 3 starts the count at 3. Three runs take it down to 2, 1 and
            // 0, and the fourth step stops here, so at most three runs happen. With no limit
            // (None) this check never fires.
            if (remainingIterations != null && remainingIterations.Value == 0)
            {
                string calledModuleName;
                // The error names the called unit by its module name or, for a project, its file
                // path, both evaluated against the calling model's parameters. Any other unit type
                // is a system failure.
                switch (config.CallableUnitDefinition.Type)
                {
                    case CallableUnitType.Module:
                        calledModuleName = config.CallableUnitDefinition.ModuleName.GetTextValue(config.Context.Model.Parameters, null);
                        break;
                    case CallableUnitType.Project:
                        calledModuleName = config.CallableUnitDefinition.ProjectFileName.GetPathValue(config.Context.Model.Parameters, null);
                        break;
                    default:
                        calledModuleName = Helper.systemfail<string>("Invalid callable unit type");
                        break;
                }
                return Task.FromResult(FSharpResult<RepeatState, RepeatError>.NewError(
                    RepeatError.NewIterationLimitExceeded(calledModuleName, config.CallableUnitDefinition.TypeName)));
            }

            return Helper.taskResult.Bind<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError, RepeatState>(
                runModel(config.RunModelFunction, calledModel, config.Context, parametersWithValues, runningState.InputDataset),
                FSharpFunc<Tuple<FSharpOption<Dataset>, Warning[]>, Task<FSharpResult<RepeatState, RepeatError>>>.FromConverter(modelResult =>
                {
                    Warning[] warnings = modelResult.Item2;
                    FSharpOption<Dataset> resultDataset = modelResult.Item1;
                    // Warnings are added before the next state is chosen, so the warnings of the
                    // run that ends the loop are kept as well. An Error result from the run skips
                    // this step, and the Error cases carry no warnings.
                    allWarnings.AddRange(warnings);
                    // The next state is a plain task; it is bound as an Ok result (an exception, the
                    // cancelled delay among them, passes as it is).
                    return Helper.taskResult.Bind<RepeatState, RepeatError, RepeatState>(
                        determineIterationState(
                            config.Context.CancellationToken,
                            config.RepeatWhile,
                            resultDataset,
                            runningState).ContinueWith(t => FSharpResult<RepeatState, RepeatError>.NewOk(t.GetAwaiter().GetResult()), TaskContinuationOptions.ExecuteSynchronously),
                        FSharpFunc<RepeatState, Task<FSharpResult<RepeatState, RepeatError>>>.FromConverter(nextState =>
                        {
                            RepeatState repeatState;
                            // Only Running is rebuilt. ResultDatasets comes from the chosen state,
                            // so appended or replaced results survive. The count drops by one
                            // through Option.map, with None staying None, and this run's result,
                            // Some or None, becomes the next input.
                            if (nextState is RepeatState.Running running)
                            {
                                RepeatRunningState current = running.item;
                                repeatState = RepeatState.NewRunning(new RepeatRunningState(
                                    OptionModule.Map<int, int>(FSharpFunc<int, int>.FromConverter(i => i - 1), current.RemainingIterations),
                                    current.ResultDatasets,
                                    resultDataset));
                            }
                            else
                            {
                                // Finished and Failed pass through unchanged; once stored, they
                                // stop the loop.
                                repeatState = nextState;
                            }
                            return Task.FromResult(FSharpResult<RepeatState, RepeatError>.NewOk(repeatState));
                        }));
                }));
        }

        /// <summary>
        /// Writes a step's outcome into the shared state reference: an Error becomes a Failed state
        /// and an Ok stores its RepeatState. The loop condition in runIteration reads this
        /// reference, so writing a Failed or Finished value here ends the loop.
        /// </summary>
        internal static Ply<Unit> updateState(FSharpRef<RepeatState> state, FSharpResult<RepeatState, RepeatError> result)
        {
            if (result.IsError)
            {
                RepeatError item = result.ErrorValue;
                state.contents = RepeatState.NewFailed(item);
                return TplPrimitives.zero;
            }

            state.contents = result.ResultValue;
            return TplPrimitives.zero;
        }

        /// <summary>
        /// Drives the whole loop as one Ply body started with runAsTask. The state reference starts
        /// as Running with the configured limit, no kept results and the action's input dataset.
        /// whileLoop runs an IterationBody while the reference holds Running, and afterwards the
        /// final state is turned into the result.
        /// </summary>
        internal static Task<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>> runIteration(
            RepeatConfig config,
            Model calledModel,
            ParameterBase[] parametersWithValues)
        {
            return TplPrimitives.runAsTask<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>(
                FSharpFunc<Unit, Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>>.FromConverter(unit =>
                {
                    // One list shared by every step, so warnings pile up across runs in run order.
                    List<Warning> allWarnings = new List<Warning>();
                    Dataset inputDataset = config.InputMetaDataset.Dataset;
                    // The state reference is shared with the IterationBody instance and read after
                    // the loop. Both must see the same FSharpRef for the loop to stop.
                    FSharpRef<RepeatState> state = new FSharpRef<RepeatState>(RepeatState.NewRunning(new RepeatRunningState(
                        config.IterationLimit,
                        FSharpList<Dataset>.Empty,
                        FSharpOption<Dataset>.Some(inputDataset))));

                    return TplPrimitives.combine<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>(
                        TplPrimitives.whileLoop(
                            FSharpFunc<Unit, bool>.FromConverter(u => state.contents is RepeatState.Running),
                            new IterationBody(config, calledModel, parametersWithValues, allWarnings, state)),
                        FSharpFunc<Unit, Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>>.FromConverter(u =>
                        {
                            RepeatState repeatState = state.contents;
                            FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError> result;

                            if (repeatState is RepeatState.Failed failed)
                            {
                                // A Failed state becomes the Error of the whole loop, and the
                                // warnings gathered so far are dropped.
                                result = FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>.NewError(failed.item);
                            }
                            else if (repeatState is RepeatState.Running)
                            {
                                // The loop exits only when the reference does not hold Running, so
                                // this branch guards against that with a system failure.
                                result = Helper.systemfail<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>("Running state was never assigned to False");
                            }
                            else
                            {
                                RepeatState.Finished finished = (RepeatState.Finished)repeatState;
                                FSharpOption<Field[]> item = finished.item;
                                // Finished carries the fields to output, or None, and is paired
                                // with every warning gathered.
                                result = FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>.NewOk(
                                    new Tuple<FSharpOption<Field[]>, Warning[]>(item, allWarnings.ToArray()));
                            }

                            return new Ply<FSharpResult<Tuple<FSharpOption<Field[]>, Warning[]>, RepeatError>>(result);
                        }));
                }));
        }

        /// <summary>
        /// Turns the action's repeat type and mode into a RepeatWhile. Repeat-until modes need no
        /// delay and succeed for every known mode. Repeat-while modes check the optional delay
        /// first. An unknown type or mode raises a system failure.
        /// </summary>
        internal static FSharpResult<RepeatWhile, RepeatError> repeatWhile(ParameterCollection parameters, RepeatAction action)
        {
            RepeatType repeatType = action.RepeatType;
            FSharpResult<RepeatWhile, RepeatError> result;
            switch (repeatType)
            {
                case RepeatType.RepeatUntil:
                    {
                        RepeatWhile repeatWhile2;
                        // For repeat-until, DontReturnResult becomes NotEmpty,
                        // ReturnLastNotEmptyResult becomes NotEmptyReturn and
                        // AppendAndReturnAllResults becomes NotEmptyAppend.
                        switch (action.UntilRepeatMode)
                        {
                            case UntilRepeatMode.DontReturnResult:
                                repeatWhile2 = Repeat.RepeatWhile.NotEmpty;
                                break;
                            case UntilRepeatMode.ReturnLastNotEmptyResult:
                                repeatWhile2 = Repeat.RepeatWhile.NotEmptyReturn;
                                break;
                            case UntilRepeatMode.AppendAndReturnAllResults:
                                repeatWhile2 = Repeat.RepeatWhile.NotEmptyAppend;
                                break;
                            default:
                                repeatWhile2 = Helper.systemfail<RepeatWhile>("Invalid RepeatMode");
                                break;
                        }
                        result = FSharpResult<RepeatWhile, RepeatError>.NewOk(repeatWhile2);
                        break;
                    }
                case RepeatType.RepeatWhile:
                    {
                        // f is applied through Result.map, so it runs only after the delay has
                        // passed its check; with an invalid delay the while mode is never read.
                        FSharpFunc<FSharpOption<TimeSpan>, RepeatWhile> f = FSharpFunc<FSharpOption<TimeSpan>, RepeatWhile>.FromConverter(a =>
                        {
                            switch (action.WhileRepeatMode)
                            {
                                case WhileRepeatMode.DontReturnResult:
                                    return RepeatWhile.NewIsEmpty(a);
                                case WhileRepeatMode.ReturnFirstNotEmptyResult:
                                    return RepeatWhile.NewIsEmptyReturn(a);
                                default:
                                    return Helper.systemfail<RepeatWhile>("Invalid RepeatMode");
                            }
                        });
                        FSharpResult<FSharpOption<TimeSpan>, RepeatError> delay;
                        if (action.UseDelay)
                        {
                            // The delay is evaluated as a whole number of seconds against the
                            // model parameters and the action's first input.
                            int? intValue = action.Delay.GetIntValue(parameters, action.FirstInput);
                            // For example, 30 gives a 30-second TimeSpan. A missing value, 0 or a
                            // negative number fails the lower check, and 100000 fails the upper
                            // one, both with InvalidDelay.
                            bool flag = intValue.HasValue && intValue.GetValueOrDefault() >= 1;
                            if (flag)
                            {
                                bool flag2 = intValue.Value > 99999;
                                if (flag2)
                                {
                                    delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewError(
                                        RepeatError.InvalidDelay);
                                }
                                else
                                {
                                    TimeSpan delaySpan = TimeSpan.FromSeconds((double)intValue.Value);
                                    delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewOk(FSharpOption<TimeSpan>.Some(delaySpan));
                                }
                            }
                            else
                            {
                                delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewError(
                                    RepeatError.InvalidDelay);
                            }
                        }
                        else
                        {
                            // Without UseDelay the delay is None, which both IsEmpty cases then
                            // carry.
                            delay = FSharpResult<FSharpOption<TimeSpan>, RepeatError>.NewOk(null);
                        }
                        result = ResultModule.Map<FSharpOption<TimeSpan>, RepeatWhile, RepeatError>(f, delay);
                        break;
                    }
                default:
                    result = Helper.systemfail<FSharpResult<RepeatWhile, RepeatError>>("Invalid RepeatMode");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Checks the action and builds a RepeatConfig. The iteration limit is checked first, and
        /// only when UseFailAfterIterations is set. repeatWhile is called inside the bind on the
        /// limit, so it runs only after the limit is valid, and a bad limit is reported even if the
        /// delay is bad too.
        /// </summary>
        internal static FSharpResult<RepeatConfig, RepeatError> config(
            FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runFn,
            EvaluationContext context,
            RepeatAction action)
        {
            RepeatAction repeatAction = action;
            bool useFailAfterIterations = repeatAction.UseFailAfterIterations;
            FSharpResult<FSharpOption<int>, RepeatError> iterationLimit;
            if (useFailAfterIterations)
            {
                // For example, a limit of 5 gives Some 5, while 0, a negative number or no value
                // gives IterationLimitIsNotDefined.
                int? intValue = repeatAction.FailAfterIterations.GetIntValue(context.Model.Parameters, repeatAction.FirstInput);
                bool flag = !intValue.HasValue || intValue.GetValueOrDefault() < 1;
                if (flag)
                {
                    iterationLimit = FSharpResult<FSharpOption<int>, RepeatError>.NewError(
                        RepeatError.IterationLimitIsNotDefined);
                }
                else
                {
                    int iterationLimit3 = intValue.Value;
                    iterationLimit = FSharpResult<FSharpOption<int>, RepeatError>.NewOk(FSharpOption<int>.Some(iterationLimit3));
                }
            }
            else
            {
                // Without UseFailAfterIterations the limit is None, so RemainingIterations stays
                // None and the limit check in runIterationStep never fires.
                iterationLimit = FSharpResult<FSharpOption<int>, RepeatError>.NewOk(null);
            }

            return ResultModule.Bind<FSharpOption<int>, RepeatConfig, RepeatError>(
                FSharpFunc<FSharpOption<int>, FSharpResult<RepeatConfig, RepeatError>>.FromConverter(iterationLimit2 =>
                    ResultModule.Bind<RepeatWhile, RepeatConfig, RepeatError>(
                        FSharpFunc<RepeatWhile, FSharpResult<RepeatConfig, RepeatError>>.FromConverter(whileCondition =>
                        {
                            // The first input serves twice: as the metadataset for parameter
                            // assignment and as the source of the first run's input dataset and of
                            // the fields passed through when no fields are returned.
                            MetaDataset inputMetaDataset = repeatAction.FirstInput;
                            EvaluationContext context2 = context;
                            CallableUnitDefinition callableUnitDefinition = repeatAction.CallableUnitDefinition;
                            CallParameterCollection iterationParameters = repeatAction.CallParameters;
                            FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runModelFunction = runFn;
                            RepeatWhile repeatWhile2 = whileCondition;
                            // An explicit table name is kept only when the action does not use the
                            // default result table.
                            FSharpOption<string> resultTableName = repeatAction.UseDefaultResultTable ? null : FSharpOption<string>.Some(repeatAction.ResultTableName);
                            return FSharpResult<RepeatConfig, RepeatError>.NewOk(new RepeatConfig(
                                inputMetaDataset,
                                context2,
                                callableUnitDefinition,
                                iterationParameters,
                                runModelFunction,
                                repeatWhile2,
                                iterationLimit2,
                                resultTableName
                                ));
                        }),
                        repeatWhile(context.Model.Parameters, repeatAction))),
                iterationLimit);
        }

        [Serializable]
        internal sealed partial class RunBody : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// Arguments captured for the Unit-to-Ply body that Run starts through runAsTask.
            /// </summary>
            public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runFn;
            public EvaluationContext context;
            public RepeatAction action;

            internal RunBody(
                FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> runFn,
                EvaluationContext context,
                RepeatAction action)
            {
                this.runFn = runFn;
                this.context = context;
                this.action = action;
            }
        }

        [Serializable]
        internal sealed partial class RunModelBody : FSharpFunc<Unit, Ply<FSharpResult<Tuple<FSharpOption<Dataset>, Warning[]>, RepeatError>>>
        {
            /// <summary>
            /// Arguments captured for one iteration's model run, which runModel starts as a task;
            /// inputDataset is the previous run's result or the action's first input.
            /// </summary>
            public FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run;
            public Model calledModel;
            public EvaluationContext context;
            public ParameterBase[] parametersWithValues;
            public FSharpOption<Dataset> inputDataset;

            internal RunModelBody(
                FSharpFunc<Model, Task<Tuple<bool, Error[], Warning[], FSharpOption<Table>>>> run,
                Model calledModel,
                EvaluationContext context,
                ParameterBase[] parametersWithValues,
                FSharpOption<Dataset> inputDataset)
            {
                this.run = run;
                this.calledModel = calledModel;
                this.context = context;
                this.parametersWithValues = parametersWithValues;
                this.inputDataset = inputDataset;
            }
        }

        [Serializable]
        internal sealed partial class IterationBody : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Arguments captured for each pass of the loop in runIteration: the config, the
            /// prepared called model and the assigned parameters.
            /// </summary>
            public RepeatConfig config;
            public Model calledModel;
            public ParameterBase[] parametersWithValues;
            /// <summary>
            /// The same list instance that runIteration turns into the final warnings array after
            /// the loop.
            /// </summary>
            public List<Warning> allWarnings;
            /// <summary>
            /// The same reference that the loop condition in runIteration reads, so the loop ends
            /// on whatever non-Running state ends up here.
            /// </summary>
            public FSharpRef<RepeatState> state;

            internal IterationBody(
                RepeatConfig config,
                Model calledModel,
                ParameterBase[] parametersWithValues,
                List<Warning> allWarnings,
                FSharpRef<RepeatState> state)
            {
                this.config = config;
                this.calledModel = calledModel;
                this.parametersWithValues = parametersWithValues;
                this.allWarnings = allWarnings;
                this.state = state;
            }
        }

        [Serializable]
        internal sealed partial class DelayBody<T> : FSharpFunc<Unit, Ply<RepeatState>>
        {
            /// <summary>
            /// Arguments captured by delay&lt;T&gt; for the IsEmpty mode: the optional wait, this
            /// run's result, the running state and the cancellation token.
            /// </summary>
            public FSharpOption<TimeSpan> delay;
            public FSharpOption<T> resultDataset;
            public RepeatRunningState runningState;
            public CancellationToken token;

            internal DelayBody(
                FSharpOption<TimeSpan> delay,
                FSharpOption<T> resultDataset,
                RepeatRunningState runningState,
                CancellationToken token)
            {
                this.delay = delay;
                this.resultDataset = resultDataset;
                this.runningState = runningState;
                this.token = token;
            }
        }

        [Serializable]
        internal sealed partial class DelayReturnBody : FSharpFunc<Unit, Ply<RepeatState>>
        {
            /// <summary>
            /// Arguments captured by the non-generic delay for the IsEmptyReturn mode; here
            /// resultDataset stays typed as a Dataset option.
            /// </summary>
            public FSharpOption<TimeSpan> delay;
            public FSharpOption<Dataset> resultDataset;
            public RepeatRunningState runningState;
            public CancellationToken token;

            internal DelayReturnBody(
                FSharpOption<TimeSpan> delay,
                FSharpOption<Dataset> resultDataset,
                RepeatRunningState runningState,
                CancellationToken token)
            {
                this.delay = delay;
                this.resultDataset = resultDataset;
                this.runningState = runningState;
                this.token = token;
            }
        }
    }
}
