/*
 * Supplies the base host with one filters panel and one filter model, both created with the host
 * and kept for its lifetime.
 */
using Morph.Filters;

namespace Views
{
    /// <summary>
    /// Holds the filters panel and its filter model.
    /// </summary>
    internal sealed class FilterPanelHost : FilterHostBase
    {
        private readonly FiltersPanel _filtersP = new FiltersPanel();

        private readonly FilterModel _filtersTab = new DefaultFilterModel();

        public FilterPanelHost()
        {
        }

        public override FiltersPanel GetCentralFiltersPanel()
        {
            return this._filtersP;
        }

        public override FilterModel GetFilterModel()
        {
            return this._filtersTab;
        }

        public DefaultFilterModel GetDefaultFilterModel()
        {
            // The cast holds because the readonly field behind GetFilterModel is always a
            // DefaultFilterModel, and the sealed class stops any override from changing it.
            return (DefaultFilterModel)this.GetFilterModel();
        }
    }
}
