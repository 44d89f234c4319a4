/*
 * Holds the options for picking a catalog result: search text, owner window, a show-all flag and a
 * filter on the result type. The static factories differ only in the filter they install, and none
 * of them touches the show-all flag, which stays true.
 */
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;

/// <summary>
/// Options for picking a catalog result: search text, owner window and a filter on the result type.
/// </summary>
internal sealed class ResultPicker {
    private Window _window;
    private string _searchText = string.Empty;
    private bool _showAll = true;
    /// <summary>
    /// Starts as a filter that accepts every result type, so a picker made with new has no
    /// restriction.
    /// </summary>
    private ResultFilter _filter = _ => true;

    public string GetSearchText() {
        return _searchText;
    }

    public void SetSearchText(string searchText) {
        _searchText = searchText;
    }

    public bool GetShowAll() {
        return _showAll;
    }

    public void SetShowAll(bool showAll) {
        _showAll = showAll;
    }

    public ResultFilter GetFilter() {
        return _filter;
    }

    public void SetFilter(ResultFilter filter) {
        _filter = filter;
    }

    public Window GetWindow() {
        return _window;
    }

    public void SetWindow(Window window) {
        _window = window;
    }

    /// <summary>
    /// Installs the same accept-all filter that the field already holds.
    /// </summary>
    public static ResultPicker CreateWithDefaultFilter(string searchText, Window window) {
        ResultPicker picker = new();
        picker.SetWindow(window);
        picker.SetSearchText(searchText);
        picker.SetFilter(_ => true);
        return picker;
    }

    public static ResultPicker CreateForMetric(string searchText, Window window) {
        ResultPicker picker = new();
        picker.SetWindow(window);
        picker.SetFilter(CatalogResultBase.IsMetric);
        picker.SetSearchText(searchText);
        return picker;
    }

    /// <summary>
    /// The setters are independent, so the order in which the filter and the search text are set
    /// here has no effect.
    /// </summary>
    public static ResultPicker CreateWithFilter(string searchText, Window window, ResultFilter filter) {
        ResultPicker picker = new();
        picker.SetWindow(window);
        picker.SetFilter(filter);
        picker.SetSearchText(searchText);
        return picker;
    }

    public static ResultPicker CreateForTypeFilter(string searchText, Window window) {
        ResultPicker picker = new();
        picker.SetWindow(window);
        picker.SetFilter(CatalogResultBase.IsFile);
        picker.SetSearchText(searchText);
        return picker;
    }

    /// <summary>
    /// Any method that takes a CatalogResultType and returns bool, such as
    /// CatalogResultBase.IsMetric, can be passed as a filter.
    /// </summary>
    public delegate bool ResultFilter(CatalogResultType type);
}
