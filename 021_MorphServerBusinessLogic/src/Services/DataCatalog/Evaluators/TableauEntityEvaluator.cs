/*
 * Evaluates Tableau catalog assets into URLs. EvaluateCoreAsync finds the named
 * TableauDataConnectorBase among the space's shared connectors. It then builds ViewWebUrlParams
 * from the view id, the asset's stored filters converted to the client contract, and the caller's
 * overrides. Finally it asks a TableauVisDriver for a web URL or, in embedded mode, for a URL plus
 * a filter list. Non-embedded results are plain GoToUrl. Embedded results are TableauGoToUrl
 * carrying the item id and those filters, and unlike the Power BI evaluator, embedding here
 * accepts overrides.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Tableau;
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.DataCatalog.Evaluators
{
    public class TableauEntityEvaluator : ICatalogEntityEvaluator<CatalogTableauAssetResult>
    {
        private readonly ISpaceSharedConnectorsService _sharedConnectorsService;

        public TableauEntityEvaluator(ISpaceSharedConnectorsService sharedConnectorsService)
        {
            _sharedConnectorsService = sharedConnectorsService;
        }

        public async Task<CatalogEvaluatedEntity> EvaluateAsync(
            IServerSpace space, CatalogEntity entity, CatalogTableauAssetResult assetResult,
            CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            var evaluation = await EvaluateCoreAsync(space, assetResult, overrideParameters, false, token);
            // AbsoluteUri turns the driver's Uri into the string the result expects; the
            // non-embedded result carries no Id and no filters.
            return new CatalogEvaluatedEntity.GoToUrl() { Url = evaluation.Url.AbsoluteUri };
        }

        public async Task<CatalogEvaluatedEntity> EvaluateEmbeddedAsync(
            IServerSpace space, Guid itemId, CatalogTableauAssetResult assetResult,
            CatalogEvaluateAssetParameter[] overrideParameters, CancellationToken token)
        {
            var evaluation = await EvaluateCoreAsync(space, assetResult, overrideParameters, true, token);
            // Filters are passed on exactly as the driver returned them, next to the item id the
            // caller supplied.
            var entityResult = new CatalogEvaluatedEntity.TableauGoToUrl()
            {
                Id = itemId,
                Url = evaluation.Url.AbsoluteUri,
                Filters = evaluation.Filters
            };
            return entityResult;
        }

        private async Task<Evaluation> EvaluateCoreAsync(
            IServerSpace space, CatalogTableauAssetResult assetResult, 
            CatalogEvaluateAssetParameter[] overrideParameters, bool embed, CancellationToken token)
        {
            // A failed connector collection is rethrown unchanged.
            var connectorsResult = _sharedConnectorsService.GetDataConnectorsCollection(space);
            if (connectorsResult.IsError)
                throw connectorsResult.ErrorValue;
            // Ordinal, case-sensitive name match; with duplicate names the first connector wins.
            DataConnectorBase connector = connectorsResult.ResultValue.FirstOrDefault(c => c.Name == assetResult.ConnectorName);
            if (connector == null)
                throw new ApiNotFoundException($"Connector with name {assetResult.ConnectorName} not found");
            // The pattern both checks the type and binds typedConnector, so no separate cast is
            // needed; a wrong type is a bad request, an unknown name a not-found.
            if (!(connector is TableauDataConnectorBase typedConnector))
                throw new ApiBadRequestException($"Connector {assetResult.ConnectorName} found, but is of wrong type.");
            // Both arrays are converted eagerly, so assetResult.Filters and overrideParameters
            // must not be null, and one filter with an unmapped type hint aborts the whole
            // evaluation.
            var driverParams = new ViewWebUrlParams()
            {
                ViewId = assetResult.ViewId,
                Filters = Array.ConvertAll(assetResult.Filters, ConvertFilter),
                FiltersOverride = Array.ConvertAll(overrideParameters, ConvertAssetParameter)
            };
            var tableauVisDriver = new TableauVisDriver();
            if (embed)
            {
                // Only the embedded path asks the driver for the filter list together with the
                // URL.
                var (url, filters) = await tableauVisDriver.GetViewEmbeddingData(typedConnector, driverParams, token);
                return new Evaluation() { Url = url, Filters = filters };
            }
            var webUrl = await tableauVisDriver.GetViewWebUrlAsync(typedConnector, driverParams, token);
            // Filters stays null on this path, which is harmless because EvaluateAsync reads only
            // Url.
            return new Evaluation() { Url = webUrl };
        }

        /// <summary>
        /// Maps the three known hints one to one; any other value throws
        /// UnsupportedEnumValueException.
        /// </summary>
        private CSContracts.Catalog.TableauFilterTypeHint ConvertFilterTypeHint(TableauFilter.FilterTypeHint hint)
        {
            return hint switch
            {
                TableauFilter.FilterTypeHint.TextOrNumber => CSContracts.Catalog.TableauFilterTypeHint.TextOrNumber,
                TableauFilter.FilterTypeHint.Date => CSContracts.Catalog.TableauFilterTypeHint.Date,
                TableauFilter.FilterTypeHint.Boolean => CSContracts.Catalog.TableauFilterTypeHint.Boolean,
                _ => throw new UnsupportedEnumValueException(hint),
            };
        }
        
        /// <summary>
        /// Copies a stored filter into the client contract, converting only the type hint and
        /// passing every other field through.
        /// </summary>
        private CSContracts.Catalog.Results.TableauAssetFilter ConvertFilter(TableauFilter filter)
        {
            return new CSContracts.Catalog.Results.TableauAssetFilter()
            {
                Name = filter.Name,
                Value = filter.Value,
                MultipleValues = filter.MultipleValues,
                Separator = filter.Separator,
                TypeHint = ConvertFilterTypeHint(filter.TypeHint)
            };
        }
        
        /// <summary>
        /// Keeps only the name and values of an override parameter, which is all the Tableau driver
        /// receives for overrides.
        /// </summary>
        private static TableauAssetFilterOverride ConvertAssetParameter(CatalogEvaluateAssetParameter filter)
        {
            return new TableauAssetFilterOverride()
            {
                Name = filter.Name,
                Values = filter.Values
            };
        }

        /// <summary>
        /// Carrier for the core result, shared by both modes; Filters is filled only in embedded
        /// mode.
        /// </summary>
        private class Evaluation
        {
            public Uri Url { get; set; }
            public (string, string)[] Filters { get; set; }
        }
    }
}
