using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.Dependencies;
using Views;
using CS = Morph.CSContracts;

/// <summary>
/// Represents the base class for dependency pages.
/// </summary>
internal abstract class DependencyEditorBase : UserControl {

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="DependencyEditorBase"/> class.
    /// </summary>
    public DependencyEditorBase() {
        // Content.
        _grid = new Grid();
        // Row 0 sizes to the toolbar, and row 1 takes the remaining space for the dependency list
        // control.
        _grid.AddGridRows(GridLength.Auto, new GridLength(1.0, GridUnitType.Star));
        Content = _grid;

        // Toolbar.
        var toolbar = new ToggleGroup();
        toolbar.SetOrientation(Orientation.Horizontal);
        toolbar.Margin = new Thickness(10.0, 10.0, 0.0, 0.0);
        toolbar.ButtonTemplateKey = ResourceStrings.ResolveString(548539475);
        _toolbar = toolbar;
        WpfUtil.AddToGrid(_toolbar, _grid, 0, 0, 1, 1);

        // Loading waits for Loaded rather than running in the constructor, so a subclass is fully
        // constructed before its virtual Load*Dependencies overrides run.
        Loaded += OnDependencyPageLoaded;
    }

    #endregion Constructors

    #region Fields (11)

    /// <summary>
    /// The grid.
    /// </summary>
    private readonly Grid _grid;
    /// <summary>
    /// The toolbar.
    /// </summary>
    private readonly ToggleGroup _toolbar;
    /// <summary>
    /// The dependency list control.
    /// </summary>
    private ContentHostControl? _list;
    /// <summary>
    /// The call dependencies.
    /// </summary>
    private List<NamedItemList>? _callItemList;
    /// <summary>
    /// The connector dependencies.
    /// </summary>
    private List<NamedItemList>? _connectorItemList;
    /// <summary>
    /// The path dependencies.
    /// </summary>
    private List<NamedItemList>? _pathItemList;
    /// <summary>
    /// The program dependencies.
    /// </summary>
    private List<NamedItemList>? _programItemList;
    /// <summary>
    /// The group dependencies.
    /// </summary>
    private List<NamedItemList>? _groupItemList;
    /// <summary>
    /// The table dependencies.
    /// </summary>
    private List<NamedItemList>? _tableItemList;
    /// <summary>
    /// The brush for toolbar items with dependencies.
    /// </summary>
    private static readonly Brush _filledBrush;
    /// <summary>
    /// The brush for toolbar items without dependencies.
    /// </summary>
    private static readonly Brush _emptyBrush;
    /// <summary>
    /// The current dependency types.
    /// </summary>
    private static Dictionary<string, CS.DependencyType> _currentDependencyType;

    #endregion Fields

    #region Abstract Methods (1)

    /// <summary>
    /// Gets the key under which the current dependency type is stored.
    /// </summary>
    protected abstract string GetDependencyKey();

    #endregion Abstract Methods

    #region Private Methods (10)

    private void OnDependencyPageLoaded(object? o, RoutedEventArgs e) {
        // The lists must be filled before the current type is chosen, because the choice depends
        // on which lists have items.
        RepositoryProgressController.LoadRepository(() => {
            LoadDependencies();
            SetCurrentDependencyType();
        }, false, null);
    }

    private void OnDependencyTypeChanged(object? o, EventArgs e) {
        RefreshDependencyListControl();
        // The chosen type is stored in a static dictionary under this page's key, so every page
        // with the same key opens on the last chosen type.
        if (GetDependencyCache().ContainsKey(GetDependencyKey()))
            GetDependencyCache()[GetDependencyKey()] = GetCurrentDependencyType();
        else
            GetDependencyCache().Add(GetDependencyKey(), GetCurrentDependencyType());
    }

    /// <summary>
    /// Sets the toolbar item foreground.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="itemList">The item list.</param>
    private void SetToolbarItemBackground(CS.DependencyType type, List<NamedItemList>? itemList) {
        // Toolbar buttons are tagged by dependency type, so the tag finds the button. The empty
        // brush marks types with nothing to show.
        _toolbar.SetForegroundByTag(type, IsListEmpty(itemList) ? GetEmptyBrush() : GetFilledBrush());
    }

    /// <summary>
    /// Determines whether the list is empty or holds only empty items.
    /// </summary>
    private bool IsListEmpty(List<NamedItemList>? itemList) {
        // A list counts as empty when it is null, has no entries, or all of its entries hold null
        // or empty item lists. For example, two named lists with zero items each is empty.
        if (!CollectionUtil.IsListNullOrEmpty(itemList))
            return itemList!.All(item => CollectionUtil.IsListNullOrEmpty(item.Items()));
        return true;
    }

    private CS.DependencyType GetCurrentDependencyType() {
        // The cast relies on every toolbar tag being a dependency type, as FillTypes adds them.
        return (CS.DependencyType)_toolbar.GetSelectedTag();
    }

    private void SetCurrentDependencyTypeInternal(CS.DependencyType type) {
        _toolbar.SelectByTag(type);
    }

    private void SetCurrentDependencyType() {
        // A cached type is restored only when its list has items, because HasItemsForType returns
        // true for an empty list.
        if (GetDependencyCache().ContainsKey(GetDependencyKey()) && !HasItemsForType(GetDependencyCache()[GetDependencyKey()])) {
            SetCurrentDependencyTypeInternal(GetDependencyCache()[GetDependencyKey()]);
            return;
        }
        // Otherwise the first type with items is selected, in the order Table, Group, Call,
        // Connector, Path, Program. If no list has items, the first button is selected.
        var depType = FindFirstEmptyType();
        if (depType != null) {
            SetCurrentDependencyTypeInternal(depType.Value);
            return;
        }
        _toolbar.SelectedIndex = 0;
    }

    private void RefreshDependencyListControl() {
        // The previous control is removed before a new one is built, so row 1 holds only one list
        // control.
        if (_list != null)
            _grid.Children.Remove(_list);
        switch (GetCurrentDependencyType()) {
            case CS.DependencyType.Call:
                _list = new CallDependencyListControl();
                break;
            case CS.DependencyType.Connector:
                _list = new ConnectorDependencyListControl();
                break;
            case CS.DependencyType.Path:
                _list = new PathDependencyListControl();
                break;
            case CS.DependencyType.Program:
                _list = new ProgramDependencyListControl();
                break;
            case CS.DependencyType.Group:
                _list = new GroupDependencyListControl();
                break;
            case CS.DependencyType.Table:
                _list = new TableDependencyListControl();
                break;
        }
        if (_list != null) {
            _list.SetStatusText(GetDependencyKey());
            WpfUtil.AddToGrid(_list, _grid, 0, 1, 1, 1);

            // Shows the list already loaded for the type; nothing is reloaded here.
            RefreshListAndBackground();
        }
    }

    private void RefreshListAndBackground() {
        // Sets the used list on the list control.
        if (_list != null) {
            List<NamedItemList>? usedList = null;
            switch (GetCurrentDependencyType()) {
                case CS.DependencyType.Call:
                    usedList = _callItemList;
                    break;
                case CS.DependencyType.Connector:
                    usedList = _connectorItemList;
                    break;
                case CS.DependencyType.Path:
                    usedList = _pathItemList;
                    break;
                case CS.DependencyType.Program:
                    usedList = _programItemList;
                    break;
                case CS.DependencyType.Group:
                    usedList = _groupItemList;
                    break;
                case CS.DependencyType.Table:
                    usedList = _tableItemList;
                    break;
            }
            // A type without a loaded list passes null on to the control.
            _list?.ShowDependencyGroups(usedList);
        }
    }

    private static Brush GetFilledBrush() {
        return _filledBrush;
    }

    private static Brush GetEmptyBrush() {
        return _emptyBrush;
    }

    private static void SetDependencyCache(Dictionary<string, CS.DependencyType> value) {
        _currentDependencyType = value;
    }

    #endregion Private Methods

    #region Protected Methods (3)

    /// <summary>
    /// Fills the toolbar with the specified dependency types.
    /// </summary>
    protected void FillTypes(CS.DependencyType[] typeArray) {
        // The handler is detached while the buttons are rebuilt, so clearing and adding them
        // neither refreshes the list nor writes the cache. It is reattached at the end.
        _toolbar.SelectionChanged -= OnDependencyTypeChanged;
        _toolbar.ClearButtons();
        foreach (var t in typeArray) {
            // The dependency type is the button's tag; selection, the cast in
            // GetCurrentDependencyType and the foreground lookup all rely on it.
            _toolbar.AddButton(
                LocalizedEnumUtil.GetEnumDescription(t),
                null, default, default,
                t);
        }
        _toolbar.SelectionChanged += OnDependencyTypeChanged;
    }

    /// <summary>
    /// Determines whether the list of the specified type is empty.
    /// </summary>
    protected bool HasItemsForType(CS.DependencyType type) {
        // Returns true when the type's list is empty, and false for a type outside these six.
        switch (type) {
            case CS.DependencyType.Table:
                return IsListEmpty(_tableItemList);
            case CS.DependencyType.Group:
                return IsListEmpty(_groupItemList);
            case CS.DependencyType.Call:
                return IsListEmpty(_callItemList);
            case CS.DependencyType.Connector:
                return IsListEmpty(_connectorItemList);
            case CS.DependencyType.Path:
                return IsListEmpty(_pathItemList);
            case CS.DependencyType.Program:
                return IsListEmpty(_programItemList);
            default:
                return false;
        }
    }

    /// <summary>
    /// Gets the first dependency type whose list is not empty.
    /// </summary>
    protected CS.DependencyType? FindFirstEmptyType() {
        // Returns the first type whose list has items, checked in this fixed order, or null when
        // every list is empty.
        if (!IsListEmpty(_tableItemList))
            return CS.DependencyType.Table;
        if (!IsListEmpty(_groupItemList))
            return CS.DependencyType.Group;
        if (!IsListEmpty(_callItemList))
            return CS.DependencyType.Call;
        if (!IsListEmpty(_connectorItemList))
            return CS.DependencyType.Connector;
        if (!IsListEmpty(_pathItemList))
            return CS.DependencyType.Path;
        if (!IsListEmpty(_programItemList))
            return CS.DependencyType.Program;
        return null;
    }

    #endregion Protected Methods

    #region Public Methods (2)

    /// <summary>
    /// LoadDependencies under the name the table overview calls.
    /// </summary>
    public void RefreshList() => LoadDependencies();

    /// <summary>
    /// Refreshes the dependent actions.
    /// </summary>
    public void LoadDependencies() {
        try {
            // Parameters are evaluated in the work area's module before any list is loaded.
            Morph.Engine.Parameters.EvaluateInModule(Morph.Global.WorkArea.Module);

            _callItemList = LoadCallDependencies();
            _connectorItemList = LoadConnectorDependencies();
            _pathItemList = LoadPathDependencies();
            _programItemList = LoadProgramDependencies();
            _groupItemList = LoadGroupDependencies();
            _tableItemList = LoadTableDependencies();

            // Toolbar colours are set only after all six lists have been loaded.
            SetToolbarItemBackground(CS.DependencyType.Call, _callItemList);
            SetToolbarItemBackground(CS.DependencyType.Connector, _connectorItemList);
            SetToolbarItemBackground(CS.DependencyType.Path, _pathItemList);
            SetToolbarItemBackground(CS.DependencyType.Program, _programItemList);
            SetToolbarItemBackground(CS.DependencyType.Group, _groupItemList);
            SetToolbarItemBackground(CS.DependencyType.Table, _tableItemList);

            // Does nothing until a list control exists; the first control is built when a type
            // becomes selected.
            RefreshListAndBackground();
        } catch (Exception ex) {
            // A failure is reported through the global handler. Lists assigned before the failure
            // keep their new values, and the rest keep their old ones.
            Morph.Global.HandleException(ex, ResourceStrings.ResolveString(548429366), null);
        }
    }

    /// <summary>
    /// Gets the current dependency types.
    /// </summary>
    public static Dictionary<string, CS.DependencyType> GetDependencyCache() {
        // This dictionary is static: all pages share it, keyed by GetDependencyKey.
        return _currentDependencyType;
    }

    #endregion Public Methods

    #region Virtual Methods (6)

    /// <summary>
    /// Gets the call item list.
    /// </summary>
    protected virtual List<NamedItemList>? LoadCallDependencies() { return null; }
    /// <summary>
    /// Gets the path item list.
    /// </summary>
    protected virtual List<NamedItemList>? LoadPathDependencies() { return null; }
    /// <summary>
    /// Gets the connector item list.
    /// </summary>
    protected virtual List<NamedItemList>? LoadConnectorDependencies() { return null; }
    /// <summary>
    /// Gets the program item list.
    /// </summary>
    protected virtual List<NamedItemList>? LoadProgramDependencies() { return null; }
    /// <summary>
    /// Gets the group item list.
    /// </summary>
    protected virtual List<NamedItemList>? LoadGroupDependencies() { return null; }
    /// <summary>
    /// Gets the table item list.
    /// </summary>
    protected virtual List<NamedItemList>? LoadTableDependencies() { return null; }
   #endregion Virtual Methods
}
