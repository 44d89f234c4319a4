using Google.Apis.Auth.OAuth2;
using Google.Apis.Bigquery.v2.Data;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Google.Cloud.BigQuery.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Database.DataReaders
{
    /// <summary>
    /// Implements main operations for exploring BigQuery DB schema: get schemas (datasets), tables and columns
    /// </summary>
    public class BigQueryMetadataReader : ISchemasListReader, IMetadataReader, ITablesListReader, IColumnsListReader
    {
        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="connector">Connector with settings</param>
        public BigQueryMetadataReader(BigQueryDataConnector connector) : this(
            connector.GetGoogleCredential(),
            connector.ProjectId,
            SchemasFilter.FromConnector(connector))
        { }

        /// <summary>
        /// Creates an instance
        /// </summary>
        public BigQueryMetadataReader(GoogleCredential googleCredential, string ProjectId, SchemasFilter schemasFilter)
        {
            // The credential is required at construction so that every instance method can pass it
            // on without checking again. The project id and filter are stored as given.
            if (googleCredential is null)
            {
                // The text passed here fills the exception's parameter name slot, so it appears as
                // the parameter name rather than as the message.
                throw new ArgumentNullException("Connection credentials not found");
            }
            credential = googleCredential;
            this.ProjectId = ProjectId;
            this.schemasFilter = schemasFilter;
        }

        /// <summary>
        /// This credential is reused for every call; each call builds its own short-lived client
        /// from it.
        /// </summary>
        readonly GoogleCredential credential;
        /// <summary>
        /// Project ID to connect to
        /// </summary>
        readonly string ProjectId;
        /// <summary>
        /// Filter for schemas
        /// </summary>
        readonly SchemasFilter schemasFilter;

        /// <summary>
        /// SQL dialect
        /// </summary>
        public static BigQueryDialect SqlDialect = new();

        /// <summary>
        /// Returns pairs of DisplayName and ProjectId 
        /// </summary>
        /// <param name="credential">User credential to connecting to BigQuery</param>
        /// <param name="cancellationToken"></param>
        public async static Task<(string ProjectName, string ProjectId)[]> ListProjectsAsync(GoogleCredential credential, CancellationToken cancellationToken)
        {
            if (credential is null)
            {
                throw new ArgumentNullException("Connection credentials not found");
            }
            // The client's default project is left empty because listing projects returns every
            // project the credential can reach, not the contents of one project. The client is
            // disposed when the method returns.
            using var client = BigQueryClient.Create("", credential);
            return await client.ListProjectsAsync().Select(pr => (pr.FriendlyName, pr.ProjectId)).ToArrayAsync(cancellationToken);
        }

        /// <summary>
        /// Returns datasets of BigQuery project
        /// </summary>
        /// <param name="credential">User credential to connecting to BigQuery</param>
        /// <param name="projectId">BigQuery project Id</param>
        /// <param name="cancellationToken"></param>
        public async static Task<List<string>> ListDatasetsAsync(GoogleCredential credential, string projectId, CancellationToken cancellationToken)
        {
            if (credential is null)
            {
                throw new ArgumentNullException("Connection credentials not found");
            }
            using var client = BigQueryClient.Create(projectId, credential);
            return await client.ListDatasetsAsync().Select(r => r.Reference.DatasetId).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns tables and views of a dataset
        /// </summary>
        public async static Task<DbTable[]> ListTablesAsync(GoogleCredential credential, string projectId, string datasetId, bool includeViews, CancellationToken cancellationToken)
        {
            if (credential is null)
            {
                throw new ArgumentNullException("Connection credentials not found");
            }
            using var client = BigQueryClient.Create(projectId, credential);
            // Views are kept only when includeViews is true; otherwise only entries whose resource
            // type is exactly "TABLE" pass, so views and any other non-"TABLE" type are dropped.
            return await client.ListTablesAsync(datasetId)
                .Where(table => includeViews || table.Resource.Type == "TABLE")
                .Select(static tbl => new DbTable(tbl.Reference.DatasetId, tbl.Reference.TableId))
                .ToArrayAsync(cancellationToken);
        }

        /// <summary>
        /// Returns columns of a table
        /// </summary>
        public static async Task<List<DbColumn>> ListColumnsAsync(GoogleCredential credential, TableReference tableReference, CancellationToken cancellationToken)
        {
            if (credential is null)
            {
                throw new ArgumentNullException("Connection credentials not found");
            }
            TableSchema schema = await GetTableSchemaAsync(credential, tableReference, cancellationToken);
            // Each column is mapped through the dialect for its portable type, and the raw service
            // type string is kept alongside it. Only top-level fields are read; nested fields of a
            // record column are not expanded.
            return [.. schema.Fields.Select(static tableFieldSchema => new DbColumn(tableFieldSchema.Name, SqlDialect.GetColumnType(tableFieldSchema.Type), tableFieldSchema.Type))];
        }

        /// <summary>
        /// <inheritdoc cref="GetTableSchemaAsync(BigQueryClient, TableReference, CancellationToken)"/>
        /// </summary>
        public static async Task<TableSchema> GetTableSchemaAsync(GoogleCredential credential, TableReference tableReference, CancellationToken cancellationToken)
        {
            if (credential is null)
            {
                throw new ArgumentNullException("Connection credentials not found");
            }
            if (tableReference is null)
            {
                throw new ArgumentNullException("Table reference not found");
            }
            // The client takes its project from the table reference, so the reference's project
            // decides where the lookup goes.
            using var client = BigQueryClient.Create(tableReference.ProjectId, credential);
            return await GetTableSchemaAsync(client, tableReference, cancellationToken);
        }

        /// <summary>
        /// Returns the schema of a table
        /// </summary>
        /// <param name="client">Configured connection</param>
        /// <param name="tableReference">Table which schema is requested</param>
        /// <param name="cancellationToken"></param>
        public static async Task<TableSchema> GetTableSchemaAsync(BigQueryClient client, TableReference tableReference, CancellationToken cancellationToken)
        {
            if (client is null)
            {
                throw new ArgumentNullException("Client not found");
            }
            if (tableReference is null)
            {
                throw new ArgumentNullException("Table reference not found");
            }
            // Passing null for options requests the table with default settings.
            BigQueryTable table = await client.GetTableAsync(tableReference, null, cancellationToken);
            return table.Schema;
        }

        /// <summary>
        /// Returns the list of all the tables & views from all "allowed" schemas.
        /// </summary>
        /// <returns>Tables and views</returns>
        public static async Task<List<DbTable>> ListAllTablesAsync(GoogleCredential credential, string projectId, SchemasFilter schemasFilter, bool includeViews, CancellationToken cancellationToken)
        {
            if (credential is null)
            {
                throw new ArgumentNullException("Connection credentials not found");
            }
            List<string> datasets = await ListDatasetsAsync(credential, projectId, cancellationToken);
            List<DbTable> allTables = new();
            foreach (var dataset in datasets)
            {
                // Datasets the filter rejects are skipped without any call for their tables, so a
                // narrow filter saves one listing request per excluded dataset.
                if (schemasFilter.IsAllowed(dataset))
                {
                    // Cancellation is checked before each per-dataset request, so a long loop over
                    // many datasets stops between requests and not only inside one.
                    cancellationToken.ThrowIfCancellationRequested();
                    // Each call creates and disposes its own client, so one client is built per
                    // allowed dataset. Tables are appended in dataset order.
                    DbTable[] tables = await ListTablesAsync(credential, projectId, dataset, includeViews, cancellationToken);
                    allTables.AddRange(tables);
                }
            }

            // When no dataset passes the filter, or the project has none, an empty list is
            // returned rather than null.
            return allTables;
        }

        /// <summary>
        /// Returns all the schemas available to the current user.
        /// </summary>
        public Task<List<string>> GetAllSchemasAsync(CancellationToken token)
            => ListDatasetsAsync(credential, ProjectId, token);

        /// <summary>
        /// Returns the schemas filtered by settings 
        /// </summary>
        public async Task<List<string>> GetFilteredSchemasAsync(CancellationToken token)
        {
            // Datasets are listed in the order the service returns them and then narrowed by the
            // configured filter; no sorting is applied.
            return (await ListDatasetsAsync(credential, ProjectId, token)).Where(IsAllowed).ToList();
        }

        /// <summary>
        /// Returns all the tables/views.
        /// </summary>
        public Task<List<DbTable>> GetAllTablesAndViewsAsync(CancellationToken token) 
            => ListAllTablesAsync(credential, ProjectId, SchemasFilter.CreateEmpty(), true, token);

        /// <summary>
        /// Returns the filtered and ordered tables/views.
        /// </summary>
        public Task<List<DbTable>> GetFilteredAndOrderedTablesAndViewsAsync(CancellationToken token)
            => ListAllTablesAsync(credential, ProjectId, schemasFilter, true, token);

        /// <summary>
        /// Returns columns of a table
        /// </summary>
        public Task<List<DbColumn>> GetColumnsAsync(DbTable table, CancellationToken token)
        {
            // The reader's own project is always used, so the table's schema maps to the dataset
            // and its name to the table id.
            TableReference tableRef = new()
            {
                ProjectId = ProjectId,
                DatasetId = table.Schema,
                TableId = table.Name
            };
            return ListColumnsAsync(credential, tableRef, token);
        }

        /// <summary>
        /// Checks wheither a schema is enabled by the filter
        /// </summary>
        bool IsAllowed(string schema) => schemasFilter.IsAllowed(schema);
    }
}
