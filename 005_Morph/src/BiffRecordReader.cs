using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads the binary records of a sheet stream.
/// </summary>
internal sealed class BiffRecordReader
{
	public static List<BiffRecord> ReadRecords(SourceToken token, byte[] data)
	{
		using (var stream = new MemoryStream(data))
		{
			// The stream starts at the offset held in the token, not at zero.
			stream.Position = token.GetStreamOffset();
			return ReadAll(stream);
		}
	}

	private static List<BiffRecord> ReadAll(Stream stream)
	{
		var records = new List<BiffRecord>();
		BiffRecord record = BiffRecord.ParseRecord(stream);
		BiffRecord previous = record;
		BiffRecord formula = null;

		// Only the first record's body is read here; the rest are added with their bodies unread.
		previous.ReadBody();

		// Records are collected only if the stream starts with a BOF of data type 16; otherwise
		// the list is empty.
		if (record is BofRecord bof && bof.GetDataType() == 16)
		{
			// Reads up to and including the record with type code 10, which is added after the
			// loop; a stream without it ends when ParseRecord fails.
			for (; record.GetTypeCode() != 10; record = BiffRecord.ParseRecord(stream))
			{
				// Continuations attach to the previous record and never become entries, nor change
				// the tracked previous or formula record.
				if (record.GetTypeCode() == 60)
				{
					// Continuation of the previous record
					previous.GetChildren().Add(record);
					continue;
				}

				// Records of type 519 are consumed by a preceding packed formula and never added;
				// with no such formula they are dropped.
				if (record.GetTypeCode() == 519)
				{
					if (formula is PackedRecord packed)
					{
						record.ReadBody();
						packed.SetReferenceValue(record as CodeRecord);
					}
				}
				else
				{
					records.Add(record);
				}

				// Records 1212 and 545 keep the current formula open so a 519 after them still
				// attaches to it.
				if (record.GetTypeCode() == 6)
					formula = record;
				else if (record.GetTypeCode() != 1212 && record.GetTypeCode() != 545)
					formula = null;

				previous = record;
			}

			records.Add(record);
		}

		return records;
	}
}

/// <summary>
/// A record that carries an index.
/// </summary>
internal class IndexRecord : BiffRecord
{
	private ushort _index;

	public IndexRecord() { }

	public IndexRecord(BiffRecord record) : base(record) { }

	public ushort GetIndex() { return _index; }

	public void SetIndex(ushort value) { _index = value; }
}

/// <summary>
/// A record that holds the default width of columns.
/// </summary>
internal sealed class DefaultColumnWidthRecord : BiffRecord
{
	public ushort DefaultWidth;

	public DefaultColumnWidthRecord(BiffRecord record) : base(record) { }

	/// <summary>
	/// New records get type code 85; copies keep the parsed one.
	/// </summary>
	public DefaultColumnWidthRecord() { SetTypeCode(85); }

	public override void ReadBody()
	{
		using (var stream = new MemoryStream(GetPayload()))
		using (var reader = new BinaryReader(stream))
		{
			DefaultWidth = reader.ReadUInt16();
		}
	}
}
