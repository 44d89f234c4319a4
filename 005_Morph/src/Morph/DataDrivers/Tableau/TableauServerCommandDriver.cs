/*
 * Runs commands on a Tableau Server through an authorized REST client: triggering extract refresh
 * tasks, running flows with optional parameter overrides, and exporting a view as a PDF file.
 * Instances come only from the async factories, which authorize the client first, and the driver
 * owns that client and disposes it. An extract refresh is found by datasource or workbook name
 * before it is run. A flow run resolves the flow by name, maps override names to server parameter
 * ids, then picks the plain or the parameterized run call. Server error code 409021 on a run is
 * turned into a message saying a run is already in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;
using Project = Morph.CSContracts.Project;
using Morph.DataDrivers.Tableau.RestApi.Exceptions;
using Morph.DataDrivers.Tableau.Models;
using FlowParameter = Morph.DataDrivers.Tableau.Models.FlowParameter;

namespace Morph.DataDrivers.Tableau
{
    public class TableauServerCommandDriver : IDisposable
    {
        private readonly TableauDataConnectorBase dataConnectorBase;
        /// <summary>
        /// Owned by this driver and released in Dispose, so no method may be called after disposal.
        /// </summary>
        private readonly RestApiClient client;

        /// <summary>
        /// Private so that every instance receives a client already authorized by one of the
        /// factory methods.
        /// </summary>
        private TableauServerCommandDriver(TableauDataConnectorBase dataConnectorBase, RestApiClient restApiClient)
        {
            this.dataConnectorBase = dataConnectorBase
                ?? throw new ArgumentNullException("dataConnectorBase");
            client = restApiClient ?? throw new ArgumentNullException("restApiClient");
        }

        /// <summary>
        /// Authorizes a REST client for the connector's server before building the driver; if
        /// authorization throws, no driver is created.
        /// </summary>
        public static async Task<TableauServerCommandDriver> CreateAsync(TableauDataConnectorBase connector,
            CancellationToken cancellationToken)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }

            var client = await RestApiClient.CreateAuthorizedAsync(connector, cancellationToken);
            return new TableauServerCommandDriver(connector, client);
        }

        /// <summary>
        /// Same as CreateAsync but uses the REST API version given by the caller.
        /// </summary>
        public static async Task<TableauServerCommandDriver> CreateForTestsAsync(TableauDataConnectorBase connector,
            Version apiVersion, CancellationToken cancellationToken)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("connector");
            }

            var client = await RestApiClient.Tests_CreateAuthorizedAsync(connector, apiVersion, cancellationToken);
            return new TableauServerCommandDriver(connector, client);
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Looks up the server's extract refresh task for the named datasource or workbook and
        /// triggers it.
        /// </summary>
        public async Task RunExtractRefreshTaskAsync(TableauTask taskParams, CancellationToken token)
        {
            if (taskParams == null)
            {
                throw new ArgumentNullException("taskParams");
            }

            var extractRefreshTasks = await client.GetExtractRefreshTasksAsync(token);
            // Starts with an empty task whose Id is null, so it stays null when the server lists
            // no tasks or the task type is neither Datasource nor Workbook, which leads to
            // ExtractRefreshTaskNotFoundException.
            ExtractRefreshTask extractRefreshTask = new ExtractRefreshTask();
            if (extractRefreshTasks.Count > 0)
            {
                if (taskParams.TaskType == TableauTaskType.Datasource)
                {
                    // Datasources are matched by exact, case-sensitive name over all datasources,
                    // and the first match is used.
                    var datasources = await client.QueryAllDatasourcesAsync(token);
                    string datasourceId = datasources.FirstOrDefault(a => a.Name == taskParams.Name).Id;

                    if (!string.IsNullOrEmpty(datasourceId))
                    {
                        extractRefreshTask = extractRefreshTasks.FirstOrDefault(a => a.DatasourceId == datasourceId);
                    }
                }
                else if (taskParams.TaskType == TableauTaskType.Workbook)
                {
                    // The name filtering is done by the server query; only the first workbook
                    // returned is considered.
                    var workbooks = await client.QueryWorkbooksByNameAsync(taskParams.Name, token);
                    var workbook = workbooks.FirstOrDefault();
                    if (workbook.Id != null)
                    {
                        extractRefreshTask =
                            extractRefreshTasks.FirstOrDefault(a => a.WorkbookId == workbook.Id);
                    }
                }
            }

            if (extractRefreshTask.Id == null)
            {
                throw new ExtractRefreshTaskNotFoundException(taskParams);
            }

            try
            {
                await client.RunExtractRefreshTaskAsync(extractRefreshTask.Id, token);
            }
            catch (TableauServerRestApiException ex) when (ex.Code == "409021")
            {
                // Code 409021 becomes a message naming the item; any other REST error propagates
                // unchanged.
                throw new Exception($"There already exists running refresh for \"{taskParams.Name}\"");
            }
        }

        /// <summary>
        /// Fetches the flow by id and wraps each of its server-side parameters in the model
        /// FlowParameter. Cancellation is checked before the id is validated.
        /// </summary>
        public async Task<FlowParameter[]> GetFlowParametersAsync(string flowId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            StringUtil.EnsureNonEmptyStringArgument(flowId, "flowId");

            var flow = await client.QueryFlowAsync(flowId, cancellationToken);
            if (flow == null)
            {
                throw new Exception("Flow \"" + flowId + "\" is not found");
            }

            // The query returns a nullable value, so Value is read only after the null check
            // above.
            return Array.ConvertAll(flow.Value.Parameters, flowParam => new FlowParameter(flowParam));
        }

        public Task RunFlowAsync(string flowName, CancellationToken token)
        {
            // An empty override list makes GetFromFullFlowParam return at once, so the plain
            // run-now call is used.
            return RunFlowAsync(flowName, [], token);
        }

        /// <summary>
        /// Rewrites overrides keyed by parameter name into pairs keyed by the server's parameter
        /// id. For example, override ("Region", "EU") on a flow whose Region parameter has id p1
        /// becomes ("p1", "EU"). An empty sequence returns without querying the flow. Names are
        /// matched case-sensitively. A name the flow lacks throws KeyNotFoundException, and two
        /// flow parameters with the same name make ToDictionary throw.
        /// </summary>
        private async Task<(string FlowId, string Value)[]> GetFromFullFlowParam(string flowId, IEnumerable<(string FlowParamName, string Value)> flowParamOverrides, CancellationToken token)
        {
            if(!flowParamOverrides.Any())
            {
                return [];
            }

            var flow = await client.QueryFlowAsync(flowId, token);
            Dictionary<string, string> nameToKeyMap =  flow.Value.Parameters.ToDictionary(p=>p.Name, p=>p.Id);

            return
                flowParamOverrides.Select(p => (nameToKeyMap[p.FlowParamName], p.Value)).ToArray();
        }

        /// <summary>
        /// Finds the flow by name, then runs it with or without parameters, depending on whether
        /// any overrides map to parameter ids.
        /// </summary>
        public async Task RunFlowAsync(string flowName, IEnumerable<(string FlowParamName, string Value)> flowParamOverrides, CancellationToken token)
        {
            StringUtil.EnsureNonEmptyStringArgument(flowName, "flowName");

            var flow = await RestApiHelpers.FindFlowAsync(client, flowName, token);
            if (flow == null)
            {
                throw new Exception($"Flow \"{flowName}\" is not found");
            }

            try
            {
                // This mapping is inside the try, but only REST errors with code 409021 are
                // rewritten; lookup errors pass through as they are.
                var flowParamsWithIds = await GetFromFullFlowParam(flow.Value.Id, flowParamOverrides, token);

                if (flowParamsWithIds.Length > 0)
                {
                    await client.RunFlowNowWithParametersAsync(flow.Value.Id, flowParamsWithIds, token);
                }
                else
                {
                    await client.RunFlowNowAsync(flow.Value.Id, token);
                }
            }
            catch (TableauServerRestApiException ex) when (ex.Code == "409021")
            {
                throw new Exception("There already exists a running instance of the flow");
            }
        }

        /// <summary>
        /// Builds view-filter query pairs. The name is prefixed with "vf_", and both name and value
        /// are percent-encoded with Uri.EscapeDataString. A filter named Sales Region whose
        /// converted value is North East gives ("vf_Sales%20Region", "North%20East").
        /// GetConvertedValue skips URL escaping, so encoding happens only here.
        /// </summary>
        public static (string, string)[] ConverFilters(DownloadViewPdfOptions.Filter[] filters)
        {
            return Array.ConvertAll(filters, filter => ("vf_" + Uri.EscapeDataString(filter.Name), Uri.EscapeDataString(filter.GetConvertedValue())));
        }

        /// <summary>
        /// Requests the view as a PDF with the page settings and encoded filters, then hands
        /// writing to FileSystemUtil.ExportThroughTempFile. The target name and FileExistsOption
        /// are passed to it along with a callback that fills the temporary file it names.
        /// </summary>
        public async Task RunDownloadWorkbookViewAsync(DownloadViewPdfOptions options, CancellationToken cancellationToken)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            cancellationToken.ThrowIfCancellationRequested();

            using Stream contentStream =
                await client.QueryViewPdf(options.ViewId, options.PageOrientation, options.PageType, ConverFilters(options.Filters), cancellationToken);

            FileSystemUtil.ExportThroughTempFile(options.FileName, options.FileExistsOption, cancellationToken, tempFileName =>
            {
                // FileMode.Create truncates any existing file of that name. The copy runs
                // synchronously inside the callback, while the response stream is still open.
                using var fileStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);
                contentStream.CopyTo(fileStream);
            });
        }

        /// <summary>
        /// Captures a download command with its file name and filter values resolved at
        /// construction, so later parameter changes are not reflected. Only page orientation and
        /// size can be changed afterwards.
        /// </summary>
        public class DownloadViewPdfOptions
        {
            private readonly string viewId;
            private readonly string fileName;
            private readonly FileExistsOptionWithRename fileExistsOption;
            private readonly Filter[] filters;
            private PageOrientation pageOrientation;
            private PageSize pageType;

            public DownloadViewPdfOptions(TableauCommandDownloadWorkbookView command, Project project,
                ParameterCollection parameters, MetaDataset metaDataset)
            {
                this.viewId = command.ViewId;
                // The command's file name is resolved to an absolute path using the project,
                // parameter values and dataset metadata.
                this.fileName = command.FileName.GetAbsolutePathValue(project, parameters, metaDataset);
                this.fileExistsOption = command.FileExistsOption;
                // Each filter's value is evaluated now, once, against the same parameters and
                // metadata.
                this.filters = command.Filters.Select(f => new Filter(f, parameters, metaDataset)).ToArray();
                PageOrientation = command.PageOrientation;
                PageType = command.PageSize;
            }

            public string ViewId
            {
                get { return this.viewId; }
            }

            public string FileName
            {
                get { return this.fileName; }
            }

            public FileExistsOptionWithRename FileExistsOption
            {
                get { return this.fileExistsOption; }
            }

            public Filter[] Filters
            {
                get { return this.filters; }
            }

            public PageOrientation PageOrientation
            {
                get { return this.pageOrientation; }
                set { this.pageOrientation = value; }
            }

            public PageSize PageType
            {
                get { return this.pageType; }
                set { this.pageType = value; }
            }

            /// <summary>
            /// Holds one view filter with its value text already resolved from parameters.
            /// </summary>
            public class Filter
            {
                private readonly string name;
                private readonly TableauFilterTypeHint typeHint;
                private readonly string value;

                public Filter(TableauFilter filter, ParameterCollection parameters, MetaDataset metaDataset)
                {
                    this.name = filter.Name;
                    this.typeHint = filter.TypeHint;
                    this.value = filter.Value.GetTextValue(parameters, metaDataset);
                }

                public string Name
                {
                    get { return this.name; }
                }

                public TableauFilterTypeHint TypeHint
                {
                    get { return this.typeHint; }
                }

                public string Value
                {
                    get { return this.value; }
                }

                /// <summary>
                /// Converts the stored text according to the type hint without URL escaping;
                /// ConverFilters performs the escaping.
                /// </summary>
                public string GetConvertedValue()
                {
                    return TableauVisFilters.ConvertFilterValue(Value, TypeHint, escapeForUrl: false);
                }
            }
        }
    }
}
