using System;
using System.Threading;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// Reads dataset files: the columns asked for (all when none are named), decrypted with the password.
    /// </summary>
    public class DatasetImportDriver
    {
        private readonly CancellationToken cancellationToken;
        private readonly string password;
        private readonly string[] columnsToLoad;
        private readonly ImportModeSettings importModeSettings;

        public DatasetImportDriver(CancellationToken cancellationToken, string password = null,
            string[] columnsToLoad = null, ImportModeSettings importModeSettings = default)
        {
            this.cancellationToken = cancellationToken;
            this.password = password;
            this.columnsToLoad = columnsToLoad ?? Array.Empty<string>();
            this.importModeSettings = importModeSettings;
        }

        public DatasetImportResult LoadDatasetFromFile(string path, bool warnOnDiffVersion)
        {
            var file = HIBCDeserializer.CreateDefault(password, columnsToLoad).ReadFromFile(path, cancellationToken);
            return file.CreateDataset(warnOnDiffVersion, importModeSettings);
        }

        /// <summary>
        /// The analysis view stored in a dataset file (null when it holds none), as the desktop reads it when a dataset
        /// file is dropped on the workspace; the file is read as a whole.
        /// </summary>
        public static Morph.CSContracts.Analysis.AnalysisView LoadAnalysisViewFromFile(string path, CancellationToken cancellationToken)
        {
            return new DatasetImportDriver(cancellationToken).LoadDatasetFromFile(path, false).AnalysisView;
        }
    }
}
