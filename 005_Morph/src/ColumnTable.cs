using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Morph.DataDrivers.Common.Converters;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using ParquetSharp;

internal sealed class ColumnTable
{
  Dictionary<string, (ProtoColumn Column, bool RepeatIfMissing)> columns;

  int lastTakenRowIndex;

  int rowIndex;

  public ColumnTable()
  {
    columns = new Dictionary<string, (ProtoColumn, bool)>();
    SetRowIndex(0);
    lastTakenRowIndex = 0;
  }

  public int GetRowIndex()
  {
    return rowIndex;
  }

  void SetRowIndex(int value)
  {
    rowIndex = value;
  }

  /// <summary>
  /// Returns the rows added since the last call and resets the mark. With row index 7 and a
  /// previous mark of 4 this returns 3; a second call with no rows added in between returns 0.
  /// </summary>
  public int TakeRowDelta()
  {
    int delta;
    delta = GetRowIndex() - lastTakenRowIndex;
    lastTakenRowIndex = GetRowIndex();
    return delta;
  }

  public void DeclareColumn(string name, bool repeat)
  {
    GetOrAddColumn(name, repeat);
  }

  /// <summary>
  /// A new column is offset by the current row index, so a column first seen at row 3 starts with 3
  /// empty rows and lines up with older columns. For an existing column, passing true turns repeat
  /// on, but false never turns it off.
  /// </summary>
  public ProtoColumn GetOrAddColumn(string name, bool repeat)
  {
    if (name == null)
      throw new ArgumentNullException(StringResolver.Lookup(-1523435757));
    (ProtoColumn Column, bool RepeatIfMissing) entry;
    ProtoColumn existing;
    if (columns.ContainsKey(name))
    {
      entry = columns[name];
      existing = entry.Column;
      if (repeat)
        columns[name] = (entry.Column, true);
      return existing;
    }
    else
    {
      ProtoColumn created;
      created = new ProtoColumn(name);
      created.Offset(GetRowIndex());
      columns[name] = (created, repeat);
      return created;
    }
  }

  public void EnableRepeat(string name)
  {
    if (name == null)
      throw new ArgumentNullException(StringResolver.Lookup(-1523435770));
    (ProtoColumn Column, bool RepeatIfMissing) entry;
    // Throws KeyNotFoundException when the column has not been declared; repeat flags never create
    // columns.
    entry = columns[name];
    columns[name] = (entry.Column, true);
  }

  public void DisableRepeat(string name)
  {
    if (name == null)
      throw new ArgumentNullException(StringResolver.Lookup(-1523435779));
    (ProtoColumn Column, bool RepeatIfMissing) entry;
    entry = columns[name];
    columns[name] = (entry.Column, false);
  }

  void SetRepeatFor(List<string> names, bool repeat)
  {
    if (names == null)
      throw new ArgumentNullException(StringResolver.Lookup(-1523435792));
    // Columns before a missing name are already changed when the lookup throws.
    for (int index = 0; index < names.Count; index++)
    {
      (ProtoColumn Column, bool RepeatIfMissing) entry;
      entry = columns[names[index]];
      columns[names[index]] = (entry.Column, repeat);
    }
  }

  public void EnableRepeatFor(List<string> names)
  {
    SetRepeatFor(names, true);
  }

  public void DisableRepeatFor(List<string> names)
  {
    SetRepeatFor(names, false);
  }

  /// <summary>
  /// An empty list is rejected here, though AddRowValues itself accepts one and would fill every
  /// column.
  /// </summary>
  public void AddNullValues(List<string> names)
  {
    if (names.Count == 0)
      throw new ArgumentException(StringResolver.Lookup(-1523435801), StringResolver.Lookup(-1523435839));
    AddRowValues([.. Enumerable.Repeat<JValue?>(null, names.Count)], names);
  }

  public void AddNullValue(string name)
  {
    AddRowValues([null], [name]);
  }

  public void AddValue(JValue? value, string name)
  {
    AddRowValues([value], [name]);
  }

  public void AddValueWithNulls(JValue? value, string name, List<string> nullNames)
  {
    if (nullNames.Count == 0)
      throw new ArgumentException(StringResolver.Lookup(-1523435801), StringResolver.Lookup(-1523435852));
    List<JValue?> values;
    values = [value];
    values.AddRange(Enumerable.Repeat<JValue?>(null, nullNames.Count));
    List<string> names;
    names = [name];
    names.AddRange(nullNames);
    AddRowValues(values, names);
  }

  public void AddRowWithValueAndNulls(IReadOnlyDictionary<string, JValue?> row, JValue? value, string name, List<string> nullNames)
  {
    if (nullNames.Count == 0)
      throw new ArgumentException(StringResolver.Lookup(-1523435801), StringResolver.Lookup(-1523435861));
    // Row keys and values come from the same dictionary and stay paired by position; the extra
    // value and the null names go after them.
    List<JValue?> values = [.. row.Values];
    List<string> names = [.. row.Keys];
    values.Add(value);
    names.Add(name);
    values.AddRange(Enumerable.Repeat<JValue?>(null, nullNames.Count));
    names.AddRange(nullNames);
    AddRowValues(values, names);
  }

  public void AddRowWithNulls(IReadOnlyDictionary<string, JValue?> row, List<string> nullNames)
  {
    if (nullNames.Count == 0)
      throw new ArgumentException(StringResolver.Lookup(-1523435801), StringResolver.Lookup(-1523435874));
    List<JValue?> values = [.. row.Values];
    List<string> names = [.. row.Keys];
    values.AddRange(Enumerable.Repeat<JValue?>(null, nullNames.Count));
    names.AddRange(nullNames);
    AddRowValues(values, names);
  }

  public void AddNullJsonValue(string name)
  {
    AddRowValues([JValue.CreateNull()], [name]);
  }

  public void AddRow(IReadOnlyDictionary<string, JValue?> row)
  {
    AddRowValues([.. row.Values], [.. row.Keys]);
  }

  public void AddRowWithValue(IReadOnlyDictionary<string, JValue?> row, JValue? value, string name)
  {
    List<JValue?> values = [.. row.Values];
    List<string> names = [.. row.Keys];
    values.Add(value);
    names.Add(name);
    AddRowValues(values, names);
  }

  /// <summary>
  /// Appends exactly one row: each listed name gets its value, or an error entry when the value is
  /// null; every other known column gets a filler so all columns stay the same length. The row
  /// index then advances by one.
  /// </summary>
  public void AddRowValues(List<JValue?> values, List<string> names)
  {
    HashSet<string> seen;
    seen = new HashSet<string>();
    for (int index = 0; index < values.Count; index++)
    {
      string name;
      name = names[index];
      ProtoColumn column;
      column = GetOrAddColumn(name, false);
      // A null entry is recorded as an error, unlike AddNullJsonValue, which passes a JSON null
      // value to the converter.
      if (values[index] != null)
      {
        JsonValueConverter.AddJValue(column, values[index]!, false);
      }
      else
      {
        column.AddError(StringResolver.Lookup(-1523433844));
      }
      seen.Add(name);
    }
    // Runs after the listed names so that columns created earlier in this call count as seen and
    // get no filler; a duplicate name in one call is added twice to that column.
    foreach (KeyValuePair<string, (ProtoColumn Column, bool RepeatIfMissing)> p in columns)
    {
      if (!seen.Contains(p.Key))
      {
        ProtoColumn missing;
        missing = p.Value.Column;
        // A column marked to repeat copies its previous value into the missing row; otherwise it
        // gets an empty entry.
        if (p.Value.RepeatIfMissing)
        {
          missing.RepeatLastValue(1);
        }
        else
        {
          missing.AddNothing();
        }
      }
    }
    {
      int current;
      current = GetRowIndex();
      SetRowIndex(current + 1);
    }
  }

  /// <summary>
  /// Adds one empty row to every column without repeating any value, regardless of the repeat
  /// flags.
  /// </summary>
  public void AddNothingToAll()
  {
    foreach (KeyValuePair<string, (ProtoColumn Column, bool RepeatIfMissing)> entry in columns)
      entry.Value.Column.AddNothing();
    {
      int current;
      current = GetRowIndex();
      SetRowIndex(current + 1);
    }
  }

  public ProtoColumn[] GetColumns()
  {
    return [.. columns.Select(entry => entry.Value.Column)];
  }

  // The names the JSON parsers call its members by.
  public int Count()
  {
    return columns.Count;
  }

  public void DeclarePathColumn(string name, bool repeat)
  {
    DeclareColumn(name, repeat);
  }

  public void AddPathJsonNull(string name)
  {
    AddNullJsonValue(name);
  }

  public void AddPathNulls(List<string> names)
  {
    AddNullValues(names);
  }

  public void AddPathValueWithNulls(JValue? value, string name, List<string> nullNames)
  {
    AddValueWithNulls(value, name, nullNames);
  }

  public void AddPathValue(JValue? value, string name)
  {
    AddValue(value, name);
  }

  public void AddPathValue(List<JValue?> values, List<string> names)
  {
    AddRowValues(values, names);
  }

  public void EnablePathRepeat(List<string> names)
  {
    EnableRepeatFor(names);
  }

  public void DisablePathRepeat(List<string> names)
  {
    DisableRepeatFor(names);
  }

  public void RegisterArray(string name, bool repeat)
  {
    DeclareColumn(name, repeat);
  }

  public void RegisterValue(IReadOnlyDictionary<string, JValue?> row, JValue? value, string name)
  {
    AddRowWithValue(row, value, name);
  }

  public void RegisterValue(IReadOnlyDictionary<string, JValue?> row)
  {
    AddRow(row);
  }

  public void SourceStart(string name, bool repeat)
  {
    DeclareColumn(name, repeat);
  }

  public void ArrayIsEmpty(string name)
  {
    AddNullJsonValue(name);
  }

  public void ColumnValue(JValue? value, string name)
  {
    AddValue(value, name);
  }

  public void ColumnValue(List<JValue?> values, List<string> names)
  {
    AddRowValues(values, names);
  }

  public void ObjectSourceStart(List<string> names)
  {
    EnableRepeatFor(names);
  }

  public void ObjectSourceEnd(List<string> names)
  {
    DisableRepeatFor(names);
  }
}
