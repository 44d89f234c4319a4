#region Using Directives
using System.Collections.Generic;
using System.Globalization;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;
#endregion

namespace Morph.FSContracts {
  /// <summary>
  /// Exposes an int array as an IColumnVector; the indexer reads the array directly, so an index
  /// outside it throws.
  /// </summary>
  [System.Serializable()]
  public partial class ArrayColumnVector : IColumnVector {
    
    internal int[] array;

    int IColumnVector.this[int index] {
      get {
        return array[index];
      }
    }
  }
}

namespace Morph.FSContracts {
  /// <summary>
  /// Collects rows column by column before they are turned into fields. Every row-adding method
  /// must give each column exactly one value (a parsed value, an object or an empty one) and then
  /// increment length once.
  /// </summary>
  [System.Serializable()]
  public class ProtoDataset {
    
    internal ProtoColumn[] protoColumns;
    
    internal int length;
    
    public int Width {
      get {
        return protoColumns.Length;
      }
    }
    
    /// <summary>
    /// This method just adds one or more empty protocolumns to the schema. It keeps all other header stuff intact.
    /// It's your responsibilty to make sure your comma delimted rows actually have these columns as part of data rows and not the headers.
    /// No, it also doesn't add the column names to header
    /// </summary>
    public void AddColumns(System.Int32 numberOfColumns) {
      AddColumnsAt(numberOfColumns, protoColumns.Length);
    }
    
    /// <summary>
    /// This method just adds one or more empty protocolumns to the schema. It keeps all other header stuff intact.
    /// It's your responsibilty to make sure your comma delimted rows actually have these columns as part of data rows and not the headers.
    /// No, it also doesn't add the column names to header
    /// </summary>
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {
      1,
      1})]
    public void AddColumnsAt(System.Int32 numberOfColumns, System.Int32 firstColumnIndex) {
      // Zero returns before either argument is checked, so a zero count never throws, even with a
      // bad index.
      switch (numberOfColumns) {
        case 0:
          return;
        default:
          if (numberOfColumns < 0) {
            throw new System.ArgumentException("Should be a non-negative number", "numberOfColumns");
          }
          else if ((firstColumnIndex < 0) || (firstColumnIndex > protoColumns.Length)) {
            throw new System.ArgumentException("Should be a non-negative number smaller than current ProtoDataset width", "firstColumnIndex");
          }
          else {
            ProtoColumn[] newColumns = ArrayModule.ZeroCreate<ProtoColumn>(protoColumns.Length + numberOfColumns);
            System.Array.Copy(protoColumns, 0, newColumns, 0, firstColumnIndex);
            // Columns from firstColumnIndex onward shift right. For example, with width 3,
            // inserting 2 at index 1 moves old columns 1 and 2 to 3 and 4.
            System.Array.Copy(protoColumns, firstColumnIndex, newColumns, firstColumnIndex + numberOfColumns, protoColumns.Length - firstColumnIndex);
            for (int num = 0; num < numberOfColumns; num++) {
              ProtoColumn column = new ProtoColumn("");
              // The new column is offset by the rows already added, so it stays the same length as
              // the existing columns.
              column.Offset(length);
              newColumns[firstColumnIndex + num] = column;
            }
            protoColumns = newColumns;
          }
          break;
      }
    }
    
    /// <summary>
    /// Only widens the table and never drops columns.
    /// </summary>
    internal void EnsureWidth(System.Int32 width) {
      if (width > protoColumns.Length) {
        AddColumnsAt(width - protoColumns.Length, protoColumns.Length);
      }
    }
    
    public void AddObjectRow(IList<object> values, bool addAllValues, bool convertEmptyStringToNothing, bool addOutOfRangeAsText) {
      int lastValueIndex;
      if (addAllValues) {
        lastValueIndex = values.Count - 1;
      }
      else {
        // Without addAllValues the range stops at the current width, so extra values are ignored
        // and the table does not widen.
        lastValueIndex = protoColumns.Length - 1;
      }
      AddObjectRow(values, 0, lastValueIndex, convertEmptyStringToNothing, addOutOfRangeAsText);
    }
    
    public void AddObjectRow(IList<object> values, System.Int32 firstValueIndex, System.Int32 lastValueIndex, bool convertEmptyStringToNothing, bool addOutOfRangeAsText) {
      // The table widens to the size of the range. For example, first 2 and last 4 give at least 3
      // columns: column 0 gets values[2], column 2 gets values[4], and any later column gets an
      // empty value.
      EnsureWidth(lastValueIndex - firstValueIndex + 1);
      for (int z = 0; z < protoColumns.Length; z++) {
        int num = firstValueIndex + z;
        if ((num >= firstValueIndex) && (num <= lastValueIndex)) {
          // A range that reaches past the end of values gives empty values instead of throwing.
          if (num < values.Count) {
            protoColumns[z].AddObject(values[num], convertEmptyStringToNothing, addOutOfRangeAsText);
          }
          else {
            protoColumns[z].AddNothing();
          }
        }
        else {
          protoColumns[z].AddNothing();
        }
      }
      length = length + 1;
    }
    
    public void AddObjectRow(IList<object> values, int[] vector, bool convertEmptyStringToNothing, bool addOutOfRangeAsText) {
      // Vector entries are indexes into values. Columns beyond the vector and indexes at or past
      // values.Count get empty values.
      EnsureWidth(vector.Length);
      for (int z = 0; z < protoColumns.Length; z++) {
        if (z < vector.Length) {
          int num = vector[z];
          if (num < values.Count) {
            protoColumns[z].AddObject(values[num], convertEmptyStringToNothing, addOutOfRangeAsText);
          }
          else {
            protoColumns[z].AddNothing();
          }
        }
        else {
          protoColumns[z].AddNothing();
        }
      }
      length = length + 1;
    }
    
    /// <summary>
    /// Puts a given list of strings into protodataset row, parsing each value with the specified culture and separator char.
    /// First of all it needs to know how many values to expect in the row.
    /// This is to make sure protocolumns have all the values.
    /// if there are more values and addAllValues is set, columns are added for them.
    /// if there are less values, then empty values would be put in the end until size of row vector is satissified
    /// </summary>
    public void AddParseRow(List<string> values, bool addAllValues, System.Globalization.CultureInfo culture, System.Char separatorChar) {
      // Without addAllValues, values past the current width are ignored.
      if (addAllValues) {
        EnsureWidth(values.Count);
      }
      for (int z = 0; z < protoColumns.Length; z++) {
        if (z < values.Count) {
          protoColumns[z].AddParse(values[z], culture, separatorChar);
        }
        else {
          protoColumns[z].AddNothing();
        }
      }
      length = length + 1;
    }
    
    /// <summary>
    /// Splits a given list of strings into columns and puts the data into protodataset row.
    /// First of all it needs to know how many values to expect in the row.
    /// This is to make sure protocolumns have all the values.
    /// if there are less columns in the values list, then empty values would be put in the end until size of row vector is satissified
    /// if there are more values, they would be ignored !!
    /// </summary>
    public void AddParseRow(List<string> values, int[] vector, System.Globalization.CultureInfo culture, System.Char separatorChar) {
      // This overload never widens the table, so the vector must cover every column exactly.
      if (vector.Length != protoColumns.Length) {
        throw new System.ArgumentException("Number of items in the vector array should be equal to the number of columns in the current ProtoDataset", "vector");
      }
      ArrayModule.IterateIndexed<ProtoColumn>(new Adapters.ClosureHelpers.ParseRowClosure(values, vector, culture, separatorChar), protoColumns);
      length = length + 1;
    }
    
    public void AddRow<T>(IList<T> values, System.Action<T, int, ProtoColumn> adder, bool addAllValues) {
      if (addAllValues) {
        EnsureWidth(values.Count);
      }
      for (int z = 0; z < protoColumns.Length; z++) {
        if (z < values.Count) {
          // Here the value index and the column index are the same.
          adder.Invoke(values[z], z, protoColumns[z]);
        }
        else {
          protoColumns[z].AddNothing();
        }
      }
      length = length + 1;
    }
    
    public void AddRow<T>(IList<T> values, System.Action<T, int, ProtoColumn> adder, int[] vector) {
      if (vector.Length != protoColumns.Length) {
        throw new System.ArgumentException("Number of items in the vector array should be equal to the number of columns in the current ProtoDataset", "vector");
      }
      ArrayModule.IterateIndexed<ProtoColumn>(new Adapters.ClosureHelpers.AddRowClosure<T>(values, adder, vector), protoColumns);
      length = length + 1;
    }
    
    public void AddEmptyRow() {
      for (int z = 0; z < protoColumns.Length; z++) {
        protoColumns[z].AddNothing();
      }
      length = length + 1;
    }
    
    public Field[] ToDataset() {
      // Each column is converted on its own in parallel. Result order matches protoColumns.
      return ArrayModule.Parallel.Map<ProtoColumn, Field>(new Adapters.ClosureHelpers.ToFieldClosure(), protoColumns);
    }
  }
}

namespace Adapters {
  internal static class ClosureHelpers {
    
    [System.Serializable()]
    internal sealed class ParseRowClosure : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Morph.FSContracts.ProtoColumn, Microsoft.FSharp.Core.Unit> {
      
      public System.Collections.Generic.List<string> values;
      
      public int[] vector;
      
      public System.Globalization.CultureInfo culture;
      
      public char separatorChar;
      
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ParseRowClosure(System.Collections.Generic.List<string> values, int[] vector, System.Globalization.CultureInfo culture, char separatorChar) {
        this.values = values;
        this.vector = vector;
        this.culture = culture;
        this.separatorChar = separatorChar;
      }
      
      public override Microsoft.FSharp.Core.Unit Invoke(int i, Morph.FSContracts.ProtoColumn pc) {
        int o = vector[i];
        // An index past the end passes null to AddParse rather than calling AddNothing as the
        // count-based overload does.
        pc.AddParse(o < values.Count ? values[o] : null, culture, separatorChar);
        return null;
      }
    }
    
    [System.Serializable()]
    internal sealed class AddRowClosure<T> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, Morph.FSContracts.ProtoColumn, Microsoft.FSharp.Core.Unit> {
      
      public System.Collections.Generic.IList<T> values;
      
      public System.Action<T, int, Morph.FSContracts.ProtoColumn> adder;
      
      public int[] vector;
      
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal AddRowClosure(System.Collections.Generic.IList<T> values, System.Action<T, int, Morph.FSContracts.ProtoColumn> adder, int[] vector) {
        this.values = values;
        this.adder = adder;
        this.vector = vector;
      }
      
      public override Microsoft.FSharp.Core.Unit Invoke(int i, Morph.FSContracts.ProtoColumn pc) {
        int o = vector[i];
        // The adder receives the source index o, not the column index i. A missing value is passed
        // as default(T).
        adder.Invoke(o < values.Count ? values[o] : default(T), o, pc);
        return null;
      }
    }
    
    [System.Serializable()]
    internal sealed class ToFieldClosure : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.ProtoColumn, Morph.FSContracts.Field> {
      
      [System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ToFieldClosure() {
      }
      
      public override Morph.FSContracts.Field Invoke(Morph.FSContracts.ProtoColumn arg00) {
        return arg00.ToField();
      }
    }
  }
}
