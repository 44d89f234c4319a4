/*
 * Evaluates Power BI catalog assets into a GoToUrl result. Both public entry points go through
 * EvaluateCoreAsync, which finds the named connector in the space's shared connectors, checks that
 * it is a PowerBiDataConnector, maps the override parameters to filter overrides, and asks a
 * PowerBiAssetDriver for a web URL or, in embedded mode, an embed URL. The stored asset
 * description is converted into the client contract type before either driver call. The embedded
 * path rejects any overrides, and only the embedded result carries the item id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.PowerBi;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public class PowerBiEntityEvaluator : ICatalogEntityEvaluator<CatalogPowerBiAssetResult>
    {
        private readonly ISpaceSharedConnectorsService _sharedConnectorsService;

        public PowerBiEntityEvaluator(ISpaceSharedConnectorsService sharedConnectorsService)
        {
            _sharedConnectorsService = sharedConnectorsService;
        }

        public async Task<CatalogEvaluatedEntity> EvaluateAsync(IServerSpace space, CatalogEntity entity, CatalogPowerBiAssetResult assetResult, 
            CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            // Non-embedded mode, so the overrides are applied to the web URL; the resulting
            // GoToUrl carries only the Url, not an Id.
            var evaluation = await EvaluateCoreAsync(space, assetResult, overrideParameters, false, token);
            var entityResult = new CatalogEvaluatedEntity.GoToUrl() { Url =  evaluation.Url };
            return entityResult;
        }

        public async Task<CatalogEvaluatedEntity> EvaluateEmbeddedAsync(IServerSpace space, Guid itemId, CatalogPowerBiAssetResult assetResult,
            CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            // Embedded mode, so any non-empty overrideParameters makes EvaluateCoreAsync throw
            // InvalidOperationException.
            var evaluation = await EvaluateCoreAsync(space, assetResult, overrideParameters, true, token);
            var entityResult = new CatalogEvaluatedEntity.GoToUrl() { Id = itemId, Url = evaluation.Url };
            return entityResult;
        }
        
        private async Task<Evaluation> EvaluateCoreAsync(IServerSpace space, CatalogPowerBiAssetResult assetResult, 
            CatalogEvaluateAssetParameter[] overrideParameters, bool embed, CancellationToken cancellationToken)
        {
            // A failed connector collection is rethrown as its own error, not wrapped, so callers
            // see the original exception type.
            var connectorsResult = _sharedConnectorsService.GetDataConnectorsCollection(space);
            if (connectorsResult.IsError)
                throw connectorsResult.ErrorValue;
            // String == is ordinal and case-sensitive, and FirstOrDefault takes the first
            // connector whose name matches, so with duplicate names only the first one is used.
            DataConnectorBase connector = connectorsResult.ResultValue.FirstOrDefault(c => c.Name == assetResult.ConnectorName);
            if (connector == null)
                throw new ApiNotFoundException($"Connector with name {assetResult.ConnectorName} not found");
            // A name that exists but belongs to another kind of connector is a bad request, while
            // an unknown name is a not-found error; callers can tell the two apart by exception
            // type.
            if (!(connector is PowerBiDataConnector))
                throw new ApiBadRequestException($"Connector {assetResult.ConnectorName} found, but is of wrong type.");
            // Each override becomes a filter override, with Name as the qualified column name and
            // the Values copied across. overrideParameters must not be null, because
            // Array.ConvertAll throws ArgumentNullException on a null array, and this runs for
            // both modes.
            var filterOverrides = Array.ConvertAll(overrideParameters, 
                p => new PowerBiAssetFilterOverride
                {
                    QualifiedColumnName = p.Name,
                    Values = p.Values
                });
            // The cast cannot fail, because the type check above has already rejected every other
            // connector type.
            var powerBiAssetDriver = new PowerBiAssetDriver((PowerBiDataConnector)connector);
            string embedUrl;
            if (embed)
            {
                // Example: an embedded call with one override gives Length 1 and throws before the
                // driver is contacted; with zero overrides it proceeds.
                if (filterOverrides.Length > 0)
                    //At time of writing, PowerBi does not have this supported, but it may be (https://powerbi.microsoft.com/en-us/blog/power-bi-embedded-update-export-to-file-parameters-in-embed-url/)
                    //Example: ?rp:LaunchFileName=sales_analysis-hr-es&rp:LaunchExportToFile=PDF
                    throw new InvalidOperationException("overrideParameters are not supported in embedding");
                // filterOverrides is always empty by this point, and the driver receives a fresh
                // client-side copy of the asset.
                embedUrl = await powerBiAssetDriver.GetEmbedUrlAsync(
                    ToClientAssetResult(assetResult), filterOverrides, cancellationToken);
                return new Evaluation() { Url = embedUrl };
            }
            // The web URL path passes the converted overrides through to the driver.
            var url = await powerBiAssetDriver.GetWebUrlAsync(
                ToClientAssetResult(assetResult), filterOverrides, cancellationToken);
            return new Evaluation() { Url = url };
        }

        /// <summary>
        /// Copies the stored Power BI asset into the CSContracts client shape field by field, with
        /// filters converted one by one into a new list.
        /// </summary>
        private static CSContracts.Catalog.Results.PowerBiAssetResult ToClientAssetResult(CatalogPowerBiAssetResult result)
        {
            Morph.CSContracts.Catalog.PowerBiAssetTargetType convertTargetType(CatalogPowerBiAssetResult.AssetTargetType t)
            {
                // Only Report and Dashboard map across; any other target value throws
                // UnsupportedEnumValueException, which aborts the whole evaluation.
                return t switch
                {
                    CatalogPowerBiAssetResult.AssetTargetType.Report => Morph.CSContracts.Catalog.PowerBiAssetTargetType.Report,
                    CatalogPowerBiAssetResult.AssetTargetType.Dashboard => Morph.CSContracts.Catalog.PowerBiAssetTargetType.Dashboard,
                    _ => throw new UnsupportedEnumValueException(t),
                };
            }
            CSContracts.Catalog.Results.PowerBiAssetFilter convertFilter(PowerBiFilter filter)
            {
                return new CSContracts.Catalog.Results.PowerBiAssetFilter()
                {
                    Name = filter.Name,
                    Value = filter.Value,
                    MultipleValues = filter.MultipleValues,
                    Separator = filter.Separator
                };
            }
            var result2 = new CSContracts.Catalog.Results.PowerBiAssetResult()
            {
                ConnectorName = result.ConnectorName,
                TargetType = convertTargetType(result.TargetType),
                ReportId = result.ReportId,
                ReportName = result.ReportName,
                DashboardId = result.DashboardId,
                DashboardName = result.DashboardName,
                UseWorkspace = result.UseWorkspace,
                WorkspaceId = result.WorkspaceId,
                WorkspaceName = result.WorkspaceName,
                Filters = result.Filters.Select(convertFilter).ToList()
            };
            return result2;
        }

        /// <summary>
        /// Internal carrier for the core result, so both entry points can wrap the same URL in
        /// their own result shape.
        /// </summary>
        private class Evaluation
        {
            public string Url { get; set; }
        }
    }
}
