/*
 * Decodes a fixed-layout record body into index, flags, offset and a value count, and declares an
 * abstract base for reading a number of rows from a ParquetSharp column reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Morph.DataDrivers.Common.Converters;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;
using ParquetSharp;

internal sealed class PageHeaderReader : ExtendedRecord
{
  int valueCount;

  public PageHeaderReader(BiffRecord record)
    : base(record)
  {
  }

  public PageHeaderReader()
  {
    // A new record gets type code 253, while the other constructor builds on an existing record.
    SetTypeCode(253);
  }

  public int GetValueCount()
  {
    return valueCount;
  }

  public void SetValueCount(int value)
  {
    valueCount = value;
  }

  public override void ReadBody()
  {
    MemoryStream stream;
    // The payload is read in order as three little-endian UInt16 fields, then an Int32 count, so
    // 10 bytes. A shorter payload makes BinaryReader throw EndOfStreamException.
    stream = new MemoryStream(GetPayload());
    try
    {
      BinaryReader reader;
      reader = new BinaryReader(stream);
      try
      {
        SetIndex(reader.ReadUInt16());
        SetFlags(reader.ReadUInt16());
        SetOffset(reader.ReadUInt16());
        SetValueCount(reader.ReadInt32());
        return;
      }
      finally
      {
        ((IDisposable?)reader)?.Dispose();
      }
    }
    finally
    {
      ((IDisposable?)stream)?.Dispose();
    }
  }
}

internal abstract class ColumnReaderBase
{
  protected ProtoColumn column;

  /// <summary>
  /// Subclasses get a row count and a ParquetSharp ColumnReader, and can use the protected column
  /// field.
  /// </summary>
  internal abstract void ReadColumnValue(long rowsToRead, ColumnReader columnReader);

  protected ColumnReaderBase()
  {
  }
}
