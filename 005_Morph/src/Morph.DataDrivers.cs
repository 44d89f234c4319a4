/*
 * Holds small internal helpers used while reading data. A column reader passes each row offset on
 * to the column it fills, a holder keeps S3 bucket and connector settings, and two BIFF record
 * types decode their own payloads into a single field.
 */
using Amazon.S3;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using ParquetSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// The ColumnReader argument is never read here; only the offset is passed on.
/// </summary>
internal sealed class ColumnOffsetReader : ColumnReaderBase
{
  protected readonly CancellationToken Cancellation;
  protected readonly int Ordinal;

  public ColumnOffsetReader(int ordinal, ProtoColumn protoColumn, CancellationToken cancellation)
  {
    this.Ordinal = ordinal;
    this.column = protoColumn;
    this.Cancellation = cancellation;
  }

  internal override void ReadColumnValue(long offset, ColumnReader reader)
  {
    // The checked cast throws OverflowException for offsets above int.MaxValue, such as
    // 3,000,000,000, rather than passing on a wrapped negative value.
    int num = checked ((int) offset);
    ((ColumnAssembler) this.column).Offset(num);
  }
}

internal sealed class S3ConnectionInfo
{
  private readonly string bucketName;
  private readonly AmazonS3CompatibleDataConnector connector;
  private readonly TimeSpan timeout;

  public S3ConnectionInfo(string bucketName, AmazonS3CompatibleDataConnector connector, TimeSpan timeout)
  {
    this.bucketName = bucketName;
    this.connector = connector;
    this.timeout = timeout;
  }

  public string GetBucketName()
  {
    return this.bucketName;
  }

  public AmazonS3CompatibleDataConnector GetConnector()
  {
    return this.connector;
  }

  public TimeSpan GetTimeout()
  {
    return this.timeout;
  }

  /// <summary>
  /// Gives null unless the connector has RequesterPays set, so that requests only ask for requester
  /// pays when it is enabled.
  /// </summary>
  public RequestPayer GetRequestPayer()
  {
    return !this.GetConnector().RequesterPays ? null : RequestPayer.Requester;
  }
}

internal sealed class UShortRecord : BiffRecord
{
  public ushort Value;

  public UShortRecord(BiffRecord record)
    : base(record)
  {
  }

  /// <summary>
  /// Builds a new record with type code 153; the other constructor copies an existing record.
  /// </summary>
  public UShortRecord()
  {
    this.SetTypeCode(153);
  }

  /// <summary>
  /// BinaryReader decodes the first two payload bytes as little-endian, so bytes 0x34 0x12 give
  /// 0x1234. A payload shorter than two bytes throws EndOfStreamException.
  /// </summary>
  public override void ReadBody()
  {
    using (MemoryStream memoryStream = new MemoryStream(this.GetPayload()))
    {
      using (BinaryReader binaryReader = new BinaryReader(memoryStream))
        this.Value = binaryReader.ReadUInt16();
    }
  }
}

internal sealed class CodeRecord : BiffRecord
{
  private string code;

  public CodeRecord(BiffRecord record)
    : base(record)
  {
  }

  public CodeRecord()
  {
    this.SetTypeCode(519);
  }

  public string GetCode()
  {
    return this.code;
  }

  public void SetCode(string value)
  {
    this.code = value;
  }

  /// <summary>
  /// Decodes the payload with the base ReadString helper, passing 16, and stores the result so
  /// GetCode can return it.
  /// </summary>
  public override void ReadBody()
  {
    using (MemoryStream memoryStream = new MemoryStream(this.GetPayload()))
    {
      using (BinaryReader binaryReader = new BinaryReader(memoryStream))
        this.SetCode(this.ReadString(binaryReader, 16 /*0x10*/));
    }
  }
}
