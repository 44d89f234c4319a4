/*
 * Imports XML into dataset fields. The options struct turns an import action and its parameters
 * into plain values, and the driver reads a document from a file or from a string. Both entry
 * points then share one routine: it selects the elements at the configured path as rows, builds a
 * column schema from them, and parses the rows into proto-columns that become the fields. Notes
 * about extra nodes are returned with the fields in the result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Xml.Parser;
using Morph.DataServices;

namespace Morph.DataDrivers.Xml
{
	/// <summary>
	/// Contains parameters for <see cref="XmlImportDriver"/>
	/// </summary>
	public struct XmlImportDriverOptions
	{
		public string Path;
		public char DecimalSeparator;
		public CultureInfo CultureInfo;
		public DtdProcessing DtdProcessing;
		public bool ParseAllAsText;
		public bool LoadAllColumns;
		public List<string> ColumnNames;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlImportDriverOptions"/> struct
		/// </summary>
		public XmlImportDriverOptions(ImportXmlAction action, ParameterCollection parameters)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// The path is resolved against the parameters and the first input.
			Path = action.Path.GetTextValue(parameters, action.FirstInput);
			DecimalSeparator = action.DecimalSeparator.DecimalSeparatorToChar();
			// Both separators go into the culture, while the decimal separator is also kept as a
			// char, and both are handed to the parser.
			CultureInfo = TextUtil.CreateCultureInfo(action.DecimalSeparator, action.ThousandSeparator);
			DtdProcessing = action.DtdProcessing;
			// Only the AllText setting forces text, and any other value-type setting lets the
			// parser type the values.
			ParseAllAsText = action.ValueTypes == XmlValueTypes.AllText;
			LoadAllColumns = action.LoadAllColumns;
			ColumnNames = action.ColumnNames.ToList();
		}
	}

	/// <summary>
	/// Represents a driver for importing data from XML 
	/// </summary>
	public class XmlImportDriver
	{
		private readonly XmlImportDriverOptions options;
		private readonly CancellationToken cancellationToken;

		public XmlImportDriver(XmlImportDriverOptions options, CancellationToken cancellationToken)
		{
			this.options = options;
			this.cancellationToken = cancellationToken;
		}

		/// <summary>
		/// Imports data from the specified XML file 
		/// </summary>
		/// <param name="fileName">Name of the file which contains XML data</param>
		public ImportResult ImportFromFile(string fileName)
		{
			if (fileName == null)
				throw new ArgumentNullException(nameof(fileName));

			var document = XmlDocument.ReadFile(fileName, options.DtdProcessing);
			return ImportFromXmlDocument(document);
		}

		/// <summary>
		/// Imports data from the specified XML text
		/// </summary>
		/// <param name="xmlString"> String which contains data in XML format</param>
		public ImportResult ImportFromText(string xmlString)
		{
			if (xmlString == null)
				throw new ArgumentNullException(nameof(xmlString));

			var document = XmlDocument.ReadText(xmlString, options.DtdProcessing);
			return ImportFromXmlDocument(document);
		}

		private ImportResult ImportFromXmlDocument(XmlDocument document)
		{
			var rows = document.GetRowsForPath(options.Path);
			// A path that matches nothing is an error, whereas a matched tree with an empty leaf
			// ends below in an empty dataset.
			if (!rows.Any())
				throw new Exception(string.Format(Localize("No elements found for path {0}"), options.Path.InDoubleQuotes()));

			// LoadAllColumns and ColumnNames decide which child nodes the schema turns into
			// columns.
			var sources = XmlSchemaBuilder.Build(rows, options.LoadAllColumns, options.ColumnNames);

			var info = new List<string>();

			// Nodes outside the schema are reported only when all columns are loaded, and the
			// message tells the user to switch to selected columns to skip them.
			if (sources.GetForeignPaths().Count > 0 && options.LoadAllColumns)
			{
				var msg = string.Format(
					Localize("Additional nodes found: {0}.\r\n\r\nChange 'Column selection' property value to 'Import SELECTED columns' to skip them during import"),
					MessagesUtil.ItemNames(sources.GetForeignPaths(), Localize("node"), Localize("nodes"),
						StringUtil.InDoubleQuotes)
				);
				info.Add(msg);
			}

			var parser = XmlTreeBuilder.Build(document, sources);

			// An empty leaf returns the empty dataset's fields but still carries any info
			// messages.
			if (parser.IsEmptyLeaf())
				return new ImportResult(DatasetModule.empty.Fields, info);

			var parserOptions = new XmlParserOptions();
			// Missing nodes count as errors only when the columns were chosen by hand.
			parserOptions.AddErrorForMissingNodes = !options.LoadAllColumns;
			parserOptions.CultureInfo = options.CultureInfo;
			parserOptions.DecimalSeparator = options.DecimalSeparator;
			parserOptions.ParseAllAsText = options.ParseAllAsText;
			var xmlParser = new XmlParser(parser, sources, options.Path, parserOptions, cancellationToken);
			// All rows are parsed in one call, and the returned count is not needed here.
			xmlParser.ParseElements(rows);

			var ptoFields = xmlParser.GetProtoColumns();
			return new ImportResult(DatasetModule.FromProtoColumns(ptoFields), info);
		}

		private string Localize(string s) =>
			Localizer.Localize(this, s);
	}
}
