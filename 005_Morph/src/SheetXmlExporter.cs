using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Export.Xlsx;
using Morph.FSContracts;

/// <summary>
/// Writes a dataset into a worksheet XML file, keeping the parts of the original worksheet that are not replaced.
/// </summary>
internal sealed class SheetXmlExporter
{
	/// <summary>Number of characters after which Excel coerces further digits of a number to zero.</summary>
	private const int MaxValidDigitsCountInDbl62 = 15;

	private readonly string _worksheetFile;
	private readonly string _ns;
	private readonly string _worksheetId;

	/// <summary>
	/// Creates an instance of <see cref="SheetXmlExporter"/> for the worksheet <paramref name="worksheetId"/> stored in <paramref name="worksheetFile"/>.
	/// </summary>
	/// <param name="worksheetFile">The path to the worksheet XML file.</param>
	/// <param name="worksheetId">The name of the worksheet.</param>
	/// <param name="useStrictNamespace">Whether the strict OpenXML namespace is used for the written elements.</param>
	private SheetXmlExporter(string worksheetFile, string worksheetId, bool useStrictNamespace)
	{
		// The same checks run in Create, so a failing argument is reported the same way whichever
		// path constructs the instance.
		StringUtil.EnsureNonEmptyStringArgument(worksheetFile, StringResolver.Lookup(-1523326517));
		StringUtil.EnsureNonEmptyStringArgument(worksheetId, StringResolver.Lookup(-1523380185));
		_worksheetId = worksheetId;
		_worksheetFile = worksheetFile;
		// Every element written later uses this namespace, so the rewritten sheet stays in the
		// namespace family chosen here.
		_ns = useStrictNamespace ? StringResolver.Lookup(-1523382365) : StringResolver.Lookup(-1523381612);
	}

	/// <summary>The nested tags of the worksheet root tag in their canonical order.</summary>
	private static readonly string[] _nestedTagsInCanonicalOrder = new string[]
	{
		StringResolver.Lookup(-1523369948),
		StringResolver.Lookup(-1523369962),
		StringResolver.Lookup(-1523369978),
		StringResolver.Lookup(-1523369993),
		StringResolver.Lookup(-1523370013),
		StringResolver.Lookup(-1523370026),
		StringResolver.Lookup(-1523370042),
		StringResolver.Lookup(-1523370060),
		StringResolver.Lookup(-1523370082),
		StringResolver.Lookup(-1523370104),
		StringResolver.Lookup(-1523369286),
		StringResolver.Lookup(-1523370120),
		StringResolver.Lookup(-1523370136),
		StringResolver.Lookup(-1523370158),
		StringResolver.Lookup(-1523370179),
		StringResolver.Lookup(-1523370198),
		StringResolver.Lookup(-1523370213),
		StringResolver.Lookup(-1523370241),
		StringResolver.Lookup(-1523370263),
		StringResolver.Lookup(-1523370282),
		StringResolver.Lookup(-1523370299),
		StringResolver.Lookup(-1523370317),
		StringResolver.Lookup(-1523370333),
		StringResolver.Lookup(-1523370354),
		StringResolver.Lookup(-1523370370),
		StringResolver.Lookup(-1523370386),
		StringResolver.Lookup(-1523370407),
		StringResolver.Lookup(-1523370425),
		StringResolver.Lookup(-1523370445),
		StringResolver.Lookup(-1523370461),
		StringResolver.Lookup(-1523370475),
		StringResolver.Lookup(-1523370495),
		StringResolver.Lookup(-1523370517),
		StringResolver.Lookup(-1523370531),
		StringResolver.Lookup(-1523370550),
		StringResolver.Lookup(-1523370563),
		StringResolver.Lookup(-1523370585),
		StringResolver.Lookup(-1523370604),
	};




	/// <summary>The name of the worksheet.</summary>
	public string SheetName()
	{
		return _worksheetId;
	}




	/// <summary>
	/// Creates an instance for the worksheet <paramref name="sheetName"/> managed by <paramref name="tables"/>.
	/// </summary>
	public static SheetXmlExporter CreateForDataset(TableManager tables, string sheetName)
	{
		if (tables == null)
		{
			throw new ArgumentNullException(StringResolver.Lookup(-1523370615));
		}
		// The worksheet path and the namespace choice both come from the same table manager, so
		// they always describe one workbook.
		return Create(tables.GetTablePath(sheetName), sheetName, tables.UsesStrictNamespaces());
	}




	/// <summary>
	/// Creates an instance for the worksheet <paramref name="worksheetId"/> stored in <paramref name="worksheetFile"/>.
	/// </summary>
	public static SheetXmlExporter Create(string worksheetFile, string worksheetId, bool useStrictNamespace)
	{
		StringUtil.EnsureNonEmptyStringArgument(worksheetFile, StringResolver.Lookup(-1523326517));
		StringUtil.EnsureNonEmptyStringArgument(worksheetId, StringResolver.Lookup(-1523380185));
		return new SheetXmlExporter(worksheetFile, worksheetId, useStrictNamespace);
	}




	/// <summary>
	/// Writes the embedded worksheet template matching the namespaces of <paramref name="tables"/> to <paramref name="destinationFile"/>.
	/// </summary>
	public static void WriteTemplate(TableManager tables, string destinationFile)
	{
		if (tables == null)
		{
			throw new ArgumentNullException(StringResolver.Lookup(-1523370628));
		}
		// The template is picked by namespace family so that a new sheet matches the rest of the
		// workbook.
		string resourceName = tables.UsesStrictNamespaces() ? StringResolver.Lookup(-1523370689) : StringResolver.Lookup(-1523370637);
		byte[] template = ReflectionUtil.GetEmbeddedResourceBytes(Assembly.GetExecutingAssembly(), resourceName);
		// The destination is checked before any bytes are written.
		FileSystemUtil.CheckFile(destinationFile, false);
		File.WriteAllBytes(destinationFile, template);
	}




	/// <summary>
	/// Rewrites the worksheet file <see cref="_worksheetFile"/> with the data of <paramref name="dataset"/>,
	/// keeping the nested tags that are not replaced.
	/// </summary>
	/// <param name="dataset">The dataset to write.</param>
	/// <param name="columnsDescription">The description of the columns.</param>
	/// <param name="sharedStrings">The shared strings of the workbook.</param>
	/// <param name="tablePartId">The relationship id of the table part, or null or empty if there is none.</param>
	/// <param name="resetLayout">Whether the sheet views are replaced and existing table parts are dropped.</param>
	/// <param name="cancellationToken"></param>
	public void WriteSheet(Dataset dataset, IndexCount[] columnsDescription, SharedStringTable sharedStrings, string tablePartId, bool resetLayout, CancellationToken cancellationToken)
	{
		// Output goes to a side file first; the source is only replaced at the end, so a failure
		// or cancellation part way leaves the original sheet intact.
		string intermediateFile = _worksheetFile + StringResolver.Lookup(-1523347958);
		using (FileStream sourceStream = new FileStream(_worksheetFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096 * 32, FileOptions.SequentialScan))
		using (XmlReader sourceReader = XmlReader.Create(sourceStream, new XmlReaderSettings() { IgnoreComments = true, DtdProcessing = DtdProcessing.Prohibit }))
		using (FileStream intermediateStream = new FileStream(intermediateFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096 * 32, FileOptions.SequentialScan))
		using (XmlWriter intermediateWriter = XmlWriter.Create(intermediateStream, new XmlWriterSettings() { Encoding = new System.Text.UTF8Encoding(false) }))
		{
			// Everything before the root element is skipped; a file without the root element is
			// rejected before anything is written to the side file.
			if (!XmlStreamExtensions.MoveTo(sourceReader, StringResolver.Lookup(-1523370747)))
			{
				throw new InvalidOperationException(StringResolver.Lookup(-1523370763));
			}

			// Open the target XML document with the worksheet tag, reusing all attributes from the original worksheet tag.
			intermediateWriter.WriteStartDocument(true);
			intermediateWriter.WriteStartElement(StringResolver.Lookup(-1523370747), _ns);
			// Copying the root attributes keeps the namespace declarations and prefixes that the
			// copied child elements may depend on.
			intermediateWriter.WriteAttributes(sourceReader, true);

			// Proceed to next nested tag within the worksheet tag.
			sourceReader.Read();

			// Loop through the nested tags of the worksheet tag in their canonical order.
			for (int i = 0; i < _nestedTagsInCanonicalOrder.Length; i++)
			{
				// Break ASAP if cancellation is requested.
				cancellationToken.ThrowIfCancellationRequested();

				// Copy over the nested tags that are missing from the canonical order.
				while (sourceReader.NodeType == XmlNodeType.Element && Array.IndexOf(_nestedTagsInCanonicalOrder, sourceReader.LocalName) < i)
				{
					// A tag outside the canonical list has index -1, which is below every i, so
					// unknown tags are copied through in their source position.
					int idx = Array.IndexOf(_nestedTagsInCanonicalOrder, sourceReader.LocalName);
					// A known tag whose index is below i sits after a later tag, so the order
					// cannot be rebuilt and the sheet is rejected.
					if (idx < 0)
					{
						intermediateWriter.WriteNode(sourceReader, true);
					}
					else
					{
						// A tag of the canonical order appears out of its place.
						throw new InvalidDataException(StringResolver.Lookup(-1523370792) + StringUtil.InDoubleQuotes(SheetName()) + StringResolver.Lookup(-1523370807) + StringUtil.InDoubleQuotes(sourceReader.LocalName) + StringResolver.Lookup(-1523370834));
					}
				}

				string tag = _nestedTagsInCanonicalOrder[i];
				// The tags handled below are written even when the source lacks them; all other
				// tags are only copied if present.
				if (tag == StringResolver.Lookup(-1523369962))
				{
					// Write the dimension tag based on the dataset.
					IfIsElementOrWriteReplacementFollowedBySkip(sourceReader, intermediateWriter, tag, (x) => WriteMinimalDimensionTag(x, dataset), false);
				}
				else if (tag == StringResolver.Lookup(-1523369978))
				{
					// The existing views are kept unless the layout is reset, because they may
					// hold panes and selections set by the user.
					if (resetLayout)
					{
						// Replace whatever given by a default sheet views tag.
						IfIsElementOrWriteReplacementFollowedBySkip(sourceReader, intermediateWriter, tag, WriteCanonicalSheetViewsTag, false);
					}
					else
					{
						// Copies the existing views element unchanged, or writes nothing if the
						// source has none.
						WriteOtherNestedTagsVerbatim(sourceReader, intermediateWriter, tag);
					}
				}
				else if (tag == StringResolver.Lookup(-1523370013))
				{
					// Write a description of each column.
					IfIsElementOrWriteReplacementFollowedBySkip(sourceReader, intermediateWriter, tag, (x) => WriteColsTags(x, columnsDescription, cancellationToken), false);
				}
				else if (tag == StringResolver.Lookup(-1523370026))
				{
					// Write the data from the supplied dataset while the original data is skipped.
					IfIsElementOrWriteReplacementFollowedBySkip(sourceReader, intermediateWriter, tag, (x) => WriteDataRowsTags(x, dataset, columnsDescription, sharedStrings.GetIndexMap(), cancellationToken), true);
				}
				else if (tag == StringResolver.Lookup(-1523370585))
				{
					// Table parts need their own handling because the existing element may be
					// kept, dropped or replaced.
					WriteTablePartsTag(sourceReader, intermediateWriter, tablePartId, resetLayout);
				}
				else
				{
					WriteOtherNestedTagsVerbatim(sourceReader, intermediateWriter, tag);
				}
			}

			// Close the root worksheet tag, then the document.
			intermediateWriter.WriteEndElement();
			intermediateWriter.WriteEndDocument();
		}

		// The overwrite only happens once every writer is disposed and the side file is complete.
		File.Move(intermediateFile, _worksheetFile, true);
	}




	/// <summary>
	/// Writes the dimension tag describing the range occupied by <paramref name="dataset"/>.
	/// </summary>
	/// <param name="writer"></param>
	/// <param name="dataset"></param>
	private void WriteMinimalDimensionTag(XmlWriter writer, Dataset dataset)
	{
		// The range comes from the dataset alone, so it is rebuilt from the data even when the
		// source range was larger.
		XmlStreamExtensions.WriteElementAndAttribute(writer, StringResolver.Lookup(-1523369962), _ns, StringResolver.Lookup(-1523369253), CellRange.FromDataset(dataset).ToRelativeString());
	}




	/// <summary>
	/// Writes a default sheet views tag with a single view and a single selection.
	/// </summary>
	/// <param name="writer"></param>
	private void WriteCanonicalSheetViewsTag(XmlWriter writer)
	{
		writer.WriteStartElement(StringResolver.Lookup(-1523369978), _ns);
		writer.WriteStartElement(StringResolver.Lookup(-1523370863), _ns);
		writer.WriteAttributeString(StringResolver.Lookup(-1523370879), StringResolver.Lookup(-1523378862));
		writer.WriteStartElement(StringResolver.Lookup(-1523370902), _ns);
		XmlStreamExtensions.WriteAttributes(writer, new (string, string)[]
		{
			(StringResolver.Lookup(-1523370918), StringResolver.Lookup(-1523370933)),
			(StringResolver.Lookup(-1523370944), StringResolver.Lookup(-1523370933)),
		});
		writer.WriteEndElement(); // selection
		writer.WriteEndElement(); // sheetView
		writer.WriteEndElement(); // sheetViews
	}




	/// <summary>
	/// Writes the columns tag with one nested column tag per described column.
	/// </summary>
	/// <param name="writer"></param>
	/// <param name="description"></param>
	/// <param name="cancellationToken"></param>
	private void WriteColsTags(XmlWriter writer, IndexCount[] description, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		if (description.Length == 0)
		{
			return;
		}

		writer.WriteStartElement(StringResolver.Lookup(-1523370013), _ns);
		for (int i = 0; i < description.Length; i++)
		{
			// The width is the description's Index divided by 6; for example an Index of 90 gives
			// a width of 15.
			double columnWidth = Convert.ToDouble(description[i].Index) / 6;
			// The invariant culture keeps the decimal point as a dot whatever the machine locale
			// is.
			string columnWidthWithinBound = columnWidth.ToString(StringResolver.Lookup(-1523370956), CultureInfo.InvariantCulture);

			writer.WriteStartElement(StringResolver.Lookup(-1523370978), _ns);
			// Each column element covers exactly one column, so min and max are both the one-based
			// position i + 1.
			XmlStreamExtensions.WriteAttributes(writer, new (string, string)[]
			{
				(StringResolver.Lookup(-1523370988), StringResolver.Lookup(-1523344202)),
				(StringResolver.Lookup(-1523371006), (i + 1).ToString()),
				(StringResolver.Lookup(-1523371016), (i + 1).ToString()),
				(StringResolver.Lookup(-1523381216), columnWidthWithinBound),
			});
			writer.WriteEndElement();
		}
		writer.WriteEndElement(); // cols
	}




	/// <summary>
	/// Writes the sheet data tag with a header row of field names followed by one row per dataset row.
	/// </summary>
	/// <param name="writer"></param>
	/// <param name="dataset"></param>
	/// <param name="columnsDescription"></param>
	/// <param name="stringIndexes">The indexes of the shared strings.</param>
	/// <param name="cancellationToken"></param>
	private void WriteDataRowsTags(XmlWriter writer, Dataset dataset, IndexCount[] columnsDescription, IReadOnlyDictionary<string, int> stringIndexes, CancellationToken cancellationToken)
	{
		writer.WriteStartElement(StringResolver.Lookup(-1523370026), _ns);

		// Write the column header row.
		writer.WriteStartElement(StringResolver.Lookup(-1523371026), _ns);
		// Row references are one-based, so dataset index 0 becomes the first sheet row and holds
		// the headers.
		writer.WriteAttributeString(StringResolver.Lookup(-1523369346), SheetHelper.ToOneBasedText(0));

		for (int j = 0; j < dataset.Width; j++)
		{
			cancellationToken.ThrowIfCancellationRequested();

			string columnName = dataset.Fields[j].Name;
			CellRecord headerCell = new CellRecord(0, j);
			// A header that reads as a number is written as a number cell; any other header must
			// already be in the shared string table.
			decimal? amount = NumberUtil.ParseTextToNumber(columnName, false);
			if (amount.HasValue)
			{
				// A long header that parses to zero is cut to 15 characters; for example a
				// 20-digit run of zeros keeps only its first 15.
				if (amount == decimal.Zero && columnName.Length > MaxValidDigitsCountInDbl62)
				{
					// Anything past the length of valid digits is coerced to zero by Excel.
					headerCell.SetValue(columnName.Substring(0, MaxValidDigitsCountInDbl62));
				}
				else
				{
					headerCell.SetValue(columnName);
				}
			}
			else
			{
				// Write a shared string cell.
				headerCell.SetType(StringResolver.Lookup(-1523371036));
				// The lookup throws if the header text was not added to the shared strings
				// beforehand.
				headerCell.SetValue(stringIndexes[columnName].ToString(CultureInfo.InvariantCulture));
			}

			WriteOpenXMlCell(writer, headerCell);
		}
		writer.WriteEndElement();

		// Write the actual data rows.
		for (int i = 0; i < dataset.Length; i++)
		{
			cancellationToken.ThrowIfCancellationRequested();

			writer.WriteStartElement(StringResolver.Lookup(-1523371026), _ns);
			// Data rows start one below the header, so dataset row i becomes sheet row i + 2.
			writer.WriteAttributeString(StringResolver.Lookup(-1523369346), SheetHelper.ToOneBasedText(i + 1));

			for (int j = 0; j < dataset.Width; j++)
			{
				// Write a cell only if a non-trivial value exists.
				CellRecord? rowItem = CreateExportDataValueItem(dataset, columnsDescription[j], stringIndexes, j, i);

				if (rowItem != null)
				{
					WriteOpenXMlCell(writer, rowItem);
				}
			}

			writer.WriteEndElement();
		}

		writer.WriteEndElement();
	}




	/// <summary>
	/// Writes one cell tag with its reference, type, style and value.
	/// </summary>
	/// <param name="writer"></param>
	/// <param name="cell"></param>
	private void WriteOpenXMlCell(XmlWriter writer, CellRecord cell)
	{
		writer.WriteStartElement(StringResolver.Lookup(-1523349450), _ns);
		writer.WriteAttributeString(StringResolver.Lookup(-1523369346), SheetHelper.CellReference(cell.Column(), cell.Row()));
		// The type and style attributes are left out when empty, so a cell without them takes the
		// default number type and default style.
		if (!string.IsNullOrEmpty(cell.Type()))
		{
			writer.WriteAttributeString(StringResolver.Lookup(-1523368348), cell.Type());
		}
		if (!string.IsNullOrEmpty(cell.Style()))
		{
			writer.WriteAttributeString(StringResolver.Lookup(-1523371036), cell.Style());
		}
		// A value element is always written, including the header cells built without a type.
		writer.WriteElementString(StringResolver.Lookup(-1523371044), _ns, cell.Value());
		writer.WriteEndElement();
	}




	/// <summary>
	/// Creates a cell record for the dataset value at <paramref name="fromDatasetColNumber"/> and <paramref name="fromDatasetRowNumber"/>,
	/// or null if the value is nothing.
	/// </summary>
	/// <param name="dataset"></param>
	/// <param name="column">The description of the column.</param>
	/// <param name="stringIndexes">The indexes of the shared strings.</param>
	/// <param name="fromDatasetColNumber">Zero-based index of the column.</param>
	/// <param name="fromDatasetRowNumber">Zero-based index of the row.</param>
	/// <returns></returns>
	private CellRecord? CreateExportDataValueItem(Dataset dataset, IndexCount column, IReadOnlyDictionary<string, int> stringIndexes, int fromDatasetColNumber, int fromDatasetRowNumber)
	{
		Cell c = dataset.RefCell(fromDatasetColNumber, fromDatasetRowNumber);
		if (c.IsNothing)
		{
			// No element is needed.
			return null;
		}

		// The row is shifted by one past the header row. Note that the constructor arguments are
		// named column and row but are passed here as row then column, and the writer reads them
		// back through the same accessors.
		CellRecord itemToExport = new CellRecord(fromDatasetRowNumber + 1, fromDatasetColNumber);

		// A negative Count means no style, so the cell keeps the default style.
		if (column.Count >= 0)
		{
			itemToExport.SetStyle(column.Count.ToString(CultureInfo.InvariantCulture));
		}

		if (c.IsText)
		{
			// Write a shared string cell.
			itemToExport.SetType(StringResolver.Lookup(-1523371036));
			Cell.Text text = ((Cell.Text)c);
			// Text values must already be in the shared string table or the lookup throws.
			itemToExport.SetValue(stringIndexes[text.Item].ToString(CultureInfo.InvariantCulture));
		}
		else if (c.IsNumber)
		{
			Cell.Number num = ((Cell.Number)c);
			itemToExport.SetValue(num.Item.ToString(CultureInfo.InvariantCulture));

			// A zero whose invariant text is longer than 15 characters is cut to 15, matching the
			// header rule.
			if (num.Item == decimal.Zero && itemToExport.Value().Length > MaxValidDigitsCountInDbl62)
			{
				// Anything past the length of valid digits is coerced to zero by Excel.
				itemToExport.SetValue(itemToExport.Value().Substring(0, MaxValidDigitsCountInDbl62));
			}
		}
		else if (c.IsBoolean)
		{
			itemToExport.SetType(StringResolver.Lookup(-1523371052));
			Cell.Boolean bl = ((Cell.Boolean)c);
			itemToExport.SetValue(bl.Item ? StringResolver.Lookup(-1523371074) : StringResolver.Lookup(-1523371062));
		}
		else if (c.IsError)
		{
			itemToExport.SetType(StringResolver.Lookup(-1523371052));
			Cell.Error err = ((Cell.Error)c);
			// 32767 is the cell text length limit for spreadsheets; a longer error text fails the
			// whole export and names the offending cell.
			if (err.Item.Length > 32767)
			{
				throw new FieldNameException(dataset, fromDatasetColNumber, fromDatasetRowNumber);
			}
			itemToExport.SetValue(StringResolver.Lookup(-1523371083) + err.Item);
		}

		return itemToExport;
	}




	/// <summary>
	/// Writes the table parts tag. Without <paramref name="tablePartId"/> an existing tag is copied over or, if <paramref name="dropExisting"/>, skipped.
	/// Otherwise an existing tag is skipped and a tag referencing the single table part <paramref name="tablePartId"/> is written.
	/// </summary>
	/// <param name="reader"></param>
	/// <param name="writer"></param>
	/// <param name="tablePartId"></param>
	/// <param name="dropExisting"></param>
	private void WriteTablePartsTag(XmlReader reader, XmlWriter writer, string tablePartId, bool dropExisting)
	{
		if (string.IsNullOrEmpty(tablePartId))
		{
			if (XmlStreamExtensions.IsElement(reader, StringResolver.Lookup(-1523370585)))
			{
				if (dropExisting)
				{
					// With a layout reset and no new part, an existing table parts element is
					// dropped.
					reader.Skip();
					return;
				}
				writer.WriteNode(reader, true);
				return;
			}
		}
		else
		{
			if (XmlStreamExtensions.IsElement(reader, StringResolver.Lookup(-1523370585)))
			{
				int depth = reader.Depth;
				int tablePartCount = 0;
				bool isEmpty = reader.IsEmptyElement;
				reader.Read();
				// The loop walks until the matching end tag at the same depth, counting the table
				// part entries along the way.
				while (!isEmpty && (reader.NodeType != XmlNodeType.EndElement || reader.Depth != depth || reader.LocalName != StringResolver.Lookup(-1523370585)))
				{
					if (XmlStreamExtensions.IsElement(reader, StringResolver.Lookup(-1523371091)))
					{
						// Only a single table part can be replaced; more than one aborts the
						// rewrite.
						if (++tablePartCount > 1)
						{
							throw new Exception(StringResolver.Lookup(-1523370792) + StringUtil.InDoubleQuotes(SheetName()) + StringResolver.Lookup(-1523371107));
						}
					}
					reader.Read();
				}
				// Moves past the end tag so the main loop continues with the next sibling.
				if (!isEmpty)
				{
					reader.Read();
				}
			}

			writer.WriteStartElement(StringResolver.Lookup(-1523370585), _ns);
			writer.WriteAttributeString(StringResolver.Lookup(-1523368586), StringResolver.Lookup(-1523344202));
			writer.WriteStartElement(StringResolver.Lookup(-1523371091), _ns);
			// The id attribute goes into the relationships namespace, so the id must match a
			// relationship of this sheet.
			writer.WriteAttributeString(StringResolver.Lookup(-1523344070), StringResolver.Lookup(-1523371161), tablePartId);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}




	/// <summary>
	/// Copies the current element over if it is named <paramref name="nodeName"/>.
	/// </summary>
	private static void WriteOtherNestedTagsVerbatim(XmlReader reader, XmlWriter writer, string nodeName)
	{
		if (XmlStreamExtensions.IsElement(reader, nodeName))
		{
			writer.WriteNode(reader, true);
		}
	}




	/// <summary>
	/// Writes the replacement through <paramref name="dataWriter"/>, skipping the current element first if it is named <paramref name="nodeName"/>.
	/// </summary>
	/// <param name="reader"></param>
	/// <param name="writer"></param>
	/// <param name="nodeName"></param>
	/// <param name="dataWriter"></param>
	/// <param name="skipInParallel">Whether the element is skipped while the replacement is being written.</param>
	private static void IfIsElementOrWriteReplacementFollowedBySkip(XmlReader reader, XmlWriter writer, string nodeName, Action<XmlWriter> dataWriter, bool skipInParallel)
	{
		if (!XmlStreamExtensions.IsElement(reader, nodeName))
		{
			dataWriter(writer);
			return;
		}

		// Without parallel skipping, the source element is consumed before the replacement is
		// written.
		if (!skipInParallel)
		{
			reader.Skip();
			dataWriter(writer);
			return;
		}

		// Skipping the sheet data runs on another thread while the new rows are written. This is
		// possible because the writer never touches the reader; the finally block waits for the
		// skip, so the reader is positioned past the element before the caller reads again, and
		// any skip error surfaces there.
		Task skipTask = Task.Run(reader.Skip);
		try
		{
			dataWriter(writer);
		}
		finally
		{
			skipTask.GetAwaiter().GetResult();
		}
	}




	/// <summary>
	/// A single cell to be written.
	/// </summary>
	private sealed class CellRecord
	{
		private readonly int _column;
		private readonly int _row;
		private string _style;
		private string _type;
		private string _value;

		public CellRecord(int column, int row)
		{
			_column = column;
			_row = row;
		}

		public int Column()
		{
			return _column;
		}

		public int Row()
		{
			return _row;
		}

		public string Style()
		{
			return _style;
		}

		public void SetStyle(string style)
		{
			_style = style;
		}

		public string Type()
		{
			return _type;
		}

		public void SetType(string type)
		{
			_type = type;
		}

		public string Value()
		{
			return _value;
		}

		public void SetValue(string value)
		{
			_value = value;
		}
	}
}
