/*
 * Evaluates a shared-memory action that remembers, recalls or lists values stored under text keys,
 * and turns the outcome into output fields. Evaluate runs EvaluateBody as a task, and the work
 * proceeds through chained FSharpFunc continuation objects that carry the action, token,
 * parameters and command along. A remember request passes through CheckKeyNotEmpty, CheckKeyStart
 * and CheckKeyEnd in that order before RememberValue, each step linked to the next with
 * TplPrimitives.combine. SetRecallFields and SetListFields write their fields into newFields, a
 * reference cell that BuildResult reads to form the final ActionResult together with the collected
 * warnings.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Errors;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static partial class SharedMemory
    {
        /// <summary>
        /// Picks the output column name from the command's ColumnNameOption, wraps the recalled
        /// value in a ConstantColumn, and stores the fields in newFields. Appending keeps the
        /// existing fields and adds one column sized to the input, while not appending replaces
        /// everything with a single one-row field.
        /// </summary>
        internal static Ply<Unit> SetRecallFields(SharedMemoryAction action, int length, CancellationToken token, ParameterCollection parameters, SharedMemoryCommandRecall recallCommand, string key, FSharpRef<Field[]> newFields, Cell value)
        {
            string columnName;
            int separatorIndex;
            string name;
            switch (recallCommand.ColumnNameOption)
            {
            case SharedMemoryRecallColumnNameOption.ShortKey:
                // ShortKey uses only the text after the last occurrence of the separator returned
                // by fp.cja(-1604462849), the same separator the remember checks forbid at either
                // end of a key.
                separatorIndex = key.LastIndexOf(fp.cja(-1604462849));
                // A key with no separator is used whole, so ShortKey and FullKey give the same
                // name for it.
                if (separatorIndex == -1)
                {
                    name = key;
                }
                else
                {
                    name = key.Substring(separatorIndex + 1);
                }
                break;
            case SharedMemoryRecallColumnNameOption.FullKey:
                name = key;
                break;
            case SharedMemoryRecallColumnNameOption.Custom:
                // Custom evaluates the command's column-name expression against the parameters and
                // the action's first input, cast to MetaDataset.
                name = recallCommand.ColumnName.GetTextValue(parameters, (MetaDataset)((ActionBase)action).FirstInput);
                break;
            default:
                // An unknown option fails through Helper.systemfail, whose string type parameter
                // lets it stand as an assignment so every branch sets name.
                name = Helper.systemfail<string>(fp.cja(-1604498745));
                break;
            }
            columnName = name;
            Field[] fields;
            if (recallCommand.AppendColumn)
            {
                // An empty input still gets a one-row column; for example, length 0 gives 1 row
                // and length 250 gives 250 rows of the same value.
                int rowCount = length == 0 ? 1 : length;
                Field field = ((ActionBase)action).NewField(columnName, new ConstantColumn(rowCount, value), (string)null, default(int?), default(ColumnFormat?));
                // Passes the current fields, the new single field, the CopyFields closure and the
                // token to Append.coi, which returns the array that replaces newFields.contents.
                fields = Append.coi(newFields.contents, new Field[1] { field }, CopyFields.Instance, token);
            }
            else
            {
                // Without appending, the input columns are dropped and the result is one row
                // holding only the recalled value.
                fields = new Field[1] { ((ActionBase)action).NewField(columnName, new ConstantColumn(1, value), (string)null, default(int?), default(ColumnFormat?)) };
            }
            // Writing into the shared reference cell is what makes these fields visible to
            // BuildResult later.
            newFields.contents = fields;
            return TplPrimitives.zero;
        }

        /// <summary>
        /// Builds four parallel columns with one row per stored entry, then lets ListFieldSequence
        /// decide which of them become output fields.
        /// </summary>
        internal static Ply<Unit> SetListFields(SharedMemoryAction action, SharedMemoryCommandList listCommand, FSharpRef<Field[]> newFields, List<(string, Cell, string, DateTime?)> entries)
        {
            ProtoColumn pcKey = new ProtoColumn(fp.cja(-1604498700));
            ColumnBuilder pcValue = new ColumnBuilder(fp.cja(-1604498694));
            ProtoColumn pcTimestamp = new ProtoColumn(fp.cja(-1604498802));
            ColumnBuilder pcChangedBy = new ColumnBuilder(fp.cja(-1604498787));
            // AddListRow adds to all four builders for every entry, so their row counts stay equal
            // and follow the order of the entries list.
            SeqModule.Iterate<(string, Cell, string, DateTime?)>(new AddListRow(pcKey, pcValue, pcTimestamp, pcChangedBy), entries);
            // The sequence is materialised into an array before NewFields runs, so ToField is
            // called on each builder exactly once here.
            newFields.contents = ((ActionBase)action).NewFields(SeqModule.ToArray<Field>(new ListFieldSequence(listCommand, pcKey, pcValue, pcTimestamp, pcChangedBy, 0, null)));
            return TplPrimitives.zero;
        }

        /// <summary>
        /// Starts EvaluateBody through Ply's task runner and returns its ActionResult as a Task.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static Task<ActionResult> Evaluate(EvaluationContext context, SharedMemoryAction action)
        {
            return TplPrimitives.runAsTask<ActionResult>(new EvaluateBody(context, action));
        }

        [Serializable]
        internal sealed partial class AwaitLongContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Awaiter of a task producing a long, kept so the continuation can read the result
            /// once it resumes.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<long> awt;

            [DebuggerNonUserCode]
            internal AwaitLongContinuation(TaskAwaiter<long> awt)
            { this.awt = awt; }
        }


        [Serializable]
        internal sealed partial class ListContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Values carried across the await on the list lookup, so the list step can build
            /// fields after resuming.
            /// </summary>
            public SharedMemoryAction action;
            public FSharpRef<Field[]> newFields;
            public SharedMemoryCommandList listCommand;
            /// <summary>
            /// Awaiter for the list of entries, each a tuple of key, value, changed-by text and
            /// optional change time.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<List<(string, Cell, string, DateTime?)>> awt;

            [DebuggerNonUserCode]
            internal ListContinuation(SharedMemoryAction action, FSharpRef<Field[]> newFields, SharedMemoryCommandList listCommand, TaskAwaiter<List<(string, Cell, string, DateTime?)>> awt)
            {
                this.action = action;
                this.newFields = newFields;
                this.listCommand = listCommand;
                this.awt = awt;
            }
        }


        /// <summary>
        /// Appends one stored entry as a row across the key, value, timestamp and changed-by
        /// columns.
        /// </summary>
        [Serializable]
        internal sealed class AddListRow : FSharpFunc<(string, Cell, string, DateTime?), Unit>
        {
            public ProtoColumn pcKey;
            public ColumnBuilder pcValue;
            public ProtoColumn pcTimestamp;
            public ColumnBuilder pcChangedBy;

            [DebuggerNonUserCode]
            internal AddListRow(ProtoColumn pcKey, ColumnBuilder pcValue, ProtoColumn pcTimestamp, ColumnBuilder pcChangedBy)
            {
                this.pcKey = pcKey;
                this.pcValue = pcValue;
                this.pcTimestamp = pcTimestamp;
                this.pcChangedBy = pcChangedBy;
            }

            /// <summary>
            /// The entry tuple's positions are key, value, changed-by, then change time; Item3 and
            /// Item4 are not in field order.
            /// </summary>
            public override Unit Invoke((string, Cell, string, DateTime?) entry)
            {
                Cell value = entry.Item2;
                DateTime? changedTime = entry.Item4;
                string key = entry.Item1;
                string changedBy = entry.Item3;
                pcKey.Add(key);
                pcValue.Add(value);
                // Timestamps are stored as OLE Automation dates in decimal form; for example,
                // 1900-01-01 12:00 becomes 2.5.
                if (changedTime.HasValue)
                {
                    pcTimestamp.Add(System.Convert.ToDecimal(changedTime.Value.ToOADate()));
                }
                else
                {
                    // A missing time still adds an empty cell so the timestamp column keeps one
                    // row per key.
                    pcTimestamp.AddNothing();
                }
                // A null changed-by name becomes an empty cell rather than an empty text.
                pcChangedBy.Add(changedBy != null ? Cell.NewText(changedBy) : Cell.Nothing);
                // Unit is represented as null, the value this closure must return.
                return null;
            }
        }

        /// <summary>
        /// Hand-written state machine that yields the list output fields in order: key, value, then
        /// timestamp and changed-by only when ShowLastChangedTime is set, so it gives either two or
        /// four fields.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ListFieldSequence : GeneratedSequenceBase<Field>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public SharedMemoryCommandList listCommand;
            public ProtoColumn pcKey;
            public ColumnBuilder pcValue;
            public ProtoColumn pcTimestamp;
            public ColumnBuilder pcChangedBy;
            /// <summary>
            /// State counter: 0 before the key field, 1 after key, 2 after value, 3 after
            /// timestamp, 4 and 5 finished.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Field current;

            public ListFieldSequence(SharedMemoryCommandList listCommand, ProtoColumn pcKey, ColumnBuilder pcValue, ProtoColumn pcTimestamp, ColumnBuilder pcChangedBy, int pc, Field current)
            {
                this.listCommand = listCommand;
                this.pcKey = pcKey;
                this.pcValue = pcValue;
                this.pcTimestamp = pcTimestamp;
                this.pcChangedBy = pcChangedBy;
                this.pc = pc;
                this.current = current;
            }

            /// <summary>
            /// Each call with return value 1 publishes one field through current; a return of 0
            /// ends the sequence.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Field> next)
            {
                switch (this.pc)
                {
                case 1:
                    pc = 2;
                    current = pcValue.ToField();
                    return 1;
                case 2:
                    // The changed-by column is produced only together with the timestamp column,
                    // never on its own.
                    if (listCommand.ShowLastChangedTime)
                    {
                        pc = 3;
                        current = pcTimestamp.ToField();
                        return 1;
                    }
                    // Without timestamps the sequence ends after the value field and moves to the
                    // finished state 5.
                    pc = 5;
                    current = null;
                    return 0;
                case 3:
                    pc = 4;
                    current = pcChangedBy.ToField();
                    return 1;
                case 4:
                    pc = 5;
                    current = null;
                    return 0;
                case 5:
                    current = null;
                    return 0;
                // State 0, the starting state, falls to the default branch and yields the key
                // field first.
                default:
                    pc = 1;
                    current = pcKey.ToField();
                    return 1;
                }
            }

            /// <summary>
            /// Moving to state 5 makes every later GenerateNext return 0.
            /// </summary>
            public override void Close()
            { this.pc = 5; }

            /// <summary>
            /// There is nothing to release, so no close handling is requested.
            /// </summary>
            public override bool CheckClose
            {
                get { return false; }
            }

            [DebuggerNonUserCode]
            public override Field LastGenerated
            {
                get { return this.current; }
            }

            /// <summary>
            /// A fresh enumerator restarts at state 0 but shares the same builders, so enumerating
            /// again calls ToField on them again.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<Field> GetFreshEnumerator()
            { return new ListFieldSequence(listCommand, pcKey, pcValue, pcTimestamp, pcChangedBy, 0, null); }
        }

        /// <summary>
        /// Final step: packages the shared fields and warnings into the ActionResult.
        /// </summary>
        [Serializable]
        internal sealed class BuildResult : FSharpFunc<Unit, Ply<ActionResult>>
        {
            public List<string> warnings;
            public FSharpRef<Field[]> newFields;

            [DebuggerNonUserCode]
            internal BuildResult(List<string> warnings, FSharpRef<Field[]> newFields)
            {
                this.warnings = warnings;
                this.newFields = newFields;
            }

            public override Ply<ActionResult> Invoke(Unit _arg1)
            {
                // Warnings are copied only when this step runs, so warnings added by earlier steps
                // are included.
                string[] warningTexts = this.warnings.ToArray();
                // Passes an empty array for the Warning objects and null as the last ActionResult
                // argument.
                return new Ply<ActionResult>(new ActionResult(this.newFields.contents, warningTexts, new Warning[0], null));
            }
        }

        [Serializable]
        internal sealed partial class EvaluateBody : FSharpFunc<Unit, Ply<ActionResult>>
        {
            /// <summary>
            /// Evaluation context and action captured for the body that Evaluate runs.
            /// </summary>
            public EvaluationContext context;
            public SharedMemoryAction action;

            [DebuggerNonUserCode]
            internal EvaluateBody(EvaluationContext context, SharedMemoryAction action)
            {
                this.context = context;
                this.action = action;
            }
        }

        /// <summary>
        /// First key check for a remember request; it rejects an empty key before the later checks
        /// run.
        /// </summary>
        [Serializable]
        internal sealed class CheckKeyNotEmpty : FSharpFunc<Unit, Ply<Unit>>
        {
            public SharedMemoryAction action;
            public CancellationToken token;
            public SharedMemoryService service;
            public ParameterCollection parameters;
            public SharedMemoryCommandRemember rememberCommand;
            public string key;

            [DebuggerNonUserCode]
            internal CheckKeyNotEmpty(SharedMemoryAction action, CancellationToken token, SharedMemoryService service, ParameterCollection parameters, SharedMemoryCommandRemember rememberCommand, string key)
            {
                this.action = action;
                this.token = token;
                this.service = service;
                this.parameters = parameters;
                this.rememberCommand = rememberCommand;
                this.key = key;
            }

            public override Ply<Unit> Invoke(Unit _arg1)
            {
                // This check must come before CheckKeyEnd, whose Substring(key.Length - 1) throws
                // on an empty key.
                if (key.Length == 0)
                {
                    throw new Exception(fp.cja(-1604499150));
                }
                // Chains to the next check; the exception above stops the chain before anything is
                // stored.
                return TplPrimitives.combine(TplPrimitives.zero, new CheckKeyStart(action, token, service, parameters, rememberCommand, key));
            }
        }

        /// <summary>
        /// Second key check: rejects a key that begins with the separator that ShortKey recall
        /// splits on.
        /// </summary>
        [Serializable]
        internal sealed class CheckKeyStart : FSharpFunc<Unit, Ply<Unit>>
        {
            public SharedMemoryAction action;
            public CancellationToken token;
            public SharedMemoryService service;
            public ParameterCollection parameters;
            public SharedMemoryCommandRemember rememberCommand;
            public string key;

            [DebuggerNonUserCode]
            internal CheckKeyStart(SharedMemoryAction action, CancellationToken token, SharedMemoryService service, ParameterCollection parameters, SharedMemoryCommandRemember rememberCommand, string key)
            {
                this.action = action;
                this.token = token;
                this.service = service;
                this.parameters = parameters;
                this.rememberCommand = rememberCommand;
                this.key = key;
            }

            public override Ply<Unit> Invoke(Unit _arg2)
            {
                if (key.StartsWith(fp.cja(-1604462849)))
                {
                    throw new Exception(fp.cja(-1604498989));
                }
                return TplPrimitives.combine(TplPrimitives.zero, new CheckKeyEnd(action, token, service, parameters, rememberCommand, key));
            }
        }

        /// <summary>
        /// Third key check: rejects a key that ends with the separator, then hands over to
        /// RememberValue.
        /// </summary>
        [Serializable]
        internal sealed class CheckKeyEnd : FSharpFunc<Unit, Ply<Unit>>
        {
            public SharedMemoryAction action;
            public CancellationToken token;
            public SharedMemoryService service;
            public ParameterCollection parameters;
            public SharedMemoryCommandRemember rememberCommand;
            public string key;

            [DebuggerNonUserCode]
            internal CheckKeyEnd(SharedMemoryAction action, CancellationToken token, SharedMemoryService service, ParameterCollection parameters, SharedMemoryCommandRemember rememberCommand, string key)
            {
                this.action = action;
                this.token = token;
                this.service = service;
                this.parameters = parameters;
                this.rememberCommand = rememberCommand;
                this.key = key;
            }

            public override Ply<Unit> Invoke(Unit _arg2)
            {
                // Compares the key's last character with the separator, relying on
                // CheckKeyNotEmpty having ruled out an empty key.
                if (string.Equals(key.Substring(key.Length - 1), fp.cja(-1604462849)))
                {
                    throw new Exception(fp.cja(-1604499070));
                }
                // Only a key that passed all three checks reaches RememberValue.
                return TplPrimitives.combine(TplPrimitives.zero, new RememberValue(action, token, service, parameters, rememberCommand, key));
            }
        }

        [Serializable]
        internal sealed partial class RememberValue : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Values carried from the key checks into the step that stores the value.
            /// </summary>
            public SharedMemoryAction action;
            public CancellationToken token;
            public SharedMemoryService service;
            public ParameterCollection parameters;
            public SharedMemoryCommandRemember rememberCommand;
            public string key;

            [DebuggerNonUserCode]
            internal RememberValue(SharedMemoryAction action, CancellationToken token, SharedMemoryService service, ParameterCollection parameters, SharedMemoryCommandRemember rememberCommand, string key)
            {
                this.action = action;
                this.token = token;
                this.service = service;
                this.parameters = parameters;
                this.rememberCommand = rememberCommand;
                this.key = key;
            }
        }

        [Serializable]
        internal sealed partial class AwaitCellContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Awaiter of a task producing a Cell, kept so the continuation can read the value once
            /// it resumes.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Cell> awt;

            [DebuggerNonUserCode]
            internal AwaitCellContinuation(TaskAwaiter<Cell> awt)
            { this.awt = awt; }
        }

        [Serializable]
        internal sealed partial class RecallContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            /// <summary>
            /// Carries the values that the recall step needs across the await on the stored cell,
            /// including the input length used to size an appended column.
            /// </summary>
            public SharedMemoryAction action;
            public int length;
            public CancellationToken token;
            public ParameterCollection parameters;
            public FSharpRef<Field[]> newFields;
            public SharedMemoryCommandRecall recallCommand;
            public string key;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<Cell> awt;

            [DebuggerNonUserCode]
            internal RecallContinuation(SharedMemoryAction action, int length, CancellationToken token, ParameterCollection parameters, FSharpRef<Field[]> newFields, SharedMemoryCommandRecall recallCommand, string key, TaskAwaiter<Cell> awt)
            {
                this.action = action;
                this.length = length;
                this.token = token;
                this.parameters = parameters;
                this.newFields = newFields;
                this.recallCommand = recallCommand;
                this.key = key;
                this.awt = awt;
            }
        }

        /// <summary>
        /// Copies a Field array into a new array of the same length; the Field objects themselves
        /// are shared, not duplicated.
        /// </summary>
        [Serializable]
        internal sealed class CopyFields : FSharpFunc<Field[], Field[]>
        {
            [DebuggerNonUserCode]
            internal CopyFields() {}

            /// <summary>
            /// Single shared instance, passed to Append.coi by SetRecallFields so no new closure is
            /// allocated on each call.
            /// </summary>
            internal static readonly CopyFields Instance = new CopyFields();

            public override Field[] Invoke(Field[] field)
            {
                // A null array is rejected with ArgumentNullException before any copying starts.
                if (field != null)
                {
                }
                else
                {
                    throw new ArgumentNullException(fp.cja(-1604468466));
                }
                // The result always has the same length as the input, so an empty input gives an
                // empty array.
                Field[] array = new Field[field.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = field[i];
                }
                return array;
            }
        }
    }
}
