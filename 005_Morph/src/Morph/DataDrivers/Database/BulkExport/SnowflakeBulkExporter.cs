/*
 * Loads a dataset into a Snowflake table in four steps: it writes the rows to a local temporary
 * CSV file, uploads that file with a PUT command to the user stage "@~", runs COPY INTO from the
 * staged file, and then removes the staged files. ExecuteAsync runs the whole sequence under one
 * timeout and deletes the local file afterwards, whether the load succeeded or not. Stage cleanup
 * sits in a finally block inside the worker, so it runs even when the upload or the copy fails.
 * Each SQL step wraps every error except cancellation in an exception that names the step.
 */
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Database.DataReaders;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Morph.DataDrivers.Database.BulkExport
{
	public class SnowflakeBulkExporter : IBulkExporter
	{
		readonly DbConnection _connection;
		readonly SnowflakeDataReader _dataReader;
		readonly SnowflakeDialect _sqlDialect;
		readonly DbTable _targetTable;
		readonly int _timeoutInSeconds;
		readonly BulkExportCsvWriter _csvWriter;
		public SnowflakeBulkExporter(DbConnection connection, SnowflakeDataReader dataReader, DbTable targetTable, int timeoutInSeconds)
		{
			if(connection == null)
				throw new ArgumentNullException("connection");
			if(dataReader == null)
				throw new ArgumentNullException("dataReader");
			if(targetTable == null)
				throw new ArgumentNullException("targetTable");
			_connection = connection;
			_dataReader = dataReader;
			// The reader's dialect must be a SnowflakeDialect, or this cast throws
			// InvalidCastException during construction.
			_sqlDialect = (SnowflakeDialect)_dataReader.SqlDialect;
			_targetTable = targetTable;
			_timeoutInSeconds = timeoutInSeconds;
			_csvWriter = new BulkExportCsvWriter("1234321", "Invalid row in the dataset");
		}
		public async Task<string[]> ExecuteAsync(Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
		{
			// More mappings than fields is rejected, so 3 fields with 4 mappings throws. Fewer
			// mappings than fields is allowed, and the extra fields are not loaded.
			if(dataset.Width < columnMappings.Length)
				throw new SystemFailureException("Column mappings specify more fields than dataset contains");
			var tempFileName = FileSystemUtil.GetRandomFileName("csv", false);
			try
			{
				// Seconds are converted to milliseconds, so 30 becomes 30000. A value of -1 is
				// passed through unchanged instead of becoming -1000.
				var timeout = _timeoutInSeconds == -1 ? -1 : (_timeoutInSeconds * 1000);
				await TaskUtil.RunWithTimeout(token =>
				{
					WriteCsvAndLoadIntoTable(tempFileName, dataset, columnMappings, token);
				}, timeout, new BulkExportTimeoutException(), true, cancellationToken);
			}
			finally
			{
				// The local CSV is deleted in finally, so it is removed after a timeout, a
				// cancellation or a failed load as well.
				FileSystemUtil.DeleteTempFileIfExists(tempFileName, true);
			}
			return Array.Empty<string>();
		}
		private void WriteCsvAndLoadIntoTable(string csvFile, Dataset dataset, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
		{
			_csvWriter.WriteCsv(csvFile, dataset, columnMappings, cancellationToken);
			try
			{
				UploadCsvFileToStage(csvFile, cancellationToken);
				// The PUT command places the file in the user stage under its own file name, so
				// COPY reads it from "@~/" followed by that name.
				LoadDataFromStageToTable("@~/" + Path.GetFileName(csvFile), columnMappings, cancellationToken);
			}
			finally
			{
				// Cleanup is given CancellationToken.None with errors ignored, so it still runs
				// after the caller cancels.
				RemoveFilesInStage(Path.GetFileName(csvFile), true, CancellationToken.None);
			}
		}
		private void UploadCsvFileToStage(string csvFile, CancellationToken cancellationToken)
		{
			try
			{
				string sqlCommand = _sqlDialect.GeneratePutCommand(csvFile, "@~", false);
				_dataReader.RunCommandOnConnection(_connection, sqlCommand, _timeoutInSeconds, false, cancellationToken);
			}
			catch(Exception ex) when(ex is not OperationCanceledException)
			{
				throw new Exception("Error uploading CSV file to Snowflake", ex);
			}
		}
		private void RemoveFilesInStage(string fileName, bool ignoreErrors, CancellationToken cancellationToken)
		{
			try
			{
				// Any CompressedFileExtension text is removed and ".*" is appended, so "data.csv"
				// becomes "data.csv.*". The pattern then also matches a staged name that carries
				// an added suffix.
				string nameExtension = fileName.Replace(FileSystemUtil.CompressedFileExtension, string.Empty) + ".*";
				string sqlCommand = _sqlDialect.GenerateRemoveCommand("@~", nameExtension);
				_dataReader.RunCommand(sqlCommand, _timeoutInSeconds, ignoreErrors, cancellationToken);
			}
			catch(Exception ex) when(ex is not OperationCanceledException)
			{
				throw new Exception($"Error removing files from Snowflake stage", ex);
			}
		}
		private string CreateCopyCommand(DbTable table, string csvFileName, DbColumnMapping[] columnMappings)
		{
			// Builds the target column list in mapping order, with each name wrapped by the
			// dialect. This order must match the field order of the written CSV.
			var columnList = StringUtil.InParentheses(string.Join(", ", columnMappings.Select(r => _sqlDialect.WrapColumnName(r.DbColumn))));
			// Describes the CSV as comma-delimited, with optional double-quote enclosure, no
			// escape characters and base64 for binary data. NULL_IF with an empty list means no
			// string value is converted to NULL.
			var fileFormatInfo = new Dictionary<string, string>
			{
				["TYPE"] = "CSV",
				["FIELD_DELIMITER"] = "','",
				["BINARY_FORMAT"] = "BASE64",
				["FIELD_OPTIONALLY_ENCLOSED_BY"] = "'\"'",
				["ESCAPE"] = "NONE",
				["ESCAPE_UNENCLOSED_FIELD"] = "NONE",
				["NULL_IF"] = "()"
			};
			var fileFormat = string.Join(" ", fileFormatInfo.Select(kv => $"{kv.Key} = {kv.Value}"));
			// For table T and columns a and b, this produces COPY INTO T(a, b) FROM '@~/file.csv',
			// with the names wrapped by the dialect.
			string sqlCommand = $"COPY INTO {_sqlDialect.WrapDbTableName(table)}{columnList} FROM '{csvFileName}'";
			if(!string.IsNullOrEmpty(fileFormat))
			{
				sqlCommand += " FILE_FORMAT = (" + fileFormat + ");";
			}
			return sqlCommand;
		}
		private void LoadDataFromStageToTable(string csvFileName, DbColumnMapping[] columnMappings, CancellationToken cancellationToken)
		{
			try
			{
				string sqlCommand = CreateCopyCommand(_targetTable, csvFileName, columnMappings);
				_dataReader.RunCommandOnConnection(_connection, sqlCommand, _timeoutInSeconds, false, cancellationToken);
			}
			catch(Exception ex) when(ex is not OperationCanceledException)
			{
				throw new Exception($"Error loading data from Snowflake stage to table", ex);
			}
		}
	}
}
