using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Json.Parsers;
using Morph.DataServices;
using Morph.FSContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Json
{
	public class JsonImportDriver
	{
		#region Private Fields

		private readonly JsonImportDriverOptions options;
		private readonly CancellationToken cancellationToken;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes JsonDriver data driver with specified options
		/// </summary>
		/// <param name="options"></param>
		/// <param name="cancellationToken"></param>
		public JsonImportDriver(JsonImportDriverOptions options, CancellationToken cancellationToken)
		{
			this.options = options;
			this.cancellationToken = cancellationToken;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Loads JSON import driver data from file
		/// </summary>
		/// <param name="fileName">JSON file to load</param>
		/// <param name="encoding">file encoding</param>
		/// <returns></returns>
		public ImportResult ImportFromFile(string fileName, Encoding encoding)
		{
			if (fileName == null) { throw new ArgumentNullException(nameof(fileName)); }

			var json = JsonDocument.ReadFile(fileName, encoding, cancellationToken);
			return _LoadDatasetInternal(json);
		}

		/// <summary>
		/// Loads JSON import driver data from text
		/// </summary>
		/// <param name="json">JSON text</param>
		/// <returns></returns>
		public ImportResult ImportFromText(string json)
		{
			if (json == null) { throw new ArgumentNullException(nameof(json)); }

			// The text branch checks cancellation before parsing because, unlike the file reader,
			// the text reader takes no token.
			cancellationToken.ThrowIfCancellationRequested();
			var jsonDoc = JsonDocument.ReadText(json);
			return _LoadDatasetInternal(jsonDoc);
		}

		/// <summary>
		/// Reads JSON document using specified columns mapping and dense parsing flag
		/// </summary>
		/// <param name="json">JSON document to read</param>
		public ImportResult _LoadDatasetInternal(JsonDocument json)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// Every token matched by the import path is fed to one parser, so several matches add
			// their rows to the same set of columns.
			JToken[] JTokens = json.GetJsonTokensByPath(options.JsonPath);
			// An empty match is an error rather than an empty import, so a mistyped path is
			// reported instead of yielding zero columns.
			if (JTokens.Length == 0)
			{
				throw new Exception(string.Format(Localize(@"Cannot apply import JSON action to selected JSON. Path {0} not found in the JSON."), StringUtil.InDoubleQuotes(options.JsonPath)));
			}

			var jsonParser = JsonParserFactory.CreateParser(options);

			jsonParser.ParseJTokens(JTokens, this.cancellationToken);

			var protoColumns = jsonParser.GetProtoColumns();

			var fields = DatasetModule.FromProtoColumns(protoColumns);

			// PropertyName keeps only the property name as the column name; any other mode lets the
			// helper rebuild the name from the import path.
			var useOriginalNames = options.ColumnNamesMode == ParseJsonColumnNamesMode.PropertyName;

			return new ImportResult(Array.ConvertAll(fields,
				field => new Field(JsonHelper.getParsedFieldName(field.Name, options.JsonPath, useOriginalNames), field.Column)));
		}

		private string Localize(string text)
		{
			return Localizer.Localize(this, text);
		}

		#endregion
	}

	/// <summary>
	/// Holds JsonImportDriver options
	/// </summary>
	public struct JsonImportDriverOptions
	{
		#region Public Properties

		/// <summary>
		/// JSON path for the root node to read the data from
		/// </summary>
		public string JsonPath;

		/// <summary>
		/// Column name mode:
		/// * ChildPath - use whole json path of the subnode
		/// * ParentAndChildName - use separate json path for the parent and the name of the subnode</summary>
		public ParseJsonColumnNamesMode ColumnNamesMode;

		/// <summary>
		/// Dense parsing mode
		/// </summary>
		public bool IsDenseParse;

		/// <summary>
		/// Whether to load all child json paths
		/// </summary>
		public bool LoadAllPaths;

		/// <summary>
		/// Optional list of Child JSON paths to import (When LoadAllPaths is false)
		/// </summary>
		public List<string> SelectedChildPaths;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes driver from correspondent action and parameters
		/// </summary>
		/// <param name="action">ImportJson action to initializ driver for</param>
		/// <param name="parameters">Dastaset parameter collection from the flow context</param>
		public JsonImportDriverOptions(ImportJsonAction action, ParameterCollection parameters)
		{
			if (action == null) { throw new ArgumentNullException(nameof(action)); }

			if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }

			// The path text is resolved against the flow parameters and the action's first input
			// here, so the options hold a concrete path, not a parameter reference.
			JsonPath = action.JsonPath.GetTextValue(
				parameters,
				action.FirstInput, false);

			ColumnNamesMode = action.ColumnNamesMode;
			IsDenseParse = (action.ParsingMode == JsonParsingMode.Dense);

			LoadAllPaths = action.ImportAllProperties;

			// The selected child paths are copied into a new list, so later edits to the action's
			// collection do not change these options.
			SelectedChildPaths = action.JsonProperties.ToList();
		}

		#endregion
	}
}
