using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Project = Morph.DataDrivers.Tableau.RestApi.DTO.Project;
using Morph.FSContracts;
using ColumnType = Morph.DataServices.ColumnType;

namespace Morph.DataDrivers.Tableau
{
    /// <summary>
    /// The export action's driver: the dataset with the column types the action lists, written to a Hyper file or
    /// published to a Tableau server as a Hyper data source.
    /// </summary>
    public partial class TableauExportDriver
    {
        /// <summary>The size of the pieces a Hyper file is uploaded in (the REST API takes at most 64 MB a request).</summary>
        private const int UploadChunkLength = 64000000;

        private readonly Dataset dataset;
        private readonly ColumnType[] columnTypes;
        private readonly CancellationToken cancellationToken;

        public TableauExportDriver(Dataset dataset, ColumnType[] columnTypes, CancellationToken cancellationToken)
        {
            if (dataset.Width != columnTypes.Length)
                throw new ArgumentException("dataset.Width != columnTypes.Length");
            this.dataset = dataset;
            this.columnTypes = columnTypes;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Writes the dataset to a Hyper file (an existing file is handled by the option). A Tableau Data Extract
        /// (.tde) file is written by the native Tableau Extract API, which this build does not hold.
        /// </summary>
        public void ExportToFile(TableauExportDriverFileOptions options)
        {
            if (!options.UseHyper)
                throw new NotSupportedException("Tableau Data Extract (TDE) files need the native Tableau Extract API, which is not available; export to a Hyper file instead.");
            FileSystemUtil.ExportThroughTempFile(options.FileName, options.FileExistsOption, cancellationToken, WriteHyperFile);
        }

        /// <summary>
        /// Writes the dataset to a temporary Hyper file and publishes it to the server's project under the data
        /// source name (an existing data source is overwritten or appended to, as the option says).
        /// </summary>
        public async Task ExportToServer(TableauExportDriverServerOptions options)
        {
            string hyperFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hyper");
            try
            {
                WriteHyperFile(hyperFile);
                TableauDataConnectorBase connector = options.ServerConnection;
                var client = new TableauServerRestApiClient(connector, RestApiConstants.UPLOAD_REQUEST_TIMEOUT);
                AuthData authData = await client.SignInAsync(connector.Account, connector.Password, connector.SiteID, connector.SignInMethod, cancellationToken);
                try
                {
                    List<Project> projects = await client.QueryAllProjectsAsync(authData, cancellationToken);
                    string projectName = options.ProjectName;
                    Project project = projects.FirstOrDefault(p => p.Name == projectName);
                    if (project.Id == null)
                        throw new Exception($"Project '{projectName}' was not found on the Tableau server.");
                    FileUpload upload = await client.InitiateFileUploadAsync(authData, cancellationToken);
                    upload = await client.AppendToFileUploadAsync(authData, upload, hyperFile, UploadChunkLength, cancellationToken);
                    await client.PublishDataSourceAsync(authData, upload, project.Id, options.DataSourceName, "hyper", options.DataSourceDescription,
                        options.DataSourceExistsOption == TableauDataSourceExistsOption.Overwrite, options.DataSourceExistsOption == TableauDataSourceExistsOption.Append, cancellationToken);
                }
                finally
                {
                    await client.SignOutAsync(authData.AuthToken, cancellationToken);
                }
            }
            finally
            {
                File.Delete(hyperFile);
            }
        }

        private void WriteHyperFile(string path)
        {
            TableauHyperWriter.WriteToFile(path, dataset, TableauTypeMapper.MapToSqlTypes(dataset, columnTypes, cancellationToken), LogsFolder, cancellationToken);
        }
    }
}
