/*
 * Wraps an authorized Tableau REST client and exposes site metadata queries for projects,
 * workbooks, data sources, flows and extract refresh tasks as lists. Instances come only from the
 * async factories, which first build the authorized client and then hand it to the private
 * constructor. Each query goes through the one shared client inside TaskUtil.AddCancellationAndRun
 * with the caller's token. Disposing the driver disposes that client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Authentication;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Project = Morph.DataDrivers.Tableau.RestApi.DTO.Project;
using Newtonsoft.Json.Linq;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;

namespace Morph.DataDrivers.Tableau
{
    public class TableauServerMetadataDriver: IDisposable
    {
        readonly TableauDataConnectorBase connector;
        /// <summary>
        /// Created by the factory methods and owned by this driver; Dispose releases it, so it must
        /// not be shared with code that outlives the driver.
        /// </summary>
        RestApiClient RestApiClient;

        /// <summary>
        /// Private so that a driver can only be built around a client the factories have already
        /// authorized.
        /// </summary>
        TableauServerMetadataDriver(TableauDataConnectorBase connector, RestApiClient restApiClient)
        {
            if (connector == null)
                throw new ArgumentNullException(nameof(connector));
            if (restApiClient == null)
                throw new ArgumentNullException(nameof(restApiClient));
            this.connector = connector;
            RestApiClient = restApiClient;
        }

        public static async Task<TableauServerMetadataDriver> CreateAsync(TableauDataConnectorBase connector, CancellationToken cancellationToken)
        {
            if (connector == null)
                throw new ArgumentNullException(nameof(connector));
            var client = await RestApiClient.CreateAuthorizedAsync(connector, cancellationToken);
            return new TableauServerMetadataDriver(connector, client);
        }


        /// <summary>
        /// Same as CreateAsync, but passes maxSupportedRestApiVersion on to the client so it can
        /// use a capped REST API version.
        /// </summary>
        internal static async Task<TableauServerMetadataDriver> CreateWithVersionAsync(TableauDataConnectorBase connector, Version maxSupportedRestApiVersion, CancellationToken cancellationToken)
        {
            if (connector == null)
                throw new ArgumentNullException(nameof(connector));
            var client = await RestApiClient.CreateAuthorizedAsync(connector, maxSupportedRestApiVersion, cancellationToken);
            return new TableauServerMetadataDriver(connector, client);
        }

        public void Dispose()
        {
            RestApiClient.Dispose();
        }

        /// <summary>
        /// Static and independent of any driver instance: it uses its own RequestHandler, which the
        /// using block disposes once the test finishes or fails.
        /// </summary>
        public static async Task TestConnectorAsync(TableauDataConnectorBase connector, CancellationToken token)
        {
            using (var connectorHandler = new RequestHandler(connector))
                await connectorHandler.TestConnectorAsync(token).AddCancellation(token);
        }

        public Task<List<Project>> GetProjects(CancellationToken token)
            => TaskUtil.AddCancellationAndRun(async () => await RestApiClient.QueryAllProjectsAsync(token), token);

        /// <summary>
        /// Runs the same full project query as GetProjects and keeps only the names.
        /// </summary>
        public Task<List<string>> GetProjectNames(CancellationToken token)
            => TaskUtil.AddCancellationAndRun(async () => ( await RestApiClient.QueryAllProjectsAsync(token) ).Select(r => r.Name).ToList(), token);
        
        /// <summary>
        /// A null filter asks for every workbook on the site rather than one project's.
        /// </summary>
        public Task<List<Workbook>> GetWorkbooksAsync(CancellationToken token)
            => TaskUtil.AddCancellationAndRun(async () => ( await RestApiClient.QueryAllWorkbooksForSiteAsync(null, token) ), token);
        
        public Task<List<Workbook>> GetProjectWorkbooksAsync(string projectName, CancellationToken token)
        {
            StringUtil.EnsureNonEmptyStringArgument(projectName, nameof(projectName));
            // The project name is escaped before it goes into the "projectName:eq:" filter
            // expression, and it is checked before any request is built.
            return TaskUtil.AddCancellationAndRun(async () => (await RestApiClient.QueryAllWorkbooksForSiteAsync("projectName:eq:" + RestApiHelpers.EscapeFilterValue(projectName, null), token)), token);    
        }

        /// <summary>
        /// Not async, so the version check below throws at call time rather than returning a
        /// faulted task.
        /// </summary>
        public Task<string> GetWorkbookWebUrlAsync(string workbookId, CancellationToken token)
        {
            //PAT have proved to fail when querying for workbook urls on OnPremise Tableau, so we throw here immediately if this is RestApi v3.0
            if (RestApiClient.ApiVersion < new Version(3, 1))
                throw new MethodNotSupportedException("Workbook urls can only be queried using RestApi version >= 3.1", new Version(3,1));

            return TaskUtil.AddCancellationAndRun(async () => (await RestApiClient.GetWorkbookAsync(workbookId, token)).WebpageUrl, token);
        }
        
        /// <summary>
        /// A null projectName returns data sources from every project; any other value, including
        /// an empty string, keeps only exact, case-sensitive matches.
        /// </summary>
        public Task<List<string>> GetDatasourcesAsync(string projectName, CancellationToken token) 
            => TaskUtil.AddCancellationAndRun(async () =>
            {
                var proj = (await RestApiClient.QueryAllDatasourcesAsync(token));
                if (projectName != null)
                proj = proj.Where(a => a.ProjectName == projectName).ToList();

                return proj.Select(a => a.Name).ToList();
            }, token);

        /// <summary>
        /// Queries a list of tasks that can either refresh the the data on an extract workbook or publised data source. Tasks whose workbook or data source cannot be found will be skipped.
        /// </summary>
        public Task<List<TableauTask>> GetExtractRefreshTasksAsync(CancellationToken token)
            => TaskUtil.AddCancellationAndRun(async () =>
            {
                var tasks = await RestApiClient.GetExtractRefreshTasksAsync(token);
                if (tasks.Count == 0)
                    return new List<TableauTask>();

                // Each lookup list is fetched only if at least one task needs it; otherwise it
                // stays null, and the null-conditional lookups below yield no name.
                List<Workbook> workbook = tasks.Any(a => a.WorkbookId != null) ? (await RestApiClient.QueryAllWorkbooksForSiteAsync(token: token)) : null;
                List<Datasource> datasources = tasks.Any(a => a.DatasourceId != null) ? (await RestApiClient.QueryAllDatasourcesAsync(token)) : null;

                // Each task becomes a (type, id) tuple, with the workbook id taking precedence
                // over the data source id. Tuple equality is by value, so Distinct merges tasks on
                // the same target: two schedules that both refresh workbook W1 give one
                // ExtractWorkbook entry.
                return tasks.Select(a => a.WorkbookId != null ? new Tuple<TableauTaskType, string>(TableauTaskType.ExtractWorkbook, a.WorkbookId) : new Tuple<TableauTaskType, string>(TableauTaskType.RefreshDataSource, a.DatasourceId))
                         .Distinct()
                         .Select( a => 
                         {
                             switch (a.Item1)
                             {
                                 case TableauTaskType.ExtractWorkbook:
                                     {
                                         // A workbook id that is missing from the site list gives
                                         // a null name, and the task is dropped by the Where
                                         // below.
                                         string workbookName = workbook?.FirstOrDefault(r => r.Id == a.Item2)?.Name;
                                         return workbookName != null ? new TableauTask(a.Item1, workbookName) : null;
                                     }
                                 case TableauTaskType.RefreshDataSource:
                                     {
                                         string dtsourceName = datasources?.FirstOrDefault(r => r.Id == a.Item2)?.Name;
                                         return dtsourceName != null ? new TableauTask(a.Item1, dtsourceName) : null;
                                     }
                             }
                             // Any other task type also maps to null and is filtered out.
                             return null;
                         })
                         .Where(a => a != null)
                         .ToList();

            }, token);

        /// <summary>
        /// Returns every flow on the site, using the same cancellation wrapping as the other
        /// queries.
        /// </summary>
        public Task<List<Flow>> GetFlowsAsync(CancellationToken token) => TaskUtil.AddCancellationAndRun(async () => await RestApiClient.QueryAllFlowsForSiteAsync(token), token);
    }
}
