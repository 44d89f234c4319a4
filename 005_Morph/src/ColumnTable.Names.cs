using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The names the JSON parsers call ColumnTable's members by.
/// </summary>
internal sealed partial class ColumnTable
{
  public int Count()
  {
    return columns.Count;
  }

  public void dzp(string name, bool repeat)
  {
    DeclareColumn(name, repeat);
  }

  public void eaa(string name)
  {
    AddNullJsonValue(name);
  }

  public void dzw(List<string> names)
  {
    AddNullValues(names);
  }

  public void dzz(JValue? value, string name, List<string> nullNames)
  {
    AddValueWithNulls(value, name, nullNames);
  }

  public void dzy(JValue? value, string name)
  {
    AddValue(value, name);
  }

  public void dzy(List<JValue?> values, List<string> names)
  {
    AddRowValues(values, names);
  }

  public void dzu(List<string> names)
  {
    EnableRepeatFor(names);
  }

  public void dzv(List<string> names)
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
