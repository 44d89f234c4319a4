using System;
using System.Text;
using System.Threading;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.DataServices;

namespace Morph.DataDrivers.Xml
{
	/// <summary>
	/// A driver for XML export
	/// </summary>
	public class XmlExportDriver
	{
		// target file name
		private string fileName;
		private XmlExportDriverOptions exportOptions;
		private int datasetWidth;  // export dataset width
		private int datasetLength; // export dataset length
		private Field[] fields;    // the dataset fields
		private bool useFakeAsciiSpace; // true if characters not allowed in XML are removed from the exported text
		private CancellationToken token;
		private string projectPath;
		public string ProjectPath
		{
			get => projectPath;
			set => projectPath = value;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileName">The target file name</param>
		/// <param name="dataset">The source dataset</param>
		/// <param name="options">Driver options</param>
		/// <param name="token">The cancellation token</param>
		public XmlExportDriver(string fileName, Dataset dataset, XmlExportDriverOptions options, CancellationToken token)
		{
			StringUtil.EnsureNonEmptyStringArgument(fileName, nameof(fileName));

			this.fileName = fileName;
			this.exportOptions = options;
			ProjectPath = string.Empty;

			fields = dataset.Fields;
			this.datasetLength = dataset.Length;
			this.datasetWidth = dataset.Width;
			this.token = token;

		}

		/// <summary>
		/// Performs XML export according to <see cref="XmlExportDriver"/> settings
		/// </summary>
		public void Export()
		{
			var settings = new XmlWriterSettings
			{
				Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true),
				Indent = exportOptions.IndentElements,
				OmitXmlDeclaration = exportOptions.OmitXmlDeclaration
			};

			// Fail makes the writer throw on characters XML does not allow; the other two
			// options turn checking off, and Remove also drops such characters in
			// QuoteText.
			switch (exportOptions.ProhibitedCharacterOption)
			{
				case ExportXmlProhibitedCharacterOption.Fail:
					settings.CheckCharacters = true;
					useFakeAsciiSpace = false;
					break;

				case ExportXmlProhibitedCharacterOption.Ignore:
					settings.CheckCharacters = false;
					useFakeAsciiSpace = false;
					break;

				case ExportXmlProhibitedCharacterOption.Remove:
					settings.CheckCharacters = false;
					useFakeAsciiSpace = true;
					break;

				default:
					throw new Exception("Unexpected XML export option");
			}

			// The file is written to a temporary path first, so a failed or cancelled export
			// leaves the target as it was.
			FileSystemUtil.ExportThroughTempFile(
				fileName: fileName,
				fileExistsOption: exportOptions.FileExistsOption,
				cancellationToken: token,
				write: (x) => WriteFile(x, settings)
			);
		}

		private void WriteFile(string outputFile, XmlWriterSettings settings)
		{
			// write xml file
			using (XmlWriter writer = XmlWriter.Create(outputFile, settings))
			{
				// The table name passes through the same character handling as cell text, since it
				// is written as an attribute value.
				string tableName = QuoteText(exportOptions.TableName, useFakeAsciiSpace);

				// root element start
				writer.WriteStartElement("morph");
				writer.WriteAttributeString(@"table_name", tableName);
				writer.WriteAttributeString(@"rowcount", datasetLength.ToString());
				writer.WriteAttributeString(@"colcount", datasetWidth.ToString());
				// Round-trip format keeps the UTC marker and full precision, e.g.
				// 2000-01-02T03:04:05.0000000Z.
				writer.WriteAttributeString(@"utc_generation_date", DateTime.UtcNow.ToString("O"));
				writer.WriteAttributeString(@"project_path", ProjectPath);
				// Select export file layout
				switch (exportOptions.FileLayout) {
					case ExportXmlFileLayout.RowBased:
						WriteRowColLayout(writer);
						break;
					case ExportXmlFileLayout.ColumnBased:
						WriteColRowLayout(writer);
						break;
					default:
						throw new Exception("Unexpected XML file export layout");
				}
				// root element end
				writer.WriteEndElement();

				// manual close (={flush+underlying stream close})
				writer.Close();
			}
		}

		// Writes an XML file with the ROW-COL part
		private void WriteRowColLayout(XmlWriter writer)
		{
			// header
			writer.WriteStartElement("header");

			// Header uses fields.Length while the body uses datasetWidth; both come from the same
			// dataset at construction.
			for (int i = 0; i < fields.Length; i++)
			{
				writer.WriteStartElement("h");
				writer.WriteAttributeString(@"i", i.ToString());
				string colname = QuoteText(fields[i].Name, useFakeAsciiSpace);
				writer.WriteAttributeString(@"n", colname);
				writer.WriteEndElement();
			}

			writer.WriteEndElement(); // end of header

			// body
			writer.WriteStartElement("body");

			for (int i = 0; i < datasetLength; i++)
			{
				writer.WriteStartElement("r");
				writer.WriteAttributeString(@"i", i.ToString());

				for (int j = 0; j < datasetWidth; j++)
				{
					writer.WriteStartElement("c");
					writer.WriteAttributeString(@"i", j.ToString());

					// cell
					ExportCell(writer, fields[j][i], useFakeAsciiSpace, token);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement(); // end of body
		}

		// Writes an XML file with the COL-ROW part
		private void WriteColRowLayout(XmlWriter writer)
		{
			// header
			writer.WriteStartElement("header");

			for (int i = 0; i < datasetWidth; i++)
			{
				writer.WriteStartElement("c");
				writer.WriteAttributeString(@"i", i.ToString());
				string colname = QuoteText(fields[i].Name, useFakeAsciiSpace);
				writer.WriteAttributeString(@"n", colname);
				// In this layout the header holds the data: each column element wraps one "r"
				// element that lists every value of the column.
				writer.WriteStartElement("r");

				for (int j = 0; j < datasetLength; j++)
				{
					writer.WriteStartElement("v");
					writer.WriteAttributeString(@"r", j.ToString());

					// cell
					ExportCell(writer, fields[i][j], useFakeAsciiSpace, token);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			writer.WriteEndElement(); // end of header
		}
		private static void ExportCell(XmlWriter writer, Cell cell, bool useFakeAsciiSpace, CancellationToken token)
		{
			// Cancellation is checked once per cell, so a large export stops between cells and not
			// mid-element.
			token.ThrowIfCancellationRequested();
			switch (cell.Tag)
			{
				case Cell.Tags.Number:
					writer.WriteAttributeString(@"t", @"f");
					writer.WriteString(QuoteText(cell.Content, useFakeAsciiSpace));
					break;
				case Cell.Tags.Boolean:
					writer.WriteAttributeString(@"t", @"l");
					writer.WriteString(QuoteText(cell.Content, useFakeAsciiSpace));
					break;
				case Cell.Tags.Text:
					writer.WriteAttributeString(@"t", @"t");
					writer.WriteString(QuoteText(cell.Content, useFakeAsciiSpace));
					break;
				// Missing cells carry only the type attribute and no text, which tells them apart
				// from empty text.
				case Cell.Tags.Nothing:
					writer.WriteAttributeString(@"t", @"m");
					break;
			}
		}

		private static string QuoteText(string text, bool useFakeAsciiSpace)
		{
			if (!useFakeAsciiSpace)
				return text;
			if (string.IsNullOrEmpty(text))
				return string.Empty;
			var sb = new StringBuilder();
			for (var i = 0; i < text.Length; i++) {
				var ch = text[i];
				// A valid surrogate pair is kept whole; other UTF-16 units are tested alone.
				if (char.IsHighSurrogate(ch) && i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], ch)) {
					sb.Append(ch).Append(text[i + 1]);
					i++;
					continue;
				}
				if (!XmlConvert.IsXmlChar(ch))
					continue;
				sb.Append(ch);
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// An options structure for the <see cref="XmlExportDriver"/> 
	/// </summary>
	public struct XmlExportDriverOptions
	{
		public string TableName;
		public ExportXmlFileLayout FileLayout;
		public ExportXmlProhibitedCharacterOption ProhibitedCharacterOption;
		public bool IndentElements;
		public bool OmitXmlDeclaration;
		public FileExistsOptionWithRename FileExistsOption;

		public XmlExportDriverOptions(ExportXmlAction transformation)
		{
			TableName = transformation.Table.Name;
			FileLayout = transformation.FileLayout;
			ProhibitedCharacterOption = transformation.ProhibitedCharacterOption;
			IndentElements = transformation.IndentElements;
			OmitXmlDeclaration = transformation.OmitXmlDeclaration;
			FileExistsOption = transformation.FileExistsOption;
		}
	}
}
