/*
 * Holds a Power BI result: the connector, whether it targets a report or a dashboard, their ids
 * and names, an optional workspace, and a list of filters. Generic code reads the filters through
 * IHasAssetFilters. FiltersAsParameters turns the filters into text parameters, one for each
 * filter, in list order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Catalog.Results
{
    /// <summary>
    /// A name and value pair applied to a Power BI asset; unlike TableauAssetFilter, its Separator
    /// starts empty.
    /// </summary>
    public class PowerBiAssetFilter : IAssetFilter
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public bool MultipleValues { get; set; } = false;
        public string Separator { get; set; } = string.Empty;

        public PowerBiAssetFilter()
        {
        }
    }

    /// <summary>
    /// The result is a URL of a Power BI report or dashboard.
    /// </summary>
    [Description("The result is a URL of a Power BI report or dashboard.")]
    public class PowerBiAssetResult : CatalogResultBase, IHasAssetFilters
    {
        public string ConnectorName { get; set; } = string.Empty;
        public PowerBiAssetTargetType TargetType { get; set; }

        public string ReportId { get; set; } = string.Empty;
        public string ReportName { get; set; } = string.Empty;
        public string DashboardId { get; set; } = string.Empty;
        public string DashboardName { get; set; } = string.Empty;

        public bool UseWorkspace { get; set; } = false;
        public string WorkspaceId { get; set; } = string.Empty;
        public string WorkspaceName { get; set; } = string.Empty;
        
        public List<PowerBiAssetFilter> Filters { get; set; } = new List<PowerBiAssetFilter>();


        /// <summary>
        /// Returns the Filters list itself, so callers of the interface see later changes to it.
        /// </summary>
        IEnumerable<IAssetFilter> IHasAssetFilters.AssetFilters => Filters;

        /// <summary>
        /// Each filter becomes a TextParameter built from its Name and Value only; MultipleValues
        /// and Separator are not carried over, and an empty Filters list gives an empty array.
        /// </summary>
        public ParameterBase[] FiltersAsParameters()
        {
            var ret = new ParameterBase[Filters.Count];
            // The test i <= Length - 1 has the same effect as i < Length; with zero filters the
            // loop does not run.
            for (var i = 0; i <= ret.Length - 1; i++)
            {
                ret[i] = new TextParameter(Filters[i].Name, Filters[i].Value);
            }

            return ret;
        }
    }
}
