/*
 * Routes a filter panel's panel lookup, reset and refresh to an AnalysisWorkspace set through
 * SetFiltersHost. Until one is set, the lookup returns null, reset does nothing and refresh
 * completes at once.
 */
using Morph.Filters;
using System.Threading.Tasks;

#nullable disable
namespace Views
{

  internal sealed class FiltersPanelHost : FilterPanelControl
  {
    private AnalysisWorkspace filtersHost;

    public AnalysisWorkspace GetFiltersHost() => this.filtersHost;
    public void SetFiltersHost(AnalysisWorkspace value) => filtersHost = value;

    protected override FiltersPanel GetFiltersPanel() => this.GetFiltersHost()?._filtersEditor.GetFiltersPanel();

    protected override void ResetFilterState() => this.GetFiltersHost()?.ToggleBottomPanel();

    protected override async Task RefreshAsync()
    {
      await (this.GetFiltersHost()?.AddFiltersAsync() ?? Task.CompletedTask);
    }
  }
}
