using System;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common;

/// <summary>
/// Represents the base class for facet column controls.
/// </summary>
internal abstract class FacetColumnControl : UserControl
{
    /// <summary>
    /// Derived controls store the view here through BindAsync or SetFacetView; GetFacetView returns
    /// whatever was last stored.
    /// </summary>
    private FacetViewBase facetView = null;
    private FacetPresentationInfo? facetPresentationInfo = null;
    private DatasetFacetService? facetService = null;
    private readonly bool enabled;

    /// <summary>
    /// The events are private, so outside code subscribes only through the Add/Remove pairs below,
    /// and subclasses raise them only through the protected On* methods.
    /// </summary>
    private event EventHandler? ValueChanged;
    private event EventHandler? SelectionChanged;
    private event EventHandler? Refreshed;
    private event EventHandler? Collapsed;
    private event EventHandler? Expanded;
    private event EventHandler? Saved;

    /// <summary>
    /// Derived facet controls must supply the filter and selection behaviour; this base class only
    /// stores binding state and relays events.
    /// </summary>
    public abstract void Apply();
    public abstract void Refresh();
    public abstract bool CanApply();
    public abstract bool IsFiltered();
    public abstract bool HasSelection();

    /// <summary>
    /// Plain accessors with no validation. The presentation info and dataset service may be null,
    /// so callers must check.
    /// </summary>
    public FacetViewBase GetFacetView() => this.facetView;
    protected void SetFacetView(FacetViewBase value) => this.facetView = value;
    public FacetPresentationInfo? GetPresentationInfo() => this.facetPresentationInfo;
    protected void SetPresentationInfo(FacetPresentationInfo? value) => this.facetPresentationInfo = value;
    public DatasetFacetService? GetDatasetService() => this.facetService;
    public void SetDatasetService(DatasetFacetService? value) => this.facetService = value;

    /// <summary>
    /// Gets the name of the column.
    /// </summary>
    public string ColumnName { get; private set; } = string.Empty;

    private MetaColumn? metaColumn = null;
    /// <summary>
    /// Gets the meta column.
    /// </summary>
    /// <returns></returns>
    public virtual MetaColumn? GetMetaColumn() => this.metaColumn;
    /// <summary>
    /// Sets the meta column.
    /// </summary>
    /// <param name="value"></param>
    public virtual void SetMetaColumn(MetaColumn? value) => this.metaColumn = value;

    /// <summary>
    /// Binds the control to a column.
    /// </summary>
    /// <param name="columnName">Name of the column.</param>
    /// <param name="columnIndex">Index of the column.</param>
    /// <param name="metaColumn">The meta column.</param>
    /// <param name="facetView">The facet view.</param>
    /// <param name="facetPresentationInfo">The facet presentation info.</param>
    /// <param name="facetService">The facet service.</param>
    public virtual async Task BindAsync(string columnName, int columnIndex, 
        MetaColumn? metaColumn, 
        FacetViewBase facetView, 
        FacetPresentationInfo? facetPresentationInfo, 
        DatasetFacetService? facetService)
    {
        // The column name is stored before the virtual setters run, so an override of
        // SetMetaColumn can already read ColumnName.
        this.ColumnName = columnName;
        // This goes through the virtual setter, so an override takes part in binding.
        this.SetMetaColumn(metaColumn);
        this.SetDatasetService(facetService);
        this.SetFacetView(facetView);
        this.SetPresentationInfo(facetPresentationInfo);
        // The base method finishes synchronously. A caller's await only yields if an override adds
        // real asynchronous work.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Called when the control is activated.
    /// </summary>
    public virtual void OnActivated()
    {

    }

    /// <summary>
    /// Determines whether this instance is enabled.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
    /// </returns>
    public new virtual bool IsEnabled() => enabled;

    /// <summary>
    /// This does nothing by default. Override it to pause or release work when the control stops
    /// being the active one.
    /// </summary>
    public virtual void OnDeactivated()
    {

    }

    /// <summary>
    /// Gets the default facet presentation info.
    /// </summary>
    /// <returns></returns>
    public virtual FacetPresentationInfo? GetDefaultPresentationInfo()
    {
        // Null means the control has no default presentation; overrides supply one.
        return null;
    }

    /// <summary>
    /// Sets the default facet presentation information.
    /// </summary>
    /// <param name="info">The information.</param>
    public virtual void SetDefaultPresentationInfo(FacetPresentationInfo? info)
    {

    }

    /// <summary>
    /// Copies the values the facet has selected to the clipboard, one a line.
    /// </summary>
    public virtual void CopySelectedCells()
    {
        Cell[]? cells = GetFacetView() switch
        {
            BasicFacetView basic => basic.GetAllSelectedCells(),
            ProfilerFacetView profiler => profiler.GetAllSelectedCells(),
            _ => null,
        };
        if (cells != null && cells.Length > 0)
        {
            Clipboard.SetText(string.Join(Environment.NewLine, cells.Select(c => c.ToString())));
        }
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    /// <returns></returns>
    public virtual string GetTitle() => string.Empty;

    /// <summary>
    /// Handlers are combined as multicast delegates. Adding the same handler twice makes it run
    /// twice. Removing a handler that was never added changes nothing.
    /// </summary>
    public void AddValueChangedHandler(EventHandler handler) => ValueChanged += handler;
    public void RemoveValueChangedHandler(EventHandler handler) => ValueChanged -= handler;
    public void AddSelectionChangedHandler(EventHandler handler) => SelectionChanged += handler;
    public void RemoveSelectionChangedHandler(EventHandler handler) => SelectionChanged -= handler;
    public void AddRefreshedHandler(EventHandler handler) => Refreshed += handler;
    public void RemoveRefreshedHandler(EventHandler handler) => Refreshed -= handler;
    public void AddCollapsedHandler(EventHandler handler) => Collapsed += handler;
    public void RemoveCollapsedHandler(EventHandler handler) => Collapsed -= handler;
    public void AddExpandedHandler(EventHandler handler) => Expanded += handler;
    public void RemoveExpandedHandler(EventHandler handler) => Expanded -= handler;
    public void AddSavedHandler(EventHandler handler) => Saved += handler;
    public void RemoveSavedHandler(EventHandler handler) => Saved -= handler;

    /// <summary>
    /// With no subscribers the null-conditional call does nothing. The sender is always this
    /// control.
    /// </summary>
    protected virtual void OnValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);
    protected virtual void OnSelectionChanged(EventArgs e) => SelectionChanged?.Invoke(this, e);
    protected virtual void OnRefreshed(EventArgs e) => Refreshed?.Invoke(this, e);
    protected virtual void OnCollapsed(EventArgs e) => Collapsed?.Invoke(this, e);
    protected virtual void OnExpanded(EventArgs e) => Expanded?.Invoke(this, e);
    protected virtual void OnSaved(EventArgs e) => Saved?.Invoke(this, e);

    /// <summary>
    /// The raisers the facet editors call under the names of the older facet base. A change of the facet's own
    /// definition (its thresholds, its pattern, its periods) is a change of the filter's properties, which the
    /// host keeps (Collapsed); the clear-selection button of an editor's banner asks the host to reset the
    /// filter (Refreshed).
    /// </summary>
    protected void OnFacetChanged(EventArgs e) => OnCollapsed(e);
    protected void PatternChanged(EventArgs e) => OnCollapsed(e);
    protected void OnMaxValuesChanged(EventArgs e) => OnCollapsed(e);
    protected void OnClearSelectionButtonClick(EventArgs e) => OnRefreshed(e);
}
