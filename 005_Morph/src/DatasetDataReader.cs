/*
 * Exposes a Dataset as a forward-only DbDataReader. The column mappings define the reader's
 * columns: ordinal i is mappings[i], and that mapping points at a dataset column through
 * FieldIndex. Rows advance through an integer enumerator over 0..Length-1. GetValue converts the
 * current row's cell into the mapping's DbColumnType through TryConvertCell. The indexers, typed
 * getters and schema members, except GetString, throw NotSupportedException, so callers must read
 * through GetValue or GetString.
 */
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;

using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.Helpers;
using Morph.FSContracts;

internal sealed class DatasetDataReader:DbDataReader {
private Dataset dataset;
private DbColumnMapping[] mappings;
private System.Collections.Generic.Dictionary<string,int> ordinals;
/// <summary>
/// Yields dataset row numbers. Close sets it to null, and IsClosed checks for that.
/// </summary>
private System.Collections.Generic.IEnumerator<int> rows;
/// <param name="source">Data source</param>
/// <param name="columnMapping">Data source columns</param>
public DatasetDataReader(Dataset source,DbColumnMapping[] columnMapping)
{if(source==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"source"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);
if(columnMapping==null)throw new System.ArgumentNullException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"columnMapping"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);
dataset=source;
mappings=columnMapping;
// Maps each FieldName to its position in the mapping array. ToDictionary throws ArgumentException
// if two mappings share a FieldName. Example: mappings [Id, Price] give Id→0 and Price→1.
ordinals=columnMapping.Select((mapping,index)=>(mapping.FieldName,index)).ToDictionary(pair =>pair.FieldName,pair=>pair.Item2
);

// The enumerator starts before the first row, so Read must be called before GetValue sees a row.
rows=System.Linq.Enumerable.Range(0,dataset.Length).GetEnumerator();
}

public override int FieldCount
	{
		get { return mappings.Length; }
	}

public override bool HasRows {
// Based only on the dataset's length, not on how far Read has advanced.
get {return dataset.Length>0;}
}

 public override bool IsClosed
    {
        get { return rows==null; }
    }

public override int RecordsAffected => -1;

public override void Close()
{
rows=null;
}

 public override bool Read()
{
return rows.MoveNext();
}

public override IEnumerator GetEnumerator()
{
return EnumerateRecords();
}

/// <summary>
/// Each step advances the shared enumerator and yields the reader itself, so enumerating consumes
/// rows from the same position as Read.
/// </summary>
private IEnumerator EnumerateRecords()
{
while(Read())yield return this;
}

public override int GetOrdinal(string name)
{
if(ordinals.ContainsKey(name))return ordinals[name];
throw new System.IndexOutOfRangeException(name);
}

 public override bool IsDBNull(int ordinal)
{
// Goes through the full conversion, so it can throw the same CellExportException as GetValue.
return GetValue(ordinal)==System.DBNull.Value;
}

public override object GetValue(int ordinal)
{
// Reads the cell at (mapping.FieldIndex, current row). An empty cell converts to null, and null is
// returned as DBNull.Value. A failed conversion throws MismatchingDbColumnTypeException, which the
// catch also wraps, so every failure reaches the caller as CellExportException with the field name
// and row number.
if(ordinal<0||ordinal>=mappings.Length)throw new System.IndexOutOfRangeException();
DbColumnMapping mapping;
int row=rows.Current;
mapping=mappings[ordinal];
Cell cell=dataset.RefCell(mapping.FieldIndex,row);
try {object value;
if(TryConvertCell(cell,mapping.DbColumnType,out value))return value??System.DBNull.Value;throw new MismatchingDbColumnTypeException(mapping);
}catch(System.Exception exception) {throw new CellExportException(mapping.FieldName,row,exception);
}
}
/// <summary>
/// Returns true with a null value for empty cells. Returns false for error cells and for cells that
/// do not fit the column type. Number columns also accept boolean cells. Date and DateTime share
/// the ContractsUtil.CellToDateTime conversion. UUID accepts only text that Guid.TryParse can read.
/// Text and Other take the cell's Content as is. Any other enum value throws.
/// </summary>
public static bool TryConvertCell(Cell cell,DbColumnType columnType,out object value)
{value=null;if(cell.IsNothing)
return true;if(cell.IsError)
return false;switch(columnType)
{case DbColumnType.Number:
if(cell.IsNumber)
{value=((Cell.Number)cell).Item;return true;}if(cell.IsBoolean)
{value=((Cell.Boolean)cell).Item;return true;}return false;
case DbColumnType.DateTime:case DbColumnType.Date:
System.Nullable<System.DateTime> dateTime=ContractsUtil.CellToDateTime(cell);if(dateTime.HasValue)
{value=dateTime.Value;return true;}return false;
case DbColumnType.Boolean:if(cell.IsBoolean)
{value=((Cell.Boolean)cell).Item;return true;}return false;
case DbColumnType.UUID:System.Guid guid;if(cell.IsText&&System.Guid.TryParse(cell.Content,out guid))
{value=guid;return true;}return false;
case DbColumnType.Other:case DbColumnType.Text:
value=cell.Content;return true;default:throw new UnsupportedEnumValueException(
columnType
);
}
}
public override object this[int ordinal] => throw new System.NotSupportedException();
public override object this[string name]=>throw new System.NotSupportedException();
public override int Depth=>throw new System.NotSupportedException();
public override string GetName(int ordinal)
{throw new System.NotSupportedException();}
public override DataTable GetSchemaTable()
{throw new System.NotSupportedException();}
public override bool NextResult()=>throw new System.NotSupportedException();
public override bool GetBoolean(int ordinal)
{throw new System.NotSupportedException();}
public override byte GetByte(int ordinal)
{throw new System.NotSupportedException();}
public override long GetBytes(int ordinal,long dataOffset,byte[] buffer,int bufferOffset,int length)=>throw new System.NotSupportedException();
public override char GetChar(int ordinal)
{throw new System.NotSupportedException();}
public override long GetChars(int ordinal,long dataOffset,char[] buffer,int bufferOffset,int length)=>throw new System.NotSupportedException();
public override System.Guid GetGuid(int ordinal)
{throw new System.NotSupportedException();}
public override short GetInt16(int ordinal)
{throw new System.NotSupportedException();}
public override int GetInt32(int ordinal)
{throw new System.NotSupportedException();}
public override long GetInt64(int ordinal)
{throw new System.NotSupportedException();}
public override System.DateTime GetDateTime(int ordinal)
{throw new System.NotSupportedException();
}
/// <summary>
/// Succeeds only when the converted value is a string. An empty cell converts to DBNull and
/// therefore also throws SystemFailureException here.
/// </summary>
public override string GetString(int ordinal)
{if(GetValue(ordinal) is string text)
return text;
throw new SystemFailureException(
#pragma warning disable MEN001 // String literal contains potentially misspelled words
"DB reader column parser"
#pragma warning restore MEN001 // String literal contains potentially misspelled words
);
}
public override int GetValues(object[] values)
{throw new System.NotSupportedException();}
public override decimal GetDecimal(int ordinal)
{throw new System.NotSupportedException();}
public override double GetDouble(int ordinal)
{throw new System.NotSupportedException();}
public override float GetFloat(int ordinal)
{throw new System.NotSupportedException();}
public override string GetDataTypeName(int ordinal)
{throw new System.NotSupportedException();}
public override System.Type GetFieldType(int ordinal)
{throw new System.NotSupportedException();}
}
