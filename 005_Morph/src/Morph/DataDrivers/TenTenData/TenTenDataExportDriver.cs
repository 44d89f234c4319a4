/*
 * Uploads a dataset to a TenTen table by writing two temporary files and running an external
 * upload program on them. Export writes an XML table tree built from the options' table definition
 * and a headerless comma-separated UTF-8 data file. It then builds the program's command line from
 * the connector and the options, runs the program under the cancellation token, and deletes both
 * files whether or not the upload succeeded. PreviewTenUpCommand reuses the same argument and tree
 * builders but uses placeholder file names and a masked password, and runs nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.DataDrivers.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.TenTenData
{
	public class TenTenDataExportDriver
	{
		/// <summary>
		/// Connector and dataset must be non-null. Options is a struct, so it is stored as given
		/// with no check.
		/// </summary>
		public TenTenDataExportDriver(TenTenDataConnector connector, Dataset dataset, TenTenDataExportDriverOptions options, CancellationToken token)
		{
			if (connector == null)
				throw new ArgumentNullException("connector");

			if (dataset == null)
				throw new ArgumentNullException("dataset");

			_connector = connector;
			_dataset = dataset;
			_options = options;
			_columnFormats = DataDriversUtil.GetColumnFormats(dataset);
			_token = token;
		}

		public TenTenDataConnector Connector { get { return _connector; } }

		public Dataset Dataset { get { return _dataset; } }

		public TenTenDataExportDriverOptions Options { get { return _options; } }

		public Dictionary<string, ColumnFormat> ColumnFormats { get { return _columnFormats; } }

		public CancellationToken CancellationToken { get { return _token; } }

		#region Static members

		/// <summary>
		/// The upload program is looked for next to the directory returned by GetAssemblyDirectory,
		/// under a fixed file name.
		/// </summary>
		public static string GetDefaultTenUpPath()
		{
			return Path.Combine(DataDriversUtil.GetAssemblyDirectory(), "TenUp.exe");
		}

		/// <summary>
		/// Nothing is written or run here. The arguments use placeholder file names, and
		/// insertActualPassword is false, so the password shows only as asterisks.
		/// </summary>
		public static string PreviewTenUpCommand(TenTenDataConnector connector, ExportTenTenDataAction action, Morph.CSContracts.Parameters.ParameterCollection parameters)
		{
			// Building the options already validates the table path, so the preview throws for an
			// invalid path just as an export would.
			TenTenDataExportDriverOptions options = new TenTenDataExportDriverOptions(action, parameters);
			// An empty dataset is enough here because neither GenerateTenUpArguments nor
			// GenerateTableTree reads rows.
			TenTenDataExportDriver driver = new TenTenDataExportDriver(connector, Morph.DataServices.DatasetModule.empty, options, CancellationToken.None);
			string arguments = driver.GenerateTenUpArguments("<table tree file>", "<data file>", false);
			XDocument tableTree = driver.GenerateTableTree();

			StringBuilder result = new StringBuilder();
			result.AppendLine("Command line arguments: " + arguments);
			result.AppendLine();
			result.AppendLine();
			result.AppendLine("Table tree:");
			result.AppendLine();
			result.AppendLine(tableTree.ToString());
			return result.ToString();
		}

		/// <summary>
		/// A null or blank message from ValidationUtil means the path is valid; any other message
		/// is thrown as the exception text.
		/// </summary>
		public static void ValidateTablePath(string tablePath)
		{
			if (tablePath == null)
				throw new ArgumentNullException("tablePath");

			string error = ValidationUtil.ValidateTenTenDataTablePath(tablePath);
			if (!string.IsNullOrWhiteSpace(error))
				throw new Exception(error);
		}

		#endregion

		/// <summary>
		/// Each entry with a null value is written as a bare key, and any other entry as key=quoted
		/// value. Every entry is followed by a space, so the result ends with one. For example, a
		/// login of user1 gives "-user=user1 ".
		/// </summary>
		public string GenerateTenUpArguments(string tableTreeFileName, string flatFileName, bool insertActualPassword)
		{
			if (string.IsNullOrWhiteSpace(tableTreeFileName))
				throw new ArgumentException("Table tree file name is not specified.");

			if (string.IsNullOrWhiteSpace(flatFileName))
				throw new ArgumentException("Flat file name is not specified.");

			Dictionary<string, string> arguments = new Dictionary<string, string>();
			arguments["-user"] = Connector.Login;
			// When masking, a six-character password becomes "******", which shows its length but
			// not its content. Connector.Password must be non-null in both cases.
			arguments["-password"] = insertActualPassword ? Connector.Password : new string('*', Connector.Password.Length);

			if (!string.IsNullOrWhiteSpace(Connector.Gateway))
				arguments["-gateway"] = Connector.Gateway;

			// Any other in-use option adds neither the -possess nor the -kill flag.
			if (Connector.InUseOption == TenTenDataInUseOption.EnterSession)
				arguments["-possess"] = null;
			else if (Connector.InUseOption == TenTenDataInUseOption.EndSession)
				arguments["-kill"] = null;

			arguments["-format"] = "csv";

			// Any other mode adds neither the -append nor the -replace flag.
			if (Options.Mode == TenTenDataExportMode.Append)
				arguments["-append"] = null;
			else if (Options.Mode == TenTenDataExportMode.Replace)
				arguments["-replace"] = null;

			// Both file names are quoted into the keys themselves and given null values, so they
			// are not quoted a second time on output. The data file becomes a positional argument
			// with no flag.
			arguments["-tree=" + QuoteArgument(tableTreeFileName)] = null;
			arguments[QuoteArgument(flatFileName)] = null;

			StringBuilder result = new StringBuilder();
			foreach (KeyValuePair<string, string> argument in arguments)
			{
				result.Append(argument.Key);
				if (argument.Value != null)
				{
					result.Append('=');
					result.Append(QuoteArgument(argument.Value));
				}
				result.Append(' ');
			}
			return result.ToString();
		}

		/// <summary>
		/// Both files are written before the arguments are built. This live run passes the real
		/// password.
		/// </summary>
		public void Export()
		{
			string tableTreeFileName = null;
			string flatFileName = null;
			try
			{
				tableTreeFileName = WriteTableTreeFile();
				flatFileName = WriteDataFile();

				int exitCode;
				string tenUpPath = Options.TenUpPath;
				string arguments = GenerateTenUpArguments(tableTreeFileName, flatFileName, true);
				exitCode = 0;
				string errors;
				try
				{
					string output;
					exitCode = DataDriversUtil.RunExternalProgram(tenUpPath, arguments, CancellationToken, out output, out errors);
				}
				catch (OperationCanceledException)
				{
					// Cancellation is rethrown unchanged so callers can still tell it apart. Any
					// other launch failure is wrapped, and only its message is kept.
					throw;
				}
				catch (Exception ex)
				{
					throw new Exception("Failed to run the upload program: " + ex.Message);
				}

				// A non-zero exit code counts as failure, and the program's error output is
				// appended to the message.
				if (exitCode != 0)
					throw new Exception("The upload program exited with code " + exitCode + ". " + errors);
			}
			finally
			{
				// This runs on success, failure and cancellation alike, and deletes only the files
				// whose names were already assigned.
				if (tableTreeFileName != null)
					FileSystemUtil.DeleteTempFileIfExists(tableTreeFileName, true);

				if (flatFileName != null)
					FileSystemUtil.DeleteTempFileIfExists(flatFileName, true);
			}
		}

		public XDocument GenerateTableTree()
		{
			XElement table = GenerateTableElement();
			return new XDocument(table);
		}

		#region Private members

		/// <summary>
		/// The file gets a random .xml name. Export owns it and deletes it.
		/// </summary>
		private string WriteTableTreeFile()
		{
			string fileName = FileSystemUtil.GetRandomFileName(".xml");
			GenerateTableTree().Save(fileName);
			return fileName;
		}

		/// <summary>
		/// The name attribute comes from Options.TablePath, which the options constructor resolved
		/// through the parameters and validated. It is not taken from the definition.
		/// </summary>
		private XElement GenerateTableElement()
		{
			TenTenDataTableDefinition definition = Options.TableDefinition;
			return new XElement("table",
				new XAttribute("name", Options.TablePath),
				new XElement("title", definition.Title),
				new XElement("sdesc", definition.Description),
				new XElement("ldesc", definition.LongDescription),
				new XElement("columns", definition.Columns.Select(column => GenerateColumnElement(column))));
		}

		/// <summary>
		/// The column name appears both as the name attribute and as the element text. The format
		/// attribute is added only when Format's string form is non-blank.
		/// </summary>
		private XElement GenerateColumnElement(TenTenDataColumn column)
		{
			XElement result = new XElement("column",
				new XAttribute("name", column.Name),
				new XAttribute("type", GetColumnTypeCode(column.Type)),
				column.Name);

			string format = column.Format.ToString();
			if (!string.IsNullOrWhiteSpace(format))
				result.SetAttributeValue("format", format);

			return result;
		}

		/// <summary>
		/// An unmapped type throws. Because the tree file is written before the data file, this
		/// stops Export before the program runs.
		/// </summary>
		private char GetColumnTypeCode(TenTenDataColumnType type)
		{
			switch (type)
			{
				case TenTenDataColumnType.Integer:
					return 'i';
				case TenTenDataColumnType.Float:
					return 'f';
				case TenTenDataColumnType.Text:
					return 'a';
				default:
					throw new Exception("Unknown column type.");
			}
		}

		/// <summary>
		/// These settings match the -format=csv argument: comma separator, dot decimals, UTF-8
		/// without a byte-order mark, no header row, no text wrapping, and any existing file
		/// overwritten.
		/// </summary>
		private string WriteDataFile()
		{
			string fileName = FileSystemUtil.GetRandomFileName(".csv");

			DelimitedTextExportDriverOptions options = new DelimitedTextExportDriverOptions();
			options.Separator = new TextSeparator(TextSeparatorType.Comma).ToString();
			options.DecimalSeparator = TextUtil.DecimalSeparatorToChar(DecimalSeparator.Dot);
			options.Encoding = new UTF8Encoding(false);
			options.DontWriteColumnHeaders = true;
			options.PreserveFormatting = true;
			options.WrapTextMode = WrapTextMode.Nothing;
			options.AppendExistingFile = false;
			options.FileExistsOption = FileExistsOptionWithRename.Overwrite;

			new DelimitedTextExportDriver(fileName, options, Dataset, CancellationToken).Export();
			return fileName;
		}

		/// <summary>
		/// A value that is empty or has no space, tab, newline, vertical tab or quote is returned
		/// unchanged. Otherwise it is wrapped in quotes. A run of backslashes before a quote is
		/// doubled plus one, so a"b becomes "a\"b". Other backslashes stay as they are, except a
		/// trailing run, which is doubled so it cannot escape the closing quote: a b\ becomes "a
		/// b\\".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
				return value;

			StringBuilder result = new StringBuilder();
			result.Append('"');
			int backslashes = 0;
			foreach (char ch in value)
			{
				if (ch == '\\')
				{
					backslashes++;
					continue;
				}

				if (ch == '"')
					result.Append('\\', backslashes * 2 + 1);
				else
					result.Append('\\', backslashes);

				backslashes = 0;
				result.Append(ch);
			}
			result.Append('\\', backslashes * 2);
			result.Append('"');
			return result.ToString();
		}

		private readonly TenTenDataConnector _connector;
		private readonly Dataset _dataset;
		private readonly TenTenDataExportDriverOptions _options;
		private readonly Dictionary<string, ColumnFormat> _columnFormats;
		private readonly CancellationToken _token;

		#endregion
	}
}
