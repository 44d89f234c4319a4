using Morph.CSContracts.Analysis;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// A dataset file read into a dataset: its columns, the analysis view and the file metadata it was
    /// saved with (null when the file holds none), and the warnings met while reading it.
    /// </summary>
    public class DatasetImportResult
    {
        public DatasetImportResult(Field[] fields, AnalysisView analysisView, DatasetFileMetadata fileMetadata, string[] warnings)
        {
            Fields = fields;
            AnalysisView = analysisView;
            FileMetadata = fileMetadata;
            Warnings = warnings;
        }

        public Field[] Fields { get; }

        public AnalysisView AnalysisView { get; }

        public DatasetFileMetadata FileMetadata { get; }

        public string[] Warnings { get; }

        public Dataset GetDataset() => new Dataset(Fields);
    }
}
