/*
 * Provides a filter panel that only shows filters: it owns one filters panel and one default
 * filter set for its whole lifetime, hands out those same instances on every call, has no filter
 * context, and keeps a fixed display name.
 */
namespace Editors {
    internal sealed class FiltersOnlyPanel : FilterPanelBase {
        private readonly Morph.Filters.FiltersPanel filtersPanel = new Morph.Filters.FiltersPanel();
        private readonly FilterSet filterSet = new DefaultFilterSet();
        
        // METHODS ================================================================================
        
        public FiltersOnlyPanel() {
            // Runs after the field initializers, so the panel and filter set already exist when
            // FiltersOnly mode is passed in.
            __nce3821c5504fd2289a8c16e2(FilterPanelMode.FiltersOnly);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override Morph.Filters.FiltersPanel GetFiltersPanel() {
            return this.filtersPanel;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override FilterSet GetFilterSet() {
            return this.filterSet;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public override FilterContext GetFilterContext() {
            // Callers must handle a null context here.
            return null;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        protected override string GetDisplayName() {
            return StringTable.bgw(1647235660);
        }
        
        /// <summary>
        /// Assignments are ignored, so the display name never changes.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName()]
        protected override void SetDisplayName(string value) {
        }
    }
}
