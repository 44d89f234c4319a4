using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.DataDrivers.Hibc.Items;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// A dataset file as a dataset: its columns with the column metadata stored beside them, and, as the
    /// import mode asks, the file metadata and custom properties as constant columns.
    /// </summary>
    public partial class File
    {
        /// <summary>The start of the message about items of types this reader does not know (a file of another version).</summary>
        public static string GetUnknownItemMsg(int count) =>
            $"The dataset file holds {count} item type(s) this version cannot read: ";

        public List<MetaKeyValuePair> GetCustomMetadata() =>
            this.items.OfType<CustomMetadataItem>().FirstOrDefault()?.CustomProperties;

        public DatasetImportResult ToImportResult(bool warnOnDiffVersion) =>
            CreateDataset(warnOnDiffVersion, new ImportModeSettings { Mode = ImportDatasetMode.Data });

        /// <summary>
        /// Data gives the data columns; DataMetadata adds the metadata columns the settings ask for,
        /// as long as the data; Metadata gives only those, one row. With warnOnDiffVersion, item types
        /// that no reader knew are reported as a warning.
        /// </summary>
        public DatasetImportResult CreateDataset(bool warnOnDiffVersion, ImportModeSettings settings)
        {
            var metaColumns = this.items.OfType<ColumnsMetadataItem>().SelectMany(i => i.MetaColumns)
                .GroupBy(m => m.OriginalName).ToDictionary(g => g.Key, g => g.First());
            var data = ToDataFields()
                .Select(f => metaColumns.TryGetValue(f.Name, out var meta) ? new Field(f.Name, f.Column, meta) : f)
                .ToArray();
            var fileMetadataItem = this.items.OfType<FileMetadataItem>().FirstOrDefault();
            var customMetadataItem = this.items.OfType<CustomMetadataItem>().FirstOrDefault();

            var fields = new List<Field>();
            if (settings.Mode != ImportDatasetMode.Metadata)
                fields.AddRange(data);
            if (settings.Mode != ImportDatasetMode.Data)
            {
                int len = settings.Mode == ImportDatasetMode.Metadata ? 1 : (data.Length > 0 ? data[0].Length : 0);
                if (settings.AddFileMetadataFields)
                    fields.AddRange(fileMetadataItem?.FileMetadata != null
                        ? fileMetadataItem.CreateFieldsWithLen(len)
                        : DatasetFileMetadata.ToEmptyFields(len));
                if (settings.AddCustomMetadataFields && customMetadataItem != null)
                    fields.AddRange(customMetadataItem.CreateFieldsWithLen(len));
            }

            var warnings = this.items.SelectMany(i => i.Warnings).ToList();
            if (warnOnDiffVersion && UnrecognizedItemTypes.Length > 0)
                warnings.Add(GetUnknownItemMsg(UnrecognizedItemTypes.Length) + string.Join(",", UnrecognizedItemTypes));

            return new DatasetImportResult(fields.ToArray(),
                this.items.OfType<TableMetadataItem>().FirstOrDefault()?.AnalysisView,
                fileMetadataItem?.FileMetadata, warnings.ToArray());
        }
    }
}
