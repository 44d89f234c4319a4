/*
 * Builds the dataset that answers a metadata query. It first emits table-level fields for the row
 * and column totals, then per-column fields for the name, the vocabulary symbol count and
 * vocabulary exactness. Each optional field is added by a closure that conses it onto an F# list
 * only when its MetadataAction flag is set, and each finished list is turned into a Field array.
 * BuildMetadataDataset chains these arrays into a lazy sequence and hands it to
 * DatasetModule.appendMany. The sequence holds the table-level array first, then one array per
 * selected field, or a single array of empty columns when no fields are selected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

#nullable disable
namespace Morph.Engine
{
  [CompilationMapping(SourceConstructFlags.Module)]
  internal static class Metadata
  {
    /// <summary>
    /// Whether the vocabulary of a compressed column is exact, otherwise nothing
    /// </summary>
    internal static Cell VocabularyExactCell(Field field)
    {
      // Only a CompressedColumn carries the exactness flag; any other column yields Cell.Nothing
      // rather than false.
      if (field.Column is CompressedColumn column)
      {
        bool valueOfColumn = column.IsVocabularyExact;
        return Cell.NewBoolean(valueOfColumn);
      }
      return Cell.Nothing;
    }

    /// <summary>
    /// Returns a closure rather than a list, so several conditional columns can be chained by
    /// feeding the list from one call into the next.
    /// </summary>
    internal static FSharpFunc<FSharpList<Field>, FSharpList<Field>> ConditionalEmptyColumn(bool condition, string name) => (FSharpFunc<FSharpList<Field>, FSharpList<Field>>) new Metadata.ConditionalEmptyField(condition, name);

    internal static FSharpFunc<FSharpList<Field>, FSharpList<Field>> ConditionalConstantColumn(
      bool condition,
      string name,
      Cell cell)
    {
      return (FSharpFunc<FSharpList<Field>, FSharpList<Field>>) new Metadata.ConditionalConstantField(condition, name, cell);
    }

    /// <summary>
    /// Processes meta data query
    /// </summary>
    /// <param name="context"/>
    /// <param name="action"/>
    [CompilationArgumentCounts(new int[] {1, 1})]
    internal static Field[] BuildMetadataDataset(EvaluationContext context, MetadataAction action)
    {
      // Properties supplies the dataset, the selected fields and a row count in one tuple; its
      // third item becomes the row-total value.
      Tuple<Dataset, Field[], int> properties = ((ActionBase) action).Properties;
      int rowCount = properties.Item3;
      Dataset dataset = properties.Item1;
      Field[] selectedFields = properties.Item2;
      FSharpList<Field> emptyList = FSharpList<Field>.Empty;
      bool totalRows = action.TotalRows;
      string table_row_count = (string) StringTable.brn(828338399);
      // Each step conses onto the front of the list. With both flags true the list ends as
      // [column-total field; row-total field], so toRevArray receives the last-added field first.
      // With both flags false the list stays empty and the table-level array has no fields.
      FSharpList<Field> rowFields = Metadata.ConditionalConstantColumn(totalRows, table_row_count, Cell.NewNumber(Convert.ToDecimal(rowCount))).Invoke(emptyList);

      bool totalColumns = action.TotalColumns;
      string table_column_count = (string) StringTable.brn(828338382);

      int columnCount = dataset.Width;

      Field[] tableMetadata = ListExt.toRevArray<Field>(Metadata.ConditionalConstantColumn(totalColumns, table_column_count, Cell.NewNumber(Convert.ToDecimal(columnCount))).Invoke(rowFields));
      FSharpFunc<Field, Field[]> mapping = (FSharpFunc<Field, Field[]>) new Metadata.ColumnMetadataMapper(action);
      IEnumerable<Field[]> columnSource;
      // When no fields are selected, the column part still yields one array carrying the same
      // flag-selected names, but with ConstantColumn.empty in place of values.
      if (selectedFields.Length > 0)
      {
          columnSource = SeqModule.Map<Field, Field[]>(mapping, (IEnumerable<Field>)selectedFields);
      }
      else
      {
          columnSource = (IEnumerable<Field[]>) new Metadata.EmptyTableMetadataSequence(action, 0, (Field[]) null);
      }
      IEnumerable<Field[]> columnMetadata = columnSource;
      // The sequence is lazy, so ColumnMetadataMapper runs for a field only when that element is
      // enumerated.
      return DatasetModule.appendMany(context.cdx, (IEnumerable<Field[]>) new Metadata.TableMetadataSequence(tableMetadata, columnMetadata, 0, (Field[]) null));
    }

    /// <summary>
    /// State machine that yields tableMetadata once, splices in every element of columnMetadata,
    /// then ends. State is 0 before the start, 1 after the table array, 2 after the splice and 3
    /// once closed.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    internal sealed class TableMetadataSequence : GeneratedSequenceBase<Field[]>
    {
      public Field[] tableMetadata;
      public IEnumerable<Field[]> columnMetadata;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int state;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Field[] current;

      public TableMetadataSequence(
        Field[] tableMetadata,
        IEnumerable<Field[]> columnMetadata,
        int state,
        Field[] current)
      {
        this.tableMetadata = tableMetadata;
        this.columnMetadata = columnMetadata;
        this.state = state;
        this.current = current;
      }

      /// <summary>
      /// Return codes follow GeneratedSequenceBase: 1 means current holds the next element, 2 means
      /// continue with the sequence placed in next, and 0 means finished. For two selected columns
      /// the sequence yields tableMetadata, then both column arrays, then stops.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<Field[]> next)
      {
        switch (this.state)
        {
          case 1:
            this.state = 2;
            next = this.columnMetadata;
            return 2;
          case 2:
            this.state = 3;
            this.current = (Field[]) null;
            return 0;
          case 3:
            this.current = (Field[]) null;
            return 0;
          default:
            this.state = 1;
            this.current = this.tableMetadata;
            return 1;
        }
      }

      /// <summary>
      /// Moving to state 3 makes every later GenerateNext call report the end.
      /// </summary>
      public override void Close() => this.state = 3;

      public override bool CheckClose => false;

      public override Field[] LastGenerated => this.current;

      /// <summary>
      /// A new instance starting at state 0 lets the sequence be enumerated again from the
      /// beginning; the captured array and sequence references are shared, not copied.
      /// </summary>
      public override IEnumerator<Field[]> GetFreshEnumerator() => (IEnumerator<Field[]>) new Metadata.TableMetadataSequence(this.tableMetadata, this.columnMetadata, 0, (Field[]) null);
    }

    [Serializable]
    internal sealed class ColumnMetadataMapper : FSharpFunc<Field, Field[]>
    {
      public MetadataAction action;

      internal ColumnMetadataMapper(MetadataAction action) => this.action = action;

      /// <summary>
      /// Builds up to three fields for one column from the action's flags; a false flag leaves its
      /// field out. With only ColumnNames and IsVocabularyExact set, the result holds the text name
      /// cell and the exactness cell.
      /// </summary>
      public override Field[] Invoke(Field field)
      {
        FSharpList<Field> fsharpList = FSharpList<Field>.Empty;
        bool columnNames = this.action.ColumnNames;
        string column_name = (string) StringTable.brn(828338196);
        FSharpList<Field> nameFields = Metadata.ConditionalConstantColumn(columnNames, column_name, Cell.NewText(field.Name)).Invoke(fsharpList);
        bool vocabularySymbolCount = this.action.VocabularySymbolCount;
        string symbol_count = (string) StringTable.brn(828338186);
        // GetVocabulary is called whether or not the symbol count is requested, and the length of
        // its array becomes the count.
        int count = field.Column.GetVocabulary().Length;
        FSharpList<Field> meta1 = Metadata.ConditionalConstantColumn(vocabularySymbolCount, symbol_count, Cell.NewNumber(Convert.ToDecimal(count))).Invoke(nameFields);
        bool exactVocabulary = this.action.IsVocabularyExact;
        string exact_vocabulary = (string) StringTable.brn(828338210);
        // For a column that is not compressed, this field, when requested, carries Cell.Nothing.
        FSharpList<Field> meta2 = Metadata.ConditionalConstantColumn(exactVocabulary, exact_vocabulary, Metadata.VocabularyExactCell(field)).Invoke(meta1);
        return ListExt.toRevArray<Field>(meta2);
      }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    internal sealed class EmptyTableMetadataSequence : GeneratedSequenceBase<Field[]>
    {
      public MetadataAction action;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int state;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Field[] current;

      public EmptyTableMetadataSequence(MetadataAction action, int state, Field[] current)
      {
        this.action = action;
        this.state = state;
        this.current = current;
      }

      /// <summary>
      /// The first call (state 0) yields one array and moves to state 1. Any later call moves to
      /// state 2 and falls through to clear current and return 0.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<Field[]> next)
      {
        switch (this.state)
        {
          case 1:
            this.state = 2;
            break;
          case 2:
            break;
          default:
            this.state = 1;
            FSharpList<Field> emptyList = FSharpList<Field>.Empty;
            bool columnNames = this.action.ColumnNames;
            string column_name = (string) StringTable.brn(828338196);
            // Uses the same name strings as ColumnMetadataMapper, so these empty fields have the
            // same names as the fields built for real columns.
            FSharpList<Field> nameFields = Metadata.ConditionalEmptyColumn(columnNames, column_name).Invoke(emptyList);
            bool vocabularySymbolCount = this.action.VocabularySymbolCount;
            string symbol_count = (string) StringTable.brn(828338186);
            FSharpList<Field> meta = Metadata.ConditionalEmptyColumn(vocabularySymbolCount, symbol_count).Invoke(nameFields);
            bool exactVocabulary = this.action.IsVocabularyExact;
            string exact_vocabulary = (string) StringTable.brn(828338210);
            Field[] fields = ListExt.toRevArray<Field>(Metadata.ConditionalEmptyColumn(exactVocabulary, exact_vocabulary).Invoke(meta));
            this.current = fields;
            return 1;
        }
        this.current = (Field[]) null;
        return 0;
      }

      /// <summary>
      /// After Close, GenerateNext only reports the end.
      /// </summary>
      public override void Close() => this.state = 2;

      public override bool CheckClose => false;

      public override Field[] LastGenerated => this.current;

      public override IEnumerator<Field[]> GetFreshEnumerator() => (IEnumerator<Field[]>) new Metadata.EmptyTableMetadataSequence(this.action, 0, (Field[]) null);
    }

    /// <summary>
    /// Appends a field if condition is true, otherwise simply returns the list
    /// </summary>
    [Serializable]
    internal sealed class ConditionalConstantField : 
      FSharpFunc<FSharpList<Field>, FSharpList<Field>>
    {
      public bool condition;
      public string name;
      public Cell cell;

      internal ConditionalConstantField(bool condition, string name, Cell cell)
      {
        this.condition = condition;
        this.name = name;
        this.cell = cell;
      }

      /// <summary>
      /// A false condition returns the same list object unchanged, so chained calls skip this field
      /// without copying. Otherwise the new field goes on the front of the list.
      /// </summary>
      public override FSharpList<Field> Invoke(FSharpList<Field> fields)
      {
        if (!this.condition)
          return fields;
        string name = this.name;
        // Each call builds its own ConstantColumn around the captured cell.
        ConstantColumn column = new ConstantColumn(1, this.cell);
        Field field = new Field(name, (ColumnBase) column);
        return FSharpList<Field>.Cons(field, fields);
      }
    }

    [Serializable]
    internal sealed class ConditionalEmptyField : 
      FSharpFunc<FSharpList<Field>, FSharpList<Field>>
    {
      public bool condition;
      public string name;

      internal ConditionalEmptyField(bool condition, string name)
      {
        this.condition = condition;
        this.name = name;
      }

      public override FSharpList<Field> Invoke(FSharpList<Field> fields)
      {
        if (!this.condition)
          return fields;
        string name = this.name;
        // Every field added here shares the single ConstantColumn.empty instance instead of
        // getting its own column.
        ConstantColumn empty = ConstantColumn.empty;
        Field field = new Field(name, (ColumnBase) empty);
        return FSharpList<Field>.Cons(field, fields);
      }
    }
  }
}
