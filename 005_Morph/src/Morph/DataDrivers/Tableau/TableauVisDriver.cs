/*
 * Builds browser links to Tableau views. An authorized REST client looks up the view, and the
 * view's web path is placed under the connector's host as a '#/site/<id>/views/...' fragment. A
 * second overload appends the view's filters, with any overrides, as a query string. The embedding
 * method returns that link together with the filters as unescaped key/value pairs. The public
 * methods check their arguments before making any network call.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Tableau.RestApi;
using Morph.DataDrivers.Tableau.RestApi.DTO;

using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Tableau
{
    public class TableauVisDriver
    {
        #region GetViewWebUrl

        public async Task<Uri> GetViewWebUrlAsync(TableauDataConnectorBase connector, string viewId, CancellationToken token)
        {
            if (connector is null)
                throw new ArgumentNullException(nameof(connector));
            StringUtil.EnsureNonEmptyStringArgument(viewId, nameof(viewId));

            // The client is created before the try, so the finally only disposes a client that was
            // obtained. It is disposed even when the view lookup or the URI building throws.
            var restClient = await RestApiClient.CreateAuthorizedAsync(connector, token);
            try
            {
                var view = await restClient.GetViewAsync(viewId, token);

                var pieces = new List<string>
                {
                    "#"
                };
                // A site ID other than the empty string adds 'site' and the ID. For example, site
                // 'abc' and view path 'w/sheets/v' join to '#/site/abc/views/w/sheets/v'.
                if (connector.SiteID != string.Empty)
                {
                    pieces.Add("site");
                    pieces.Add(connector.SiteID);
                }
                pieces.Add("views");
                pieces.Add(view.GetWebViewUrl());

                return new Uri(connector.HostAsUri, string.Join('/', pieces));
            }
            finally
            {
                restClient?.Dispose();
            }
        }

        public async Task<Uri> GetViewWebUrlAsync(TableauDataConnectorBase connector, ViewWebUrlParams viewParams, CancellationToken token)
        {
            if (connector is null)
                throw new ArgumentNullException(nameof(connector));
            if (viewParams is null)
                throw new ArgumentNullException(nameof(viewParams));

            var url = (await GetViewWebUrlAsync(connector, viewParams.ViewId, token)).AbsoluteUri;

            // The base link already ends in a '#' fragment, so the '?' and the filters land inside
            // that fragment. Overrides are only applied when at least one filter exists.
            if (viewParams.Filters.Count > 0)
                url += "?" + TableauVisFilters.GetFiltersAsQueryString(viewParams.Filters, viewParams.FiltersOverride);

            return new Uri(url);
        }

        public async Task<(Uri url, (string key, string value)[] filters)> GetViewEmbeddingData(TableauDataConnectorBase connector, ViewWebUrlParams viewParams, CancellationToken token)
        {
            if (connector is null)
                throw new ArgumentNullException(nameof(connector));
            if (viewParams is null)
                throw new ArgumentNullException(nameof(viewParams));

            var url = await GetViewWebUrlAsync(connector, viewParams, token);

            // Embedding filters are built from Filters alone, so FiltersOverride changes only the
            // link and not this list.
            var filters = TableauVisFilters.GetFiltersForEmbedding(viewParams.Filters);

            return (url, filters);
        }

        #endregion // GetViewWebUrl
    }

    public class ViewWebUrlParams
    {
        public string ViewId { get; set; }
        /// <summary>
        /// The defaults are empty arrays, which are fixed-size, so callers assign a new collection
        /// instead of adding to the default.
        /// </summary>
        public ICollection<Morph.CSContracts.Catalog.Results.TableauAssetFilter> Filters { get; set; } = Array.Empty<Morph.CSContracts.Catalog.Results.TableauAssetFilter>();
        public ICollection<TableauAssetFilterOverride> FiltersOverride { get; set; } = Array.Empty<TableauAssetFilterOverride>();
    }
}
