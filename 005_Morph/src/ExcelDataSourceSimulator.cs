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

/// <summary>
/// The base of readers of workbook sheets.
/// </summary>
internal abstract class WorkbookReaderBase : IDisposable
{

	// ----- Constructors ------

	/// <summary>
	/// Constructs an instance of <c>WorkbookReaderBase</c>.
	/// </summary>
	/// <param name="parts">The parts of the source workbook.</param>
	public WorkbookReaderBase(WorkbookParts parts)
	{

		if (parts == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523374481));

		_parts = parts;
	}


	/// <summary> Used for releasing unmanaged resources. </summary>
	public abstract void Dispose();


	// --------- Methods ---------

	public string GetWorkbookName()
	{
		return _workbookName;
	}

	public WorkbookParts GetOptions()
	{
		return _parts;
	}

	/// <summary>
	/// Looks up a sheet of the workbook by its name.
	/// </summary>
	public abstract NamedValue FindSheet(string wsName);


	public abstract SharedStringsTable GetSharedStringsTable(CancellationToken ct);


	/// <summary> Opens a reader of a sheet. </summary>
	public abstract WorksheetReaderBase ReadSheet(string wsName, CancellationToken ct);


	public abstract Func<BufferedProtoColumnProcessor> CreateColumnProcessorFactory(CancellationToken ct);


	/// <summary> Opens a reader of a sheet together with the range it covers. </summary>
	public (WorksheetReaderBase, IRange) ReadSheet(string wsName, bool lookUpByName, CancellationToken ct)
	{
		WorksheetReaderBase reader = null;
		IRange range = null;

		// Without lookup the name is passed straight to ReadSheet; with lookup it is first
		// resolved and the resolved value is opened.
		if (!lookUpByName)
		{
			reader = ReadSheet(wsName, ct);
			range = reader.GetRange(ct);
		}
		else
		{
			NamedValue sheet = FindSheet(wsName);
			reader = ReadSheet(sheet.GetValue(), ct);
			range = reader.GetRange(sheet, ct);
		}

		return (reader, range);
	}


	// --------- Private fields ---------

	private readonly string _workbookName;

	private readonly WorkbookParts _parts;

}
