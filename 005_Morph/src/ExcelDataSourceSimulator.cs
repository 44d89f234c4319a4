using System;
using System.IO;
using System.Threading;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.FSContracts;

/// <summary>
/// A record that holds a numeric cell value.
/// </summary>
internal sealed class NumberRecord : ExtendedRecord
{
	private double _numericValue;
	public NumberRecord(BiffRecord record) : base(record) { }
	/// <summary>
	/// This constructor is for building a new record and stamps its type code; the other copies one
	/// already parsed.
	/// </summary>
	public NumberRecord() { SetTypeCode(515); }
	public double GetNumericValue() { return _numericValue; }
	public void SetNumericValue(double value) { _numericValue = value; }

	public override void ReadBody()
	{
		// Payload layout: three 16-bit values (index, flags, offset) then an 8-byte double,
		// little-endian as BinaryReader reads it.
		using (var stream = new MemoryStream(GetPayload()))
		using (var reader = new BinaryReader(stream))
		{
			SetIndex(reader.ReadUInt16());
			SetFlags(reader.ReadUInt16());
			SetOffset(reader.ReadUInt16());
			SetNumericValue(reader.ReadDouble());
		}
	}
}

/// <summary>
/// Deserializes date-time value from string values.
/// </summary>
internal static class DateTimeParser
{
	/// <summary>
	/// Parses a string value to create a date-time value.
	/// </summary>
	/// <param name="stringDate"></param>
	/// <param name="stringTime"></param>
	/// <returns></returns>
	public static DateTime? Parse(string stringDate, string stringTime)
	{
		// No date means no value, even if a time is given; a time alone is ignored.
		if (string.IsNullOrWhiteSpace(stringDate))
			return null;

		var stringDateTime = stringDate;
		if (!string.IsNullOrWhiteSpace(stringTime))
			stringDateTime += " " + stringTime;


		// Uses the current culture's formats; unparsable input gives null instead of throwing.
		if (!DateTime.TryParse(stringDateTime, out var dateTime))
			return null;

		// A result without an offset is read as local time before conversion.
		return dateTime.ToUniversalTime();
	}
}
