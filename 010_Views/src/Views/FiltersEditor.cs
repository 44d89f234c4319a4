namespace Views
{
    /// <summary>
    /// Hosts the filters panel together with the analysis page.
    /// </summary>
    internal sealed class FiltersEditor : global::AnalysisChartHostBase
    {
        /// <summary>
        /// The filters panel.
        /// </summary>
        private readonly global::Morph.Filters.FiltersPanel m_filtersPane = new global::Morph.Filters.FiltersPanel();

        /// <summary>
        /// The analysis page.
        /// </summary>
        private readonly AnalysisWorkspaceView m_editorPane = new global::AnalysisPage();

        /// <summary>
        /// Gets the filters panel.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override global::Morph.Filters.FiltersPanel GetFiltersPanel()
        {
            // The same panel instance is returned on every call for the life of this host.
            return this.m_filtersPane;
        }

        /// <summary>
        /// GetFiltersPanel under the name the analysis workspace and the catalog execution tab call.
        /// </summary>
        public global::Morph.Filters.FiltersPanel GetFilters() => this.GetFiltersPanel();

        /// <summary>
        /// Gets the analysis page.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override AnalysisWorkspaceView GetAnalysisWorkspaceView()
        {
            // Created once as an AnalysisPage, so the cast in GetTypedPanel always succeeds while
            // this field is not replaced.
            return this.m_editorPane;
        }

        /// <summary>
        /// Gets the analysis page with its own type.
        /// </summary>
        public global::AnalysisPage GetTypedPanel()
        {
            // Gives callers the page type without casting it themselves.
            return ((global::AnalysisPage)(this.GetAnalysisWorkspaceView()));
        }
    }
}
