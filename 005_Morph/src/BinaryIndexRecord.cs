using System.Collections.Generic;
using System.IO;

/// <summary>
/// Record 00BDh: a leading index, a header value, a list of key/offset pairs and a trailing value.
/// </summary>
internal sealed class BinaryIndexRecord : IndexRecord
{
  private ushort _headerValue;
  private List<uint> _tokens;
  private short _trailer;
  private List<uint> _offsets;
  private List<ushort> _keys;

  /// <summary>
  /// Initializes a new instance of the <see cref="BinaryIndexRecord"/> class
  /// from the specified record.  
  /// </summary>
  /// <param name="record">The biff record to be decoded.</param>
  public BinaryIndexRecord(BiffRecord record) : base(record) { }

  public BinaryIndexRecord()
  {
    // A new record starts with an empty token list; offsets and keys stay null until ReadBody runs
    // or they are set.
    SetTypeCode (0x00BD);
    SetTokens (new List<uint> ());
  }

  public ushort GetHeaderValue()
  {
    return _headerValue;
  }

  public void SetHeaderValue(ushort value)
  {
    _headerValue = value;
  }

  public List<uint> GetTokens()
  {
    return _tokens;
  }

  public void SetTokens(List<uint> value)
  {
    _tokens = value;
  }

  public short GetTrailer()
  {
    return _trailer;
  }

  public void SetTrailer(short value)
  {
    _trailer = value;
  }

  public List<uint> GetOffsets()
  {
    return _offsets;
  }

  public void SetOffsets(List<uint> value)
  {
    _offsets = value;
  }

  public List<ushort> GetKeys()
  {
    return _keys;
  }

  public void SetKeys(List<ushort> value)
  {
    _keys = value;
  }

  /// <summary>
  /// Decodes the payload of this record.
  /// </summary>
  public override void ReadBody()
  {
    MemoryStream readRecord = new MemoryStream (GetPayload ());
    try
    {
      BinaryReader recordReader = new BinaryReader (readRecord);
      try
      {
        SetIndex (recordReader.ReadUInt16 ());

        SetHeaderValue (recordReader.ReadUInt16 ());
        // The 6 subtracted bytes are the three 2-byte values read outside the loop, and each entry
        // is 6 bytes (a 2-byte key plus a 4-byte offset). For example, a size of 30 gives 4
        // entries.
        int entryCount = (GetSize () - 6) / 6;

        SetOffsets (new List<uint> (entryCount));
        SetKeys (new List<ushort> (entryCount));
        for (int i = 0; i < entryCount; i++)
        {
          ushort key = recordReader.ReadUInt16 ();
          uint offset = recordReader.ReadUInt32 ();
          GetKeys ().Add (key);
          GetOffsets ().Add (offset);
        }

        // The trailer is read only after all entries, so the count above has to match the payload,
        // or the reads go out of step.
        SetTrailer (recordReader.ReadInt16 ());
      }
      finally
      {
        recordReader.Dispose ();
      }

    }
    finally
    {
      readRecord.Dispose ();
    }

  }
}
