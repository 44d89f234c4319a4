using System;
using System.Threading;
using Morph.DataDrivers.Excel.Import.Model;
using Morph.FSContracts;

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
