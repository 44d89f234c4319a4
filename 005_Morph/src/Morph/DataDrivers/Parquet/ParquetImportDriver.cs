using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Common.MultipleFilesImporter;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using ParquetSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Parquet
{
	public class ParquetImportDriver
	{
		public const int ProgressReportingThreshold = 4000;

        public event EventHandler<RowsProcessedEventArgs> RowsProcessed;

        private List<ParquetColumnInfo> m_ColumnList;
        private ParquetFileInfo m_FileInfo;

		public ParquetImportDriver(string fileName, ParquetImportOptions options)
		{
			Options = options;
			FileName = fileName;
		}

		public ParquetImportOptions Options { get; protected set; }

		public string FileName { get; }

		public List<string> GetColumnNames(bool asDotPath = true)
		{
			if (m_ColumnList == null) Look();
			return m_ColumnList.Select(c => asDotPath ? c.Path : c.Name).ToList();
		}

		public List<ParquetColumnInfo> GetColumnInfo()
		{
			if (m_FileInfo == null) Look();
            return m_ColumnList;
		}

		public Task<List<ParquetColumnInfo>> GetColumnInfoAsync(CancellationToken token)
		{
            if (m_ColumnList != null)
                return Task.FromResult(m_ColumnList);
            
            return Task.Factory.StartNew(()  =>
            {
                using var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

                var res = GetSchemaInfo(fs, token);
                m_FileInfo = res.FileInfo;
                m_ColumnList = res.Columns;

                return m_ColumnList;
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}

		public ParquetFileInfo GetFileInfo()
		{
			if (m_FileInfo == null) Look();
			return m_FileInfo;
		}

		private void Look(Stream stream)
		{
            (var columns, var fileInfo) = GetSchemaInfo(stream, CancellationToken.None);
            m_FileInfo = fileInfo;
            m_ColumnList = columns;
		}

        private static (List<ParquetColumnInfo> Columns, ParquetFileInfo FileInfo) GetSchemaInfo(Stream stream, CancellationToken token)
        {
            var result = new List<ParquetColumnInfo>();
            ParquetFileInfo fileInfo = null;

            using (var reader = new ParquetFileReader(stream, false))
            {
                token.ThrowIfCancellationRequested();
                fileInfo = ParquetFileInfo.FromFileDescriptor(reader.FileMetaData);

                var schema = reader.FileMetaData.Schema;
                int numColumns = schema.NumColumns;
                for (int i = 0; i < numColumns; i++)
                {
                    token.ThrowIfCancellationRequested();
                    ColumnDescriptor col = schema.Column(i);
                    var sys_type = col.GetSystemTypes(LogicalTypeFactory.Default, null).Item3;
                    result.Add(new ParquetColumnInfo(col.Name, col.Path.ToDotString(),
                        col.PhysicalType, col.LogicalType?.Type ?? LogicalTypeEnum.Undefined, sys_type));
                }
            }

            return (result, fileInfo);
        }

        private void Look()
		{
			using var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			Look(fs);
		}

        public ImportResult LoadDataset(string[] selectedColumns, CancellationToken token)
        {
            const string EXTERN_ATTR = "Column_Metadata";
            FileSystemUtil.CheckFile(FileName, true);

            try
            {
                if (Options.ImportMode == ImportApacheParquetMode.KeyValueMetadata)
                {
                    using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        Look(fs);

                    if (m_FileInfo == null)
                        throw new Exception("External metadata not found.");

                    token.ThrowIfCancellationRequested();

                    var nameCol = new ProtoColumn("Name");
                    var metaCol = new ProtoColumn(EXTERN_ATTR);

                    foreach (var kvp in m_FileInfo.KeyValueMeta)
                    {
                        nameCol.Add(kvp.Key);
                        metaCol.Add(kvp.Value);
                    }

                    return new ImportResult(new[] { nameCol.ToField(), metaCol.ToField() }, Array.Empty<string>());
                }

                using (var fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return LoadDataset(fs, selectedColumns, token);
                }
            }
            catch (ParquetException e)
            {
                throw new ParquetImportException(e.Message, EXTERN_ATTR);
            }
        }

        public static ImportResult LoadDatasetFromStream(Stream stream, ParquetImportOptions options, string[] selectedColumns, CancellationToken token)
        {
            var driver = new ParquetImportDriver(string.Empty, options);
            return driver.LoadDataset(stream, selectedColumns, token);
        }

        private void RaiseRowsProcessed(int recordsProcessed)
		{
			RowsProcessed?.Invoke(this, new RowsProcessedEventArgs(FileName, recordsProcessed));
		}

		private ImportResult LoadDataset(Stream stream, string[] columnsToImport, CancellationToken token)
		{
            // 1. Prepare column indexes & columns map
            token.ThrowIfCancellationRequested();

            var requestedColumns = new HashSet<string>(columnsToImport);
            bool importAll = (requestedColumns.Count == 0);
            var selectedIndexes = new HashSet<int>(importAll ? 32 : requestedColumns.Count);
            
            using ParquetFileReader reader = new ParquetFileReader(stream, true);
            int totalRowGroups = reader.FileMetaData.NumRowGroups;
            var schema = reader.FileMetaData.Schema;
            int numColumns = schema.NumColumns;
            for (int i = 0; i < numColumns; i++)
            {
                var colPath = schema.Column(i).Path.ToDotString();
                if (importAll || requestedColumns.Contains(colPath))
                    selectedIndexes.Add(i);
            }

            var typeMap = ParquetTypeMap.GetHandlers(Options.Int96Handling);
            var warnings = new HashSet<string>();
            var idxToColumnRead = new Dictionary<int, ColumnReaderBase>();
            var protocols = new List<ProtoColumn>();

            // 2. Create typed holders & adapters for selected columns
            foreach (int colIdx in selectedIndexes)
            {
                var col = schema.Column(colIdx);
                var colPath = col.Path.ToDotString();
                var sys_type = col.GetSystemTypes(LogicalTypeFactory.Default, null).Item3;

                if (col.PhysicalType == PhysicalType.Int96)
                    warnings.Add("Warning: Values of Int96 data type are either converted to Timestamp or represented as Text (Import Option)"); ;

                if (!typeMap.TryGetValue(sys_type, out var builder) || builder == null)
                    throw new UnsupportedColumnType($"Unsupported column type '{col.Path}'. Either try to exclude it at schema mapping stage or change the source file.");

                var md = new MetaColumn(colPath, builder.GetRequiredFormat());
                var protocol = new ProtoColumn(colPath, md);
                protocols.Add(protocol);

                var buffered_typed_list = builder.CreateWriter(colIdx, protocol, token);
                idxToColumnRead[colIdx] = buffered_typed_list;
            }

            // 3. Read rows from file
            // Number of rows to skip at first
            long rowsToSkip = Options.SkipRows;
            // Number of rows actually read
            long rowsRead = 0;
            // Number of rows to read
            long rowsLeft = (Options.MaxLines == null) ? long.MaxValue : Options.MaxLines.Value;
            // Number of rows read between progress reports
            long rowBlock = 0;

            // Read by row groups
            for (int rowGroupIdx = 0; rowGroupIdx < totalRowGroups; rowGroupIdx++)
			{
                using var group = reader.RowGroup(rowGroupIdx);
                long rowsInGroup = group.MetaData.NumRows;

                // Find min number of rows to skip from the current group and adjust the skipping
                long toSkipPerGroup = Math.Min(rowsInGroup, rowsToSkip);
                toSkipPerGroup = Math.Max(toSkipPerGroup, 0);
                rowsToSkip -= toSkipPerGroup;

                // Find min number of rows to read from the current group and adjust reading
                long toReadPerGroup = Math.Max(rowsInGroup - toSkipPerGroup, 0);
                toReadPerGroup = Math.Min(toReadPerGroup, rowsLeft);

                // Read rows from each column in the current row group
                ReadRowGroup(toSkipPerGroup, toReadPerGroup, group, ref requestedColumns, ref importAll, ref selectedIndexes, ref idxToColumnRead);

                rowsLeft -= toReadPerGroup;
                rowsRead += toReadPerGroup;
                rowBlock += toReadPerGroup;

                // Report reading progress
                if (rowBlock >= ProgressReportingThreshold)
                {
					RaiseRowsProcessed((int)rowsRead);
                    rowBlock = 0;
                }

                // Stop if all required rows are read
				if (rowsLeft <= 0) break;
			}

            // 4. Produce the typed columns
            var fields = protocols.AsParallel().AsOrdered()
                .Select(col => col.ToField()).ToArray();

            // 6. Produce the resulted Morph-NET Dataset
            string[] warnings_arr = warnings.ToArray();
            return new ImportResult(fields, warnings_arr);
        }

        #region Read from file
        private static void ReadRowGroup(long rowsToSkip, long rowsToRead, RowGroupReader group
            , ref HashSet<string> requestedColumns, ref bool importAll, ref HashSet<int> selectedIndexes
            , ref Dictionary<int, ColumnReaderBase> idxToColumnRead)
        {
            int colsInGroup = group.MetaData.NumColumns;
            for (int i = 0; i < colsInGroup; i++)
			{
                if (!importAll && !selectedIndexes.Contains(i))
                    continue; // inner loop skip direct column to handle read 

                using var columnReader = group.Column(i);
                // Skip first rows
                if (rowsToSkip > 0)
                    columnReader.Skip(rowsToSkip);

                // Find the appropriate adapter object
                if (!idxToColumnRead.TryGetValue(i, out var buffColAdapter))
                    continue;

                // Read data into the holder
                if (rowsToRead > 0)
                    buffColAdapter.ReadColumnValue(rowsToRead, columnReader);
            }
        }
        #endregion
    }
}
