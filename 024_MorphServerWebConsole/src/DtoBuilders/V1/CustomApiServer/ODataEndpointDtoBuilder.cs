/*
 * Builds the web console's views of OData endpoints: per-endpoint DTOs with status, metrics,
 * public URL and configuration, list views, and update-request shapes. Metrics come from the
 * metrics service, keyed by the module's space name, and the shared private BuildDto looks each
 * endpoint up in them. ToFullDto also reads the endpoint's data file through the OData handler and
 * merges its field names with the configured columns. Public URLs are built from the current
 * server settings on each call, using a localhost fallback prepared in the constructor when no
 * server name is configured.
 */
using System;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiRouteMatchHandlers;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.ServerSettings;
using Morph.Server.FSLogic.Services;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using CustomRouteParseResult = Morph.Server.FSLogic.Models.CustomApiServer.CustomRouteParseResult;
namespace Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer
{
    public class ODataEndpointDtoBuilder : IODataEndpointDtoBuilder
    {
        private readonly ISettingsManager _settingsManager;
        private readonly ODataHandler _odataHandler;
        private readonly IODataEndpointMetricsService _odataMetricsService;
        private readonly ServerNameSetting _fallbackServerName;

        public ODataEndpointDtoBuilder(ISettingsManager settingsManager,
                                       ODataHandler odataHandler,
                                       IODataEndpointMetricsService odataMetricsService)
        {
            _settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            _odataHandler = odataHandler ?? throw new ArgumentNullException(nameof(odataHandler));
            _odataMetricsService = odataMetricsService ?? throw new ArgumentNullException(nameof(odataMetricsService));
            var serverSettings = settingsManager.CurrentSettings;
            // The port is read from settings only here, so the fallback keeps the port that was
            // current when this instance was built, even if the port changes later.
            _fallbackServerName = new ServerNameSetting(
                Morph.FSContracts.OptionExt.SomeIfNotNullOrEmptyString("localhost"),
                serverSettings.Port);
        }

        public ODataEndpointDto ToDto(ApiServerModule module, ODataServerEndpoint endpoint)
        {
            if (module is null) throw new ArgumentNullException(nameof(module));
            if (endpoint is null) throw new ArgumentNullException(nameof(endpoint));
            // Metrics are requested for the whole space and narrowed to this endpoint inside
            // BuildDto.
            var metrics = _odataMetricsService.GetFor(module.SpaceName);
            return BuildDto(module, endpoint, metrics);
        }

        public ODataEndpointDto ToFullDto(ApiServerModule module,
                                          ODataServerEndpoint endpoint,
                                          IServerSpace space,
                                          CancellationToken cancellationToken)
        {
            if (module is null) throw new ArgumentNullException(nameof(module));
            if (endpoint is null) throw new ArgumentNullException(nameof(endpoint));
            if (space is null) throw new ArgumentNullException(nameof(space));
            var metrics = _odataMetricsService.GetFor(module.SpaceName);
            var dto = BuildDto(module, endpoint, metrics);

            // If the handler returns null, the ?. operator makes fileColumns null, and
            // BuildColumns then treats the file as having no fields.
            var fileColumns = _odataHandler.LoadDatasetFields(
                space,
                endpoint.Configuration.DataFilePath,
                cancellationToken)?.Select(f => f.Name).ToArray();

            dto.Columns = BuildColumns(endpoint.Configuration.Columns, fileColumns);
            return dto;
        }

        public ODataEndpointConfigurationUpdateRequestDto AsUpdateRequestDto(ODataEndpointConfiguration configuration)
        {
            var dto = new ODataEndpointConfigurationUpdateRequestDto
            {
                EndpointName = configuration.Definition.EndpointName,
                UrlPath = configuration.Definition.UrlPath,
                Enabled = configuration.Switch.IsEnabled,
                DataFilePath = configuration.DataFilePath
            };
            // Only Name and Type are copied, and the configured column order is kept.
            var columnList = new List<UpdateODataColumnDto>();
            columnList.AddRange(configuration.Columns.Select(c => new UpdateODataColumnDto
            {
                Name = c.Name,
                Type = c.Type
            }));
            dto.Columns = columnList.ToArray();
            return dto;
        }

        /// <summary>
        /// Merges file fields and configured columns into one list: file fields first in file
        /// order, then configured columns missing from the file. For file [A, B] and configured [B:
        /// Number, C: Date] the result is A (Text, not selected, present), B (Number, selected,
        /// present), C (Date, selected, not present).
        /// </summary>
        private static ODataColumnDto[] BuildColumns(ODataColumn[] selectedColumns, string[] fileColumns)
        {
            // If a name is configured more than once, the first entry's type wins. Names are
            // compared ordinally, so names differing only in case are distinct columns.
            var selectedTypeByName = (selectedColumns ?? System.Array.Empty<ODataColumn>())
                .GroupBy(c => c.Name, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First().Type, StringComparer.Ordinal);
            var combined = new List<ODataColumnDto>();
            // Shared by both loops, so each name appears at most once in the result, whether it
            // repeats in the file or appears in both sources.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var fileColumn in fileColumns ?? System.Array.Empty<string>())
            {
                if (!seen.Add(fileColumn))
                    continue;
                var selected = selectedTypeByName.TryGetValue(fileColumn, out var selectedType);
                // A file field with no configured entry gets the Text type and is marked not
                // selected.
                combined.Add(new ODataColumnDto
                {
                    Name = fileColumn,
                    Type = selected ? selectedType : Morph.CSContracts.ODataExportType.Text.ToString(),
                    IsSelected = selected,
                    IsPresent = true
                });
            }
            // Configured columns that the file no longer contains are still listed, flagged
            // IsPresent false.
            foreach (var column in selectedColumns ?? System.Array.Empty<ODataColumn>())
            {
                if (!seen.Add(column.Name))
                    continue;
                combined.Add(new ODataColumnDto
                {
                    Name = column.Name,
                    Type = column.Type,
                    IsSelected = true,
                    IsPresent = false
                });
            }
            return combined.ToArray();
        }

        public ODataEndpointsListDto ToSimpleDto(ApiServerModule module, IEnumerable<ODataServerEndpoint> endpoints)
        {
            if (module is null) throw new ArgumentNullException(nameof(module));
            if (endpoints == null) throw new ArgumentNullException(nameof(endpoints));

            // Metrics are fetched once and reused for every endpoint; no merged column list is
            // built here, so list entries carry no file data.
            var metrics = _odataMetricsService.GetFor(module.SpaceName);
            return new ODataEndpointsListDto
            {
                Values = endpoints
                    .Select(e => BuildDto(module, e, metrics))
                    .ToArray()
            };
        }

        private ODataEndpointDto BuildDto(ApiServerModule module,
                                          ODataServerEndpoint endpoint,
                                          EndpointsCalculatedMetricsDictionary<ODataEndpointId> metrics)
        {
            var config = endpoint.Configuration;
            // An endpoint with no recorded metrics gets None instead of failing; the F# option is
            // the form InternalCustomApiEndpointDtoBuilder.ToDto takes.
            var metricsT = metrics.TryGetItem(endpoint.EndpointId, out var endpointMetrics)
                ? Microsoft.FSharp.Core.FSharpOption<FSLogic.Models.CustomApiServer.CustomEndpointMetrics>.Some(
                    endpointMetrics)
                : Microsoft.FSharp.Core.FSharpOption<FSLogic.Models.CustomApiServer.CustomEndpointMetrics>.None;
            // Configuration lists only the configured columns; the merged Columns list is left
            // unset here and is filled only by ToFullDto.
            return new ODataEndpointDto
            {
                EndpointId = endpoint.EndpointId.AsString(),
                PublicUrl = BuildServingUrl(module, endpoint),
                Status = new ODataEndpointStatusDto(BuildStatus(endpoint)),
                Metrics = InternalCustomApiEndpointDtoBuilder.ToDto(metricsT),
                Configuration = new ODataEndpointConfigurationDto
                {
                    EndpointName = config.Definition.EndpointName,
                    UrlPath = config.Definition.UrlPath,
                    Enabled = config.Switch.IsEnabled,
                    DataFilePath = config.DataFilePath,
                    Columns = config.Columns
                        .Select(c => new UpdateODataColumnDto { Name = c.Name, Type = c.Type })
                        .ToArray()
                }
            };
        }
        private ApiEndpointPublicUrlDto BuildServingUrl(ApiServerModule module, ODataServerEndpoint endpoint)
        {
            var baseUrlPath = module.Environment.Settings.BaseUrlPath;
            // Leading slashes are trimmed before joining, so base path sales and UrlPath /orders
            // give odata/sales/orders; a null UrlPath gives odata/sales/ with a trailing slash.
            var endpointPath = (endpoint.Configuration.Definition.UrlPath ?? string.Empty).TrimStart('/');
            var relPart = $"odata/{baseUrlPath}/{endpointPath}";
            var serverSettings = _settingsManager.CurrentSettings;
            // With a configured server name the URL is complete; otherwise the localhost fallback
            // is used, and UrlNotComplete marks that the host did not come from a configured
            // server name.
            if (serverSettings.ServerNameSetting.IsConfigured())
            {
                // BuildServerUrl returns an option; an empty result throws with the given message
                // instead of producing a null URL.
                var fullPublicUrl = Morph.FSContracts.OptionExt.ValueOrThrowException(
                    ServerUrlHelper.BuildServerUrl(serverSettings.UseSSL, serverSettings.ServerNameSetting, relPart),
                    "Full public url is null").ToString();
                return new ApiEndpointPublicUrlDto
                {
                    FullUrl = fullPublicUrl,
                    UrlNotComplete = false
                };
            }

            var incompleteUrl = Morph.FSContracts.OptionExt.ValueOrThrowException(
                ServerUrlHelper.BuildServerUrl(serverSettings.UseSSL, _fallbackServerName, relPart),
                "Full public url is null").ToString();
            return new ApiEndpointPublicUrlDto
            {
                FullUrl = incompleteUrl,
                UrlNotComplete = true
            };
        }

        private static ODataEndpointStatusDataDto BuildStatus(ODataServerEndpoint endpoint)
        {
            // A route parse error takes precedence over the enabled flag, so a disabled endpoint
            // that fails to parse still reports Error with the parse exception's message.
            if (endpoint.CustomRouteParseResult is CustomRouteParseResult.Error fail)
                return new ODataEndpointStatusDataDto.Error(fail.ex.Message);
            if (!endpoint.IsEnabled)
                return new ODataEndpointStatusDataDto.Disabled();
            return new ODataEndpointStatusDataDto.Enabled();
        }
    }
}
