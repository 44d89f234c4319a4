using Morph.CSContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;

namespace Morph.DataDrivers.Database {
	/// <summary>
	/// Imports data from a database by SQL query
	/// </summary>
	public class DatabaseImportDriver {

		readonly DatabaseImportDriverOptions options;
		readonly DataReaderBase dataReader;

		/// <summary>
		/// Creates a new instance of <see cref="DatabaseImportDriver"/>
		/// </summary>
		/// <param name="dataReader">Data reader</param>
		/// <param name="options">Options</param>
		public DatabaseImportDriver(DataReaderBase dataReader, DatabaseImportDriverOptions options) {
			if(dataReader == null) {
				throw new ArgumentNullException(nameof(dataReader));
			}
			this.dataReader = dataReader;
			this.options = options;
		}

		/// <summary>
		/// Options
		/// </summary>
		public DatabaseImportDriverOptions Options => options;

		/// <summary>
		/// Data reader
		/// </summary>
		public DataReaderBase DataReader => dataReader;

		/// <summary>
		/// Executes <see cref="DatabaseImportDriver"/>
		/// </summary>
		/// <param name="token">Cancellation token</param>
		public async Task<DbDataset> RunImportAsync(CancellationToken token) {
			token.ThrowIfCancellationRequested();

			// Actual data is imported via database driver
			// Read SQL code
			switch(options.QueryLocationType) {
				case QueryLocationType.VisualEditor: {
					// Inline queries are generated from the query model, so they take the
					// parameters and meta-dataset; a file query is run exactly as read and ignores
					// both.
					return await ImportQuery(options.Query, options.Parameters, options.MetaDataset, token);
				}
				case QueryLocationType.File: {
					// ImportFile runs synchronously on the calling thread, so only the inline
					// branch actually awaits anything.
					return ImportFile(options.FilePath, token);
				}
				default:
					throw new UnsupportedEnumValueException(options.QueryLocationType);
			}
		}

		DbDataset ImportFile(string filePath, CancellationToken cancellationToken) {
			// Read query
			FileSystemUtil.CheckFile(filePath, true);
			// The text is read in full before RunQuery is called, so the file handle is already
			// closed while the query runs.
			var sqlCode = string.Empty;
			using(var f = LineReader.OpenFile(filePath, options.FileEncoding, cancellationToken)) {
				sqlCode = f.ReadText(0, false);
			}
			return this.DataReader.RunQuery(sqlCode, cancellationToken);
		}

		async Task<DbDataset> ImportQuery(Query query, ParameterCollection parameters, MetaDataset metaDataset, CancellationToken cancellationToken) {
			// Generates SQL code from query model
			if(query.QueryType == SqlQueryType.QueryBuilder) {
				// A single-source-table query needs a known dialect to build the table name and
				// read column comments, so the generic dialect is rejected before any SQL is
				// generated.
				DatabaseUtil.ForbidDialects(DataReader.SqlDialect, typeof(OtherSqlDialect));
			}
			// Preprocessing must come before GenerateSql, because the SQL is generated from the
			// model as it stands after this call.
			DatabaseUtil.PreprocessQueryModel(DataReader, query, parameters, metaDataset, cancellationToken);
			var sqlCode = DataReader.GenerateSql(query, parameters, metaDataset, true);
			Task<List<DbColumnComment>> loadCommentsTask = null;
			if(query.QueryType == SqlQueryType.QueryBuilder) {
				// Column comments are loaded in parallel with the main query. The task is only
				// started for SingleSourceTable, and it is awaited only under that same condition,
				// so it is never awaited while null.
				loadCommentsTask = TaskUtil.AddCancellationAndRun(() => {
					var t = query.Model.GetFullTableName(parameters, metaDataset);
					return DataReader.GetColumnCommentsSafe(t, cancellationToken);
				}, cancellationToken);
				
			}

			// Execute the query
			var dataset = DataReader.RunQuery(sqlCode, cancellationToken);

			// If query type is SingleSourceTable, attach comments to the query columns
			if(query.QueryType == SqlQueryType.QueryBuilder) {
				// Awaiting after RunQuery lets the comment lookup overlap the import; any failure
				// from the lookup surfaces here.
				var comments = await loadCommentsTask;
				var sqlWrapper = new SqlQueryModelWrapper(query.Model, parameters, metaDataset);
				ApplyColumnComments(dataset, sqlWrapper, comments, DataReader.SqlDialect, cancellationToken);
			}

			return dataset;
		}

		/// <summary>
		/// Sets MetaColumn.Note on each dataset field whose name matches a select item. A plain,
		/// non-aggregated table column takes its database comment when that comment is non-empty,
		/// and otherwise a "Source: table" line. Expressions and aggregates get the source table
		/// plus the generated SQL expression.
		/// </summary>
		internal static void ApplyColumnComments(DbDataset dbDataset, SqlQueryModelWrapper sqlWrapper, List<DbColumnComment> comments, SqlDialectBase sqlDialect, CancellationToken cancellationToken) {
			var queryTable = sqlWrapper.GetFullTableName();
			var fields = dbDataset.Dataset.Fields;

			// Put comments into a dictionary for easy access by column name
			var commentMap = comments.ToDictionary(by => by.ColumnName, by => by);

			// Put dataset fields into a dictionary for easy access by column name
			var fieldMap = fields.ToDictionary(ct => ct.Name, ct => ct);

			// Go through query column definitions, find those that are columns
			// of source table used in SELECT clause without transformations - assign DB comments to them
			var selectItems = sqlWrapper.Model.SelectItems;
			for(var i = 0; i < selectItems.Count; i++) {
				cancellationToken.ThrowIfCancellationRequested();

				var selectItem = selectItems[i];
				// A select item with no field of the same name in the result, for example one the
				// driver renamed, is skipped and gets no note.
				if(fieldMap.ContainsKey(selectItem.Name)) {
					var field = fieldMap[selectItem.Name];

					// Define comment text
					string commentText = null;
					if(selectItem.Type == SqlSelectItemType.Column && selectItem.Aggregation == SqlAggregationType.None) {
						// If the select item is a table column without transformations, 
						// then show its comment as column comment. Otherwise autogenerate
						if(commentMap.ContainsKey(selectItem.Name) && !string.IsNullOrEmpty(commentMap[selectItem.Name].Comment)) {
							commentText = commentMap[selectItem.Name].Comment;
						} else {
							commentText = string.Format(Localize("Source: {0}"), sqlDialect.WrapDbTableName(queryTable));
						}


					} else if(selectItem.Type == SqlSelectItemType.Expression || selectItem.Aggregation != SqlAggregationType.None) {
						var expr = sqlDialect.GenerateColumnExpression(sqlWrapper.Model, selectItem);
						if(selectItem.Type == SqlSelectItemType.Expression) {
							// Insert parameters into the expressions
							expr = sqlDialect.InsertParameters(sqlWrapper.Parameters, expr);
						}
						commentText = string.Format(Localize("Source: {0}\r\nExpression: {1}"), sqlDialect.WrapDbTableName(queryTable), expr);
					}

					// If column comment has been defined, attach it to field MetaColumn
					if(commentText != null) {
						field.MetaColumn.Note = commentText;
					}

				}

			}
		}
		
		static string Localize(string text) {
			return Localizer.Localize(text);
		}
	}

	/// <summary>
	/// Options for <see cref="DatabaseImportDriver"/>
	/// </summary>
	public struct DatabaseImportDriverOptions {
		public QueryLocationType QueryLocationType;
		public Query Query;
		public string FilePath;
		public Encoding FileEncoding;
		public ParameterCollection Parameters;
		public MetaDataset MetaDataset;

		/// <summary>Creates options from an action</summary>
		public static DatabaseImportDriverOptions Create(ImportSqlAction action, Project project, ParameterCollection parameters) { 
			if(action == null) {
				throw new ArgumentNullException(nameof(action));
			}
			if(project == null) {
				throw new ArgumentNullException(nameof(project));
			}

			// Query
			if(action.QueryLocationType == QueryLocationType.VisualEditor) {
				// For inline queries the first input of the action serves as the meta-dataset for
				// parameter and name resolution.
				return Create(action.Query, parameters, action.FirstInput);
			}
			// File
			else if(action.QueryLocationType == QueryLocationType.File) {
				// Calculate query file path
				var queryFilePath = action.FileName.GetAbsolutePathValue(project, parameters, action.FirstInput);

				// Determine encoding
				var encoding = action.FileEncoding.ToEncoding(false);
				return Create(queryFilePath, encoding);
			}
			// Create(Query, ...) and Create(string, ...) throw on null arguments, so any options
			// built through them have either a query and parameters or a path and an encoding.
			throw new Exception(string.Format(Localize("Unknown query location type: {0}"), action.QueryLocationType));
		}

		static string Localize(string text) {
			return Localizer.Localize(text);
		}

		/// <summary>Creates an instance from a query</summary>
		/// <param name="query">Query</param>
		/// <param name="parameters">Parameters</param>
		/// <param name="metaDataset">MetaDataset</param>
		public static DatabaseImportDriverOptions Create(Query query, ParameterCollection parameters, MetaDataset metaDataset) {
			if(query == null) {
				throw new ArgumentNullException(nameof(query));
			}
			if(parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}
			return new DatabaseImportDriverOptions() {
				FilePath = null,
				FileEncoding = null,
				Parameters = parameters,
				MetaDataset = metaDataset,
				Query = query,
				QueryLocationType = QueryLocationType.VisualEditor,
			};
		}

		/// <summary>Creates an instance from a file path</summary>
		/// <param name="filePath">File path</param>
		/// <param name="fileEncoding">File encoding</param>
		public static DatabaseImportDriverOptions Create(string filePath, Encoding fileEncoding) {
			if(filePath == null) {
				throw new ArgumentNullException(nameof(filePath));
			}
			if(fileEncoding == null) {
				throw new ArgumentNullException(nameof(fileEncoding));
			}
			return new DatabaseImportDriverOptions() {
				FilePath = filePath,
				FileEncoding = fileEncoding,
				Parameters = new ParameterCollection(),
				MetaDataset = null,
				Query = null,
				QueryLocationType = QueryLocationType.File,
			};
		}
	}

}
