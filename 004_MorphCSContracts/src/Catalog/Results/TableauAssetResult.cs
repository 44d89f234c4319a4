/*
 * Describes a catalog result that points to a Tableau workbook view, identified by connector,
 * project, workbook and view ids and names. The Filters list is exposed directly and, through an
 * explicit interface member, as generic asset filters. FiltersAsParameters turns each filter into
 * a text parameter carrying that filter's name and value.
 */
namespace Morph.CSContracts.Catalog.Results
{
    [System.ComponentModel.Description("The result is a URL of a Tableau Server/Cloud workbook view.")]
    public class TableauAssetResult : CatalogResultBase, IHasAssetFilters
    {
        private string connectorName = string.Empty;
        private string projectId = string.Empty;
        private string projectName = string.Empty;
        private string workbookId = string.Empty;
        private string workbookName = string.Empty;
        private string viewId = string.Empty;
        private string viewName = string.Empty;
        private System.Collections.Generic.List<TableauAssetFilter> filters = new System.Collections.Generic.List<TableauAssetFilter>();

        public TableauAssetResult()
        {
        }

        #region File Properties

        public string ConnectorName { get => connectorName; set => connectorName = value; }
        public string ProjectId { get => projectId; set => projectId = value; }
        public string ProjectName { get => projectName; set => projectName = value; }
        public string WorkbookId { get => workbookId; set => workbookId = value; }
        public string WorkbookName { get => workbookName; set => workbookName = value; }
        public string ViewId { get => viewId; set => viewId = value; }
        public string ViewName { get => viewName; set => viewName = value; }
        public System.Collections.Generic.List<TableauAssetFilter> Filters { get => filters; set => filters = value; }

        /// <summary>
        /// Code that only knows IHasAssetFilters enumerates this same list object, not a copy. The
        /// covariant conversion from the list to IEnumerable of IAssetFilter requires
        /// TableauAssetFilter to implement IAssetFilter.
        /// </summary>
        System.Collections.Generic.IEnumerable<IAssetFilter> IHasAssetFilters.AssetFilters => Filters;

        public Morph.CSContracts.Parameters.ParameterBase[] FiltersAsParameters()
        {
            // There is one parameter per filter, kept in list order, and an empty Filters list
            // yields an empty array.
            var parms = new Morph.CSContracts.Parameters.ParameterBase[Filters.Count];
            for (int i = 0; i <= parms.Length - 1; i++)
            {
                parms[i] = new Morph.CSContracts.Parameters.TextParameter(Filters[i].Name, Filters[i].Value);
            }

            return parms;
        }

        #endregion
    }
}
