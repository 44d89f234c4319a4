/*
 * Parses XML held in one text column of a dataset and inserts the parsed values as new columns at
 * that column's position. The static GetPaths and GetChildPaths read only the first cell, to list
 * the paths it offers. ParseColumn makes two passes over the cells. DiscoverPathsInCells parses
 * every cell into one shared schema and requires every document's namespaces to equal the first's.
 * ParseXml then parses each cell again with a single parser built from the first document,
 * recording the source cell index of every output row so the original columns can be repeated to
 * line up. Cancellation is checked once per cell.
 */
using System;
using System.Linq;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;

using Morph.DataDrivers.Common;
using Morph.DataDrivers.Xml.Parser;
using Morph.DataServices;

using Morph.FSContracts;
namespace Morph.DataDrivers.Xml
{
	/// <summary>
	/// A driver which parses XML data in a dataset and append results to the dataset
	/// </summary>
	public class XmlParseDriver
	{
		private readonly Dataset dataset;
		private readonly XmlParseDriverOptions options;
		private readonly CancellationToken token;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlParseDriver"/> class
		/// </summary>
		/// <param name="dataset">The source dataset</param>
		/// <param name="options">Driver options</param>
		/// <param name="cancellationToken">The cancellation token</param>
		/// <exception cref="ArgumentNullException">Throws if <paramref name="dataset"/> is <c>null</c></exception>
		public XmlParseDriver(Dataset dataset, XmlParseDriverOptions options, CancellationToken cancellationToken)
		{
			if (dataset == null)
				throw new ArgumentNullException(nameof(dataset));
			this.dataset = dataset;
			this.options = options;
			this.token = cancellationToken;
		}

		/// <summary>
		/// Returns all paths present in the specified XML data
		/// </summary>
		/// <param name="dataset">The <see cref="Dataset"/> which contains XML data</param>
		/// <param name="columnName">The column name which contains XML data</param>
		/// <param name="dtdProcessing">Specifies how to process DTD</param>
		/// <returns>Array of available paths</returns>
		public static string[] GetPaths(Dataset dataset, string columnName,
			DtdProcessing dtdProcessing, CancellationToken cancellationToken)
		{
			if (dataset == null)
				throw new ArgumentNullException(nameof(dataset));
			StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));
			var field = dataset.GetField(columnName);

			// With no rows there is no first cell to read, so an empty list is returned.
			if (dataset.Length == 0)
				return new string[0];

			try
			{
				// Only the first cell is inspected, so paths that appear only in later cells are
				// not listed.
				var cell = field[0] as Cell.Text;
				if (cell == null)
					throw new Exception("Cell (1," + columnName.ColumnName() + ") does not contain text");
				var document = XmlDocument.ReadText(cell.Item, dtdProcessing);
				return document.GetPaths().ToArray();
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown as is, so the catch below does not turn it into a parse
				// failure.
				throw;
			}
			catch (Exception ex)
			{
				// Only the message of the original exception is carried into the new one.
				throw new Exception("Failed to parse XML document: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns all paths present in the specified XML data
		/// </summary>
		/// <param name="dataset">The <see cref="Dataset"/> which contains XML data</param>
		/// <param name="columnName">The column name which contains XML data</param>
		/// <param name="path">The path to element where columns are located</param>
		/// <param name="dtdProcessing">Specifies how to process DTD</param>
		public static string[] GetChildPaths(Dataset dataset, string columnName,
			string path, DtdProcessing dtdProcessing, CancellationToken cancellationToken)
		{
			if (dataset == null)
				throw new ArgumentNullException(nameof(dataset));
			StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));

			if (path == null)
				throw new ArgumentNullException(nameof(path));

			var field = dataset.GetField(columnName);

			if (dataset.Length == 0)
				return new string[0];

			try
			{
				var cell = field[0] as Cell.Text;
				if (cell == null)
					throw new Exception("Cell (1," + columnName.ColumnName() + ") does not contain text");
				var document = XmlDocument.ReadText(cell.Item, dtdProcessing);
				return document.GetColumnsListForPath(path).ToArray();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to parse XML document: " + ex.Message);
			}
		}

		/// <summary>
		/// Calls parse process and returns new dataset
		/// </summary>
		public ImportResult ParseColumn(Func<Field[], Field[]> registerNewFields)
		{
			// The index both finds the XML column and serves as the position where InsertFields
			// places the new columns.
			var index = dataset.GetFieldIndex(options.ColumnName);
			var field = dataset.Fields[index];

			var info = new List<string>();

			Field[] fields;
			Field[] dataFields;

			// parsing process
			if (field.Length > 0)
			{
				var ptos = ParseXml(field);
				var ptoFields = ptos.protoColumns;
				var pathIndexes = ptos.rootIndexes;
				var unknownPaths = ptos.unknownPaths;

				// Unknown nodes matter only when all paths are parsed, and the message suggests
				// choosing child nodes by hand.
				if (unknownPaths.Count > 0 && options.ParseAllPaths)
				{
					var msg = "Additional nodes found: " 
						+ MessagesUtil.ItemNames(unknownPaths, "node", "nodes", StringUtil.InDoubleQuotes)
						+ ". " + "Change 'Child nodes' parameter to 'Select child nodes manually'.";
					info.Add(msg);
				}

				fields = DatasetModule.FromProtoColumns(ptoFields);
				// Each parsed column is renamed from its path, using the parse path and the column
				// naming mode.
				fields = Array.ConvertAll(fields, field => new Field(
					XmlUtil.GetParsedFieldName(field.Name, options.Path,
						options.ColumnNamesMode), field.Column));

				// pathIndexes repeats each source row once per element parsed from its cell. For
				// example, cell 0 yielding two elements and cell 1 yielding one gives [0,0,1], so
				// the original columns get three rows that line up with the parsed ones.
				dataFields = DatasetModule.SelectRows(
					pathIndexes.ToArray(), token, dataset.Fields);
			}
			else
			{
				// An empty XML column still yields output. Parsing all paths gives no new columns,
				// while manual selection gives one zero-length column per selected path, so the
				// output has the same shape either way.
				if (options.ParseAllPaths)
				{
					// no columns
					fields = Array.Empty<Field>();
				}
				else
				{
					fields = Array.ConvertAll(options.SelectedChildPaths.ToArray(),
						item => FieldModule.createZeroLengthColumn(XmlUtil.GetParsedFieldName(
							item, options.Path, options.ColumnNamesMode)));
				}

				dataFields = dataset.Fields;
			}

			// The callback's returned fields, not the ones built here, are the ones inserted.
			fields = registerNewFields(fields);
			// DontDeleteOriginalColumn decides whether the XML column stays beside the new ones.
			return new ImportResult(DatasetModule.InsertFields(
				fields, index, options.DontDeleteOriginalColumn, dataFields), info);
		}


		private XmlDocument GetXmlDocument(Cell cell, int index)
		{
			var docData = cell as Cell.Text;
			// The error reports the 1-based cell number.
			if (docData == null)
				throw new Exception($"Cell ({index + 1}) does not contain text");

			try
			{
				return XmlDocument.ReadText(docData.Item, options.DtdProcessing);
			}
			catch (Exception ex)
			{
				// The parse error is wrapped with the 1-based cell number, and the inner exception
				// is kept.
				throw new Exception($"Failed to parse XML document in cell ({index + 1})", ex);
			}
		}

		private SchemaMap DiscoverPathsInCells(Field field)
		{
			XmlDocumentNamespaces namespaces = null;
			var sources = new XmlSchemaBuilder(options.ParseAllPaths, options.SelectedChildPaths);
			for (int i = 0; i < field.Length; i++)
			{
				token.ThrowIfCancellationRequested();
				// document
				var document = GetXmlDocument(field[i], i);
				if (namespaces == null)
				{
					// The first document's namespaces become the reference that every later cell
					// must equal.
					namespaces = document.Namespaces;
				}
				else if (!document.Namespaces.Equals(namespaces)) {
					throw new Exception($"Document in cell ({i + 1}) have use namespaces which are different from previous one." +
						"Parsing of such XML files is not supported");
				}

				var row = document.GetRowsForPath(options.Path);
				// Every cell feeds the same builder, so the schema is the union of the nodes
				// across all cells.
				sources.Process(row);
			}
			var srcs = sources.ToResult();
			// With manual selection, the selected child paths are checked against the discovered
			// schema.
			if (!options.ParseAllPaths)
				srcs.ValidateKeys(options.SelectedChildPaths);
			return srcs;
		}

		private (
			IProtoColumn[] protoColumns,
			List<int> rootIndexes,
			ICollection<string> unknownPaths) ParseXml(Field field)
		{
			// to fill
			SchemaMap sources = DiscoverPathsInCells(field);
			XmlParser xmlParser = null;
			var rootIndexes = new List<int>();

			// iterate over all cells...
			for (int i = 0; i < field.Length; i++)
			{
				token.ThrowIfCancellationRequested();
				var cell = field[i];

				// document
				var document = GetXmlDocument(cell, i);
				// The parser is built once, from the first document, and reused so that
				// proto-columns accumulate across all cells.
				if (xmlParser == null)
					xmlParser = CreateXmlParer(document, sources);

				// elements root...
				var elements = document.GetRowsForPath(options.Path);
				// Any cell that lacks the path fails the whole parse.
				if (!elements.Any())
					throw new Exception($"No such a node {options.Path.InDoubleQuotes()} in cell ({i + 1})");

				// parse elements
				var parsed = xmlParser.ParseElements(elements);
				// The cell index is added once per parsed element, which is how the row mapping
				// used by SelectRows is built.
				rootIndexes.AddRange(Enumerable.Repeat(i, parsed));
			}

			// ParseColumn only calls this when the column has cells, so a null parser means the
			// loop never ran.
			if (xmlParser == null)
				throw new SystemFailureException("Zero iterations during parsing of XML data, " +
					"the column length is " + field.Length);

			var ptoFields = xmlParser.GetProtoColumns();
			// Nodes outside the schema are returned as the unknown paths that ParseColumn reports.
			return (ptoFields, rootIndexes, sources.GetForeignPaths());
		}

		private XmlParser CreateXmlParer(XmlDocument document, SchemaMap sources)
		{
			var documentParser = XmlTreeBuilder.Build(document, sources);
			// As in import, missing nodes are errors only when child paths are selected by hand.
			var xmlParserOptions = new XmlParserOptions() {
				AddErrorForMissingNodes = !options.ParseAllPaths,
				CultureInfo = options.CultureInfo,
				DecimalSeparator = options.DecimalSeparator,
				ParseAllAsText = options.ParseAllAsText
			};
			return new XmlParser(documentParser, sources, options.Path, xmlParserOptions, token);
		}
	}
}
