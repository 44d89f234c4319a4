using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Catalog;
using Morph.DataDrivers.ExtendedMorphSdk.Model;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;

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
        /// Reads a dataset file of the connection's space (its path in the space), as LoadDatasetFromFile reads a
        /// local one: the file is streamed from the server and read as it comes.
        /// </summary>
        public async Task<DatasetImportResult> LoadDatasetFromServerAsync(IServerConnection connection, string path, bool warnOnDiffVersion)
        {
            using (ServerStreamingData serverData = await connection.ApiClient.SpaceOpenStreamingDataAsync(connection.ApiSession, connection.SpaceName, path, cancellationToken).ConfigureAwait(false))
            {
                var file = HIBCDeserializer.CreateDefault(password, columnsToLoad).ReadFromStream(serverData.Stream, cancellationToken);
                return file.CreateDataset(warnOnDiffVersion, importModeSettings);
            }
        }

        /// <summary>
        /// Reads the dataset a computation of the space gave (the result the computation's success state names), as
        /// LoadDatasetFromServerAsync reads a dataset file of the space.
        /// </summary>
        public async Task<DatasetImportResult> LoadComputedDatasetFromServerAsync(IServerConnection connection, string spaceName, string resultId, bool warnOnDiffVersion)
        {
            using (ServerStreamingData serverData = await connection.ApiClient.CatalogOpenResultStreamingAsync(connection.ApiSession, spaceName, resultId, cancellationToken).ConfigureAwait(false))
            {
                var file = HIBCDeserializer.CreateDefault(password, columnsToLoad).ReadFromStream(serverData.Stream, cancellationToken);
                return file.CreateDataset(warnOnDiffVersion, importModeSettings);
            }
        }

        /// <summary>
        /// Reads the stored (pre-computed) dataset of a catalog item whose result is a dataset, with the time the
        /// server last changed its file (null when the server does not tell).
        /// </summary>
        public async Task<Tuple<DatasetImportResult, DateTime?>> LoadStaticDatasetFromServerAsync(IServerConnection connection, string spaceName, CatalogItem item, bool warnOnDiffVersion)
        {
            using (StaticDatasetStreamingData serverData = await connection.ApiClient.CatalogOpenStaticDatasetStreamingAsync(connection.ApiSession, spaceName, item, cancellationToken).ConfigureAwait(false))
            {
                var file = HIBCDeserializer.CreateDefault(password, columnsToLoad).ReadFromStream(serverData.Stream, cancellationToken);
                return Tuple.Create(file.CreateDataset(warnOnDiffVersion, importModeSettings), serverData.LastModified);
            }
        }

        /// <summary>
        /// A dataset file read whole, with no password and no column choice (the desktop's quick open of a file).
        /// </summary>
        public static DatasetImportResult RunQuickImport(string path, bool warnOnDiffVersion, CancellationToken cancellationToken)
        {
            return new DatasetImportDriver(cancellationToken).LoadDatasetFromFile(path, warnOnDiffVersion);
        }

        /// <summary>
        /// RunQuickImport for a dataset file of the connection's space.
        /// </summary>
        public static Task<DatasetImportResult> RunQuickImportFromServerAsync(IServerConnection connection, string path, bool warnOnDiffVersion, CancellationToken cancellationToken)
        {
            return new DatasetImportDriver(cancellationToken).LoadDatasetFromServerAsync(connection, path, warnOnDiffVersion);
        }

        /// <summary>
        /// The analysis view stored in a dataset file (null when it holds none), as the desktop reads it when a dataset
        /// file is dropped on the workspace; the file is read as a whole.
        /// </summary>
        public static Morph.CSContracts.Analysis.AnalysisView LoadAnalysisViewFromFile(string path, CancellationToken cancellationToken)
        {
            return new DatasetImportDriver(cancellationToken).LoadDatasetFromFile(path, false).AnalysisView;
        }

        /// <summary>
        /// LoadAnalysisViewFromFile for a dataset file of the connection's space (its path in the space): the analysis
        /// view stored in it, null when it holds none.
        /// </summary>
        public static async Task<Morph.CSContracts.Analysis.AnalysisView> LoadAnalysisViewFromServerAsync(IServerConnection connection, string path, CancellationToken cancellationToken)
        {
            var result = await new DatasetImportDriver(cancellationToken).LoadDatasetFromServerAsync(connection, path, false).ConfigureAwait(false);
            return result.AnalysisView;
        }
    }
}
