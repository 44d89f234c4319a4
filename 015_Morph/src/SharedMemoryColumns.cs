/*
 * Builds the output columns for shared memory actions and writes them into an FSharpRef<Field[]>,
 * which callers read after the step completes. AppendRecordValuesColumn collects each record's
 * Value into one named column and appends it to the current fields. BuildRecallColumn turns a
 * single recalled Cell into a constant column, named by the recall's naming option, and either
 * appends it or makes it the only field. BuildListColumns turns listed records into key and value
 * columns, adding time and author columns on request. All three finish synchronously with Ply's
 * zero, while RunSharedMemoryActionAsync runs SharedMemoryActionContinuation under runAsTask, and
 * ActionResultBuilder packages the final fields with the collected names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Ply;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.FSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.MutableStates;
using Morph.Engine;
using Morph.Engine.Types;

internal static partial class SharedMemoryColumns {
  /// <returns>Asynchronous computation (in sync.)</returns>
  internal static global::Ply.Ply<Unit> AppendRecordValuesColumn(global::System.Threading.CancellationToken token, string name, FSharpRef<Field[]> fields, List<SharedMemoryListRecord> records) {
    ColumnBuilder builder = new global::Morph.FSContracts.ColumnBuilder(name);
    // Iterate walks the list in order, so row i of the new column holds records[i].Value.
    global::Microsoft.FSharp.Collections.SeqModule.Iterate<SharedMemoryListRecord>(new SharedMemoryColumns.RecordValueAdder(builder), records);
    Field column = builder.ToField();
    // AppendFieldsParallel receives a copier that returns a new array holding the same Field
    // references.
    FSharpFunc<Field[], Field[]> duplicator = SharedMemoryColumns.FieldArrayDuplicator.Instance;
    // Assigning contents replaces the array that the caller will read, and the token lets the
    // append observe cancellation.
    fields.contents = FieldPadding.AppendFieldsParallel(fields.contents, new Field[] {
          column}, duplicator, token);
    return TplPrimitives.zero;
  }

  /// <returns>Asynchronous computation (in sync.)</returns>
  internal static global::Ply.Ply<Unit> BuildRecallColumn(SharedMemoryAction action, int rowCount, global::System.Threading.CancellationToken token, ParameterCollection parameters, SharedMemoryCommandRecall recall, string key, FSharpRef<Field[]> fields, Cell value) {
    string columnName;
    switch (recall.ColumnNameOption) {
    case global::Morph.CSContracts.SharedMemoryColumnNameOption.LastSubkey:
      // With no separator in the key, the whole key is the name. Otherwise the name starts one
      // character after the last separator's start, and it is empty when the key ends with a
      // one-character separator.
      int separatorIndex = key.LastIndexOf(StringLookup.LookupString(-1667707720));
      if (separatorIndex == -1) {
        columnName = key;
      } else {
        columnName = key.Substring(separatorIndex + 1);
      }
      break;
    case global::Morph.CSContracts.SharedMemoryColumnNameOption.FullKeyName:
      columnName = key;
      break;
    case global::Morph.CSContracts.SharedMemoryColumnNameOption.Custom:
      // The custom name is evaluated as text against the parameters and the action's first input.
      columnName = (recall.ColumnName.GetTextValue(parameters, action.FirstInput, false));
      break;
    default:
      // Any naming option not handled above goes to systemfail.
      columnName = global::Morph.FSContracts.Helper.systemfail<string>(StringLookup.LookupString(-1667739849));
      break; }
    FSharpRef<Field[]> target = fields;
    Field[] newFields;
    if (recall.AppendColumn) {
      int count;
      // The constant must match the existing row count to line up with the current fields. A count
      // of 0 is raised to 1, so rowCount 0 gives ConstantColumn(1, value) and rowCount 250 gives
      // ConstantColumn(250, value).
      if (rowCount == 0) {
        count = 1;
      } else {
        count = rowCount;
      }
      Field column = action.NewField(columnName, new ConstantColumn(count, value), null, null, null);
      // The cloner copies the array element by element. The Field objects themselves are shared
      // with the source array.
      FSharpFunc<Field[], Field[]> cloner = SharedMemoryColumns.FieldArrayCloner.Instance;
      newFields = FieldPadding.AppendFieldsParallel(fields.contents, new Field[] {
            column}, cloner, token);
    } else {
      // Without AppendColumn, the incoming fields are dropped and the result is one field with a
      // single row.
      newFields = new Field[] {
          action.NewField(columnName, new ConstantColumn(1, value), null, null, null)};
    }
    target.contents = newFields;
    return TplPrimitives.zero;
  }

  /// <returns>Asynchronous computation (in sync.)</returns>
  internal static global::Ply.Ply<Unit> BuildListColumns(SharedMemoryAction action, SharedMemoryCommandList command, FSharpRef<Field[]> fields, List<SharedMemoryListRecord> records) {
    // Key and time use ProtoColumn, while value and author use ColumnBuilder. The column names
    // come from StringLookup.
    ProtoColumn keyColumn = new global::Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667739836));
    ColumnBuilder valueBuilder = new global::Morph.FSContracts.ColumnBuilder(StringLookup.LookupString(-1667739790));
    ProtoColumn timeColumn = new global::Morph.FSContracts.ProtoColumn(StringLookup.LookupString(-1667739778));
    ColumnBuilder authorBuilder = new global::Morph.FSContracts.ColumnBuilder(StringLookup.LookupString(-1667739795));
    // One pass fills all four columns in step, so row i of each column comes from the same record.
    global::Microsoft.FSharp.Collections.SeqModule.Iterate<SharedMemoryListRecord>(new SharedMemoryColumns.ListRecordColumnFiller(keyColumn, valueBuilder, timeColumn, authorBuilder), records);
    FSharpRef<Field[]> target = fields;
    SharedMemoryAction owner = action;
    ArrayCollector<Field> collector = default(global::Microsoft.FSharp.Core.CompilerServices.ArrayCollector<Field>);
    collector.Add(keyColumn.ToField());
    collector.Add(valueBuilder.ToField());
    // The time and author columns are always filled but are only emitted when ShowLastChangedTime
    // is set, which keeps them after key and value.
    if (command.ShowLastChangedTime) {
      collector.Add(timeColumn.ToField());
      collector.Add(authorBuilder.ToField());
    }
    // NewFields is applied to the collected array, and the result replaces whatever the ref held
    // before.
    target.contents = (owner.NewFields(collector.Close()));
    return TplPrimitives.zero;
  }

  /// <returns>Asynchronous computation (in .NET task.)</returns>
  internal static global::System.Threading.Tasks.Task<ActionResult> RunSharedMemoryActionAsync(global::Morph.Engine.EvaluationContext context, SharedMemoryAction action) {
    return (global::Ply.TplPrimitives.runAsTask<ActionResult>(new SharedMemoryColumns.SharedMemoryActionContinuation(context, action)));
  }

  [global::System.Serializable]
  internal sealed partial class ListColumnsContinuation : FSharpFunc<Unit, Ply<Unit>> {
    /// <summary>
    /// Holds the action, target ref and list command that BuildListColumns takes, plus the awaiter
    /// of a pending record-list task.
    /// </summary>
    public SharedMemoryAction Action;
    public FSharpRef<Field[]> Fields;
    public SharedMemoryCommandList CommandList;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<List<SharedMemoryListRecord>> ListAwaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal ListColumnsContinuation(SharedMemoryAction action, FSharpRef<Field[]> fields, SharedMemoryCommandList commandList, global::System.Runtime.CompilerServices.TaskAwaiter<List<SharedMemoryListRecord>> listAwaiter) {
      this.Action = action;
      this.Fields = fields;
      this.CommandList = commandList;
      this.ListAwaiter = listAwaiter;
    }
  }

  /// <summary>
  /// Stateless copier shared through Instance. Invoke throws ArgumentNullException on a null array
  /// and otherwise returns a new array of the same length, holding the same references.
  /// </summary>
  [global::System.Serializable]
  internal sealed class FieldArrayCloner : FSharpFunc<Field[], Field[]> {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal FieldArrayCloner() {}

    internal static readonly SharedMemoryColumns.FieldArrayCloner Instance = new SharedMemoryColumns.FieldArrayCloner();

    public override Field[] Invoke(Field[] source) {
      if (object.ReferenceEquals(source, null)) {
        throw new global::System.ArgumentNullException(StringLookup.LookupString(-1667703484));}
      Field[] copy = new Field[source.Length];
      int i = 0;
      // Copies index 0 through Length - 1, so a zero-length source gives a new empty array.
      while (true) {
        if (i < copy.Length) {
          copy[i] = source[i];
          i = i + 1;
        } else {
          break;
        }
      }
      return copy;
    }
  }

  /// <summary>
  /// Iterate callback for AppendRecordValuesColumn that appends each record's Value to the shared
  /// builder.
  /// </summary>
  [global::System.Serializable]
  internal sealed class RecordValueAdder : FSharpFunc<SharedMemoryListRecord, Unit> {
    public ColumnBuilder Builder;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal RecordValueAdder(ColumnBuilder builder) {
      this.Builder = builder;
    }

    public override Unit Invoke(SharedMemoryListRecord record) {
      Builder.Add(record.Value);
      // Null is how F# Unit is represented at runtime, so returning null ends the callback.
      return null;
    }
  }

  [global::System.Serializable]
  internal sealed partial class CellAwaiterHolder : FSharpFunc<Unit, Ply<Unit>> {
    /// <summary>
    /// Holds the awaiter of a pending Cell task.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<Cell> Awaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal CellAwaiterHolder(global::System.Runtime.CompilerServices.TaskAwaiter<Cell> awaiter) {
      this.Awaiter = awaiter;
    }
  }

  [global::System.Serializable]
  internal sealed partial class RecordListContinuation : FSharpFunc<Unit, Ply<Unit>> {
    /// <summary>
    /// Holds the token, target ref and column name that AppendRecordValuesColumn takes, plus the
    /// awaiter of a pending record-list task.
    /// </summary>
    public global::System.Threading.CancellationToken Token;
    public FSharpRef<Field[]> Fields;
    public string Name;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<List<SharedMemoryListRecord>> ListAwaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal RecordListContinuation(global::System.Threading.CancellationToken token, FSharpRef<Field[]> fields, string name, global::System.Runtime.CompilerServices.TaskAwaiter<List<SharedMemoryListRecord>> listAwaiter) {
      this.Token = token;
      this.Fields = fields;
      this.Name = name;
      this.ListAwaiter = listAwaiter;
    }
  }

  /// <summary>
  /// Final step of a shared memory action, producing the ActionResult from the names list and the
  /// fields ref.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ActionResultBuilder : FSharpFunc<Unit, Ply<ActionResult>> {
    public List<string> Names;
    public FSharpRef<Field[]> Fields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal ActionResultBuilder(List<string> names, FSharpRef<Field[]> fields) {
      this.Names = names;
      this.Fields = fields;
    }

    public override Ply<ActionResult> Invoke(Unit unit) {
      // Names is copied when Invoke runs, so names added afterwards are not included.
      string[] names = Names.ToArray();
      // The fields are read from the ref at this moment, so the result includes every earlier
      // assignment to contents. No warnings are reported, and the last argument is null.
      return (new Ply<ActionResult>(new ActionResult(this.Fields.contents, names, new Warning[] {}, null)));
    }
  }

  [global::System.Serializable]
  internal sealed partial class RecallColumnContinuation : FSharpFunc<Unit, Ply<Unit>> {
    /// <summary>
    /// Holds the action, token, parameters, fields ref, recall command and key name that
    /// BuildRecallColumn takes, plus an int and the awaiter of a pending Cell task.
    /// </summary>
    public SharedMemoryAction Action;
    public int Index;
    public global::System.Threading.CancellationToken Token;
    public ParameterCollection Parameters;
    public FSharpRef<Field[]> Fields;
    public SharedMemoryCommandRecall Recall;
    public string Name;
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<Cell> Awaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal RecallColumnContinuation(SharedMemoryAction action, int index, global::System.Threading.CancellationToken token, ParameterCollection parameters, FSharpRef<Field[]> fields, SharedMemoryCommandRecall recall, string name, global::System.Runtime.CompilerServices.TaskAwaiter<Cell> awaiter) {
      this.Action = action;
      this.Index = index;
      this.Token = token;
      this.Parameters = parameters;
      this.Fields = fields;
      this.Recall = recall;
      this.Name = name;
      this.Awaiter = awaiter;
    }
  }

  [global::System.Serializable]
  internal sealed partial class CellContinuation : FSharpFunc<Unit, Ply<Unit>> {
    /// <summary>
    /// Holds the awaiter of a pending Cell task.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<Cell> Awaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal CellContinuation(global::System.Runtime.CompilerServices.TaskAwaiter<Cell> awaiter) {
      this.Awaiter = awaiter;
    }
  }

  [global::System.Serializable]
  internal sealed partial class LongContinuation : FSharpFunc<Unit, Ply<Unit>> {
    /// <summary>
    /// Holds the awaiter of a pending long task.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::System.Runtime.CompilerServices.TaskAwaiter<long> Awaiter;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal LongContinuation(global::System.Runtime.CompilerServices.TaskAwaiter<long> awaiter) {
      this.Awaiter = awaiter;
    }
  }

  /// <summary>
  /// Copies a field array in the same way as FieldArrayCloner. AppendRecordValuesColumn passes this
  /// instance to AppendFieldsParallel.
  /// </summary>
  [global::System.Serializable]
  internal sealed class FieldArrayDuplicator : FSharpFunc<Field[], Field[]> {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal FieldArrayDuplicator() {}

    internal static readonly SharedMemoryColumns.FieldArrayDuplicator Instance = new SharedMemoryColumns.FieldArrayDuplicator();

    public override Field[] Invoke(Field[] source) {
      if (object.ReferenceEquals(source, null)) {
        throw new global::System.ArgumentNullException(StringLookup.LookupString(-1667703484));}
      Field[] copy = new Field[source.Length];
      int i = 0;
      while (true) {
        if (i < copy.Length) {
          copy[i] = source[i];
          i = i + 1;
        } else {
          break;
        }
      }
      return copy;
    }
  }

  /// <summary>
  /// Iterate callback for BuildListColumns that adds one entry per record to each of the four
  /// columns.
  /// </summary>
  [global::System.Serializable]
  internal sealed class ListRecordColumnFiller : FSharpFunc<SharedMemoryListRecord, Unit> {
    public ProtoColumn KeyColumn;
    public ColumnBuilder ValueBuilder;
    public ProtoColumn TimeColumn;
    public ColumnBuilder AuthorBuilder;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal ListRecordColumnFiller(ProtoColumn keyColumn, ColumnBuilder valueBuilder, ProtoColumn timeColumn, ColumnBuilder authorBuilder) {
      this.KeyColumn = keyColumn;
      this.ValueBuilder = valueBuilder;
      this.TimeColumn = timeColumn;
      this.AuthorBuilder = authorBuilder;
    }

    public override Unit Invoke(SharedMemoryListRecord record) {
      KeyColumn.Add(record.Key);
      ValueBuilder.Add(record.Value);
      DateTime? modified = record.Modified;
      // Timestamps are stored as decimal OLE Automation dates, counted in days from 30 December
      // 1899. For example, noon on 1 January 1900 becomes 2.5.
      if (modified.HasValue) {
        TimeColumn.Add(System.Convert.ToDecimal(modified.Value.ToOADate()));
      } else {
        // A missing timestamp still adds an empty entry, which keeps the time column the same
        // length as the key column.
        TimeColumn.AddNothing();
        }
      string author = record.Author;
      // A null author becomes Cell.Nothing, so every record adds exactly one author row.
      AuthorBuilder.Add(author == null ? Cell.Nothing : Cell.NewText(author));
      return null;
    }
  }

  [global::System.Serializable]
  internal sealed partial class SharedMemoryActionContinuation : FSharpFunc<Unit, Ply<ActionResult>> {
    /// <summary>
    /// Closure passed to runAsTask by RunSharedMemoryActionAsync, capturing the evaluation context
    /// and the action.
    /// </summary>
    public EvaluationContext Context;
    public SharedMemoryAction Action;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal SharedMemoryActionContinuation(EvaluationContext context, SharedMemoryAction action) {
      this.Context = context;
      this.Action = action;
    }
  }
}
