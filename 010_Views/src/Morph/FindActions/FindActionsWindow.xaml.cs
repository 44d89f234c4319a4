/*
 * A search window finds actions in the current module or in every module of the project and lists
 * the matches grouped by module. Quick mode builds the search from the selected quick-filter tab.
 * Advanced mode uses the conditions edited in conditionBuilder. The constructor, the mode switch,
 * the filter tabs, the module checkbox and several menu commands all end in Find, which fills
 * _results, binds the module list and then binds the actions of the selected module.
 * SetAvailabilityOfControls runs again after most changes to keep buttons in step with the mode,
 * the conditions and the selection. The conditions row height and the modules column width are
 * kept in two string fields, because quick mode and single-module results override them, and they
 * are written to configuration on close.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Util;
using Morph.Engine;
using Editors;

namespace Morph.FindActions
{
  internal partial class FindActionsWindow
  {
    private const string MsgNoConditions = "Please specify search conditions and click the Find Actions button to perform the search.";
    private const string MsgNoMatching = "No actions matching the specified search criteria have been found:\r\n{0}";

    #region Private variables

    /// <summary>
    /// Only seeds conditionBuilder in the constructor; Find and the quick filters work with
    /// conditionBuilder.Conditions, which SetConditions may later replace with another collection.
    /// </summary>
    public ActionSearchConditionCollection Conditions { get; set; } = new ActionSearchConditionCollection();
    /// <summary>
    /// Holds one group for each module that had at least one match; Find clears and refills it, and
    /// it is bound as lstModules.ItemsSource.
    /// </summary>
    private readonly List<ModuleActionGroup> _results = new List<ModuleActionGroup>();
    /// <summary>
    /// Remembered sizes in configuration string form; the live grid values are overridden while
    /// quick mode (Auto row) or single-module results (zero-width column) are active.
    /// </summary>
    private string _savedConditionsAreaHeight = string.Empty;
    private string _savedModulesAreaWidth = string.Empty;

    #endregion Private variables

    #region Constructors

    /// <summary>
    /// Creates an instance of FindActionsWindow.
    /// </summary>
    /// <param name="columnName">
    /// If not null, a search condition for the actions that create or use a column of this
    /// name will be added to the form.
    /// </param>
    public FindActionsWindow(string columnName)
    {
      // Must come first, since every named control used below is created here.
      InitializeComponent();

      // Columns are set up before ReadSettings hands lvwItems to the stored column layout reader.
      InitializeListView();
      ReadSettings();

      conditionBuilder.SetConditions(Conditions);
      conditionBuilder.ConditionContextMenu = (ContextMenu)FindResource("priorityContextMenu");
      conditionBuilder.ContextMenu = (ContextMenu)FindResource("conditionsContextMenu");
      // Setting the tab here does not search, because the SelectedIndexChanged handler checks
      // IsLoaded, which is still false in the constructor; the first search is started explicitly
      // below.
      tsQuickFilters.SelectedIndex = 0;

      // A column name forces advanced mode with a single creates-or-uses-column condition. An
      // advanced mode restored from settings starts with no conditions, so it shows the prompt
      // instead of searching. Quick mode runs the first filter tab.
      if (!string.IsNullOrEmpty(columnName))
      {
        AdvancedMode = true;
        conditionBuilder.AddCondition(new ActionSearchConditionCreatesUsesColumn(columnName));
        Find();
      }
      else if (AdvancedMode)
      {
        ShowMessage(MsgNoConditions);
      }
      else
        FindQuick();

      // Runs after the mode is settled so that visibility, enabled state and row sizes match it.
      SetAvailabilityOfControls();
      SetLayout();
      SetSelectedButtonText();
    }

    #endregion Constructors

    #region Events handlers

    protected override void OnClosed(EventArgs e)
    {
      // Saved before the base close logic, while the controls still hold their values.
      SaveSettings();
      base.OnClosed(e);
    }

    private void window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Keeps at least 200 pixels of height for the results; for example, a 600-pixel-high window
      // caps the conditions row at 400, and a row that is currently 450 is shrunk to 400.
      double conditionsMax = e.NewSize.Height - 200;

      rowConditions.MaxHeight = conditionsMax;
      if (rowConditions.ActualHeight > conditionsMax)
        rowConditions.Height = new GridLength(conditionsMax);
      
      // The widest the modules column can be while the list keeps its minimum width after the
      // splitter and both margins.
      var modulesMax = e.NewSize.Width - colSplitterModules.ActualWidth - colList.MinWidth - bdrItems.Margin.Right - lstModules.Margin.Left;

      colModules.MaxWidth = modulesMax;
      // The explicit width is forced down only when the window has become narrower than modules,
      // splitter and list minimum together.
      if (e.NewSize.Width < colModules.ActualWidth + colSplitterModules.ActualWidth + colList.MinWidth)
        colModules.Width = new GridLength(modulesMax);
    }

    // Sets up availability of controls.
    private void SetAvailabilityOfControls()
    {
      // Visibility of controls
      WpfUtil.SetVisibility(AdvancedMode, gridAdvanced, btnFind);
      WpfUtil.SetVisibility(!AdvancedMode, bdrQuickFilters);

      // Availability of controls
      WpfUtil.EnableControls(AdvancedMode, splitterConditions);
      // Builder buttons are checked only in advanced mode, because quick mode hides them.
      if (AdvancedMode)
      {
        WpfUtil.EnableControls(conditionBuilder.CanNegate, btnNegate);
        WpfUtil.EnableControls(conditionBuilder.CanRemove, btnRemove);
        WpfUtil.EnableControls(conditionBuilder.CanRemoveAll, btnRemoveAll);
        WpfUtil.EnableControls(RecentSearchesManager.Instance.HasItems, btnRecent);
        WpfUtil.EnableControls(CanFind, btnFind);
      }

      // Navigation needs exactly one selected item.
      WpfUtil.EnableControls(lvwItems.SelectedItem != null && lvwItems.SelectedItems.Count == 1, btnNavigate);
      WpfUtil.EnableControls(!CollectionUtil.IsListNullOrEmpty(SelectedActions), btnSelected);
      WpfUtil.EnableControls(CanDisable, mnuDisable);
      WpfUtil.EnableControls(CanEnable, mnuEnable);
      WpfUtil.EnableControls(Global.WorkArea.CanRemoveAnnotations(SelectedActions), mnuRemoveAnnotation);
      // Hidden when no project is open or it has one module; InAllModules still keeps its value
      // and Find still uses it.
      WpfUtil.SetVisibility(ProjectHasMultipleModules, chkAllModules);
    }

    // Sets up the layout of the window
    private void SetLayout()
    {
      // Quick mode remembers the user's height, then lets the row size to the quick-filter strip
      // (Auto) with no minimum.
      if (!AdvancedMode)
      {
        _savedConditionsAreaHeight = ConditionsAreaHeight;
        rowConditions.Height = GridLength.Auto;
        rowConditions.MinHeight = 0;
      }
      else
      {
        // Advanced mode restores the remembered height and gives the condition editor at least 100
        // pixels.
        ConditionsAreaHeight = _savedConditionsAreaHeight;
        rowConditions.MinHeight = 100;
      }

      // The splitter is collapsed to zero height in quick mode.
      splitterConditions.Height = AdvancedMode ? 5 : 0;
    }

    /// <summary>
    /// Brings the window up and, given a column name, replaces every condition with a single
    /// creates-or-uses-column condition, switching to advanced mode first if needed; without a name
    /// it only shows the window.
    /// </summary>
    public void ShowAndFind(string columnName)
    {
      Show();

      if (!string.IsNullOrEmpty(columnName))
      {
        conditionBuilder.Clear();
        conditionBuilder.AddCondition(new ActionSearchConditionCreatesUsesColumn(columnName));
        if (!AdvancedMode)
        {
          AdvancedMode = true;
          SetAvailabilityOfControls();
          SetLayout();
        }
        Find();
      }
    }

    // Adds a condition of the specified type to the search definition list.
    private void AddCondition(Type type)
    {
      // Conditions are created by the simple name of the template's type.
      var cond = ActionSearchConditionBase.Create(type.Name);
      conditionBuilder.AddCondition(cond);
    }

    private void splitterConditions_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      // Records the user's chosen height so a later mode switch or close can restore or save it.
      _savedConditionsAreaHeight = ConditionsAreaHeight;
    }

    private void splitterModules_DragCompleted(object sender, DragCompletedEventArgs e)
    {
      _savedModulesAreaWidth = ModulesAreaWidth;
    }

    private void rsMode_SelectionChanged(object sender, StringEventArgs e)
    {
      SetAvailabilityOfControls();
      SetLayout();

      // The builder still holds the last quick-filter conditions loaded by FindQuick, so advanced
      // mode starts from them; Find does nothing if the list is empty.
      if (AdvancedMode)
        Find();
      else
        FindQuick();
    }

    private void tsQuickFilters_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Skips the change made in the constructor, before the window is loaded.
      if (IsLoaded)
        FindQuick();
    }

    private void mnuAdd_Click(object sender, RoutedEventArgs e)
    {
      // The cast expects Tag to hold a ConditionTemplate; any other value throws
      // InvalidCastException.
      var info = (ConditionTemplate)((MenuItem)sender).Tag;

      AddCondition(info.Type);
    }

    private void conditionBuilder_SelectionChanged(object sender, EventArgs e)
    {
      SetAvailabilityOfControls();
    }

    private void conditionBuilder_ModelChanged(object sender, EventArgs e)
    {
      SetAvailabilityOfControls();
    }

    private void btnAdd_MenuOpening(object sender, CancelEventArgs e)
    {
      // The menu is rebuilt each time it opens, so the enabled items follow the current
      // conditions.
      InitializeAddMenu(btnAdd.DropDownMenu.Items);
    }

    private void mnuAdd_SubmenuOpened(object sender, RoutedEventArgs e)
    {
      var menu = (MenuItem)sender;
      InitializeAddMenu(menu.Items);
    }

    private void mnuNegate_Click(object sender, RoutedEventArgs e)
    {
      conditionBuilder.Negate();
    }

    private void mnuRemove_Click(object sender, RoutedEventArgs e)
    {
      conditionBuilder.Remove();
    }

    private void btnRecent_Click(object sender, RoutedEventArgs e)
    {
      SelectRecentSearch();
    }

    private void btnNegate_Click(object sender, RoutedEventArgs e)
    {
      conditionBuilder.Negate();
    }

    private void btnRemove_Click(object sender, RoutedEventArgs e)
    {
      conditionBuilder.Remove();
    }

    private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
    {
      conditionBuilder.RemoveAll();
    }

    private void mnuRemoveAll_Click(object sender, RoutedEventArgs e)
    {
      conditionBuilder.RemoveAll();
    }

    private void lnkSelectAll_Click(object sender, RoutedEventArgs e)
    {
      SelectAll();
    }

    private void lnkUnselectAll_Click(object sender, RoutedEventArgs e)
    {
      UnselectAll();
    }

    private void mnuEnable_Click(object sender, RoutedEventArgs e)
    {
      // The first list passed is disabled and the second is enabled; only actions that are
      // currently disabled are passed for enabling. Find then runs again to refresh the results
      // and control state.
      Global.WorkArea.DisableEnableActions(null, SelectedActions.Where(d => d.IsDisabled).ToList(), false);
      Find();
    }

    private void mnuDisable_Click(object sender, RoutedEventArgs e)
    {
      // Passes only the selected actions that are still enabled, then searches again to refresh
      // the list.
      Global.WorkArea.DisableEnableActions(SelectedActions.Where(d => !d.IsDisabled).ToList(), null, false);
      Find();
    }

    private void mnuRemoveAnnotation_Click(object sender, RoutedEventArgs e)
    {
      Global.WorkArea.RemoveAnnotations(SelectedActions);
      // Searches again so the list reflects the removed annotations.
      Find();
    }

    private void mnuApplyColorTag_Click(object sender, RoutedEventArgs e)
    {
    }
    private void mnuRemoveColorTag_Click(object sender, RoutedEventArgs e)
    {
    }

    private void chkAllModules_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
      // Ignores changes made during construction, when ReadSettings sets the checkbox before the
      // window is loaded.
      if (IsLoaded)
        Find();
    }

    private void btnFind_Click(object sender, RoutedEventArgs e)
    {
      Find();
    }

    private void btnNavigate_Click(object sender, RoutedEventArgs e)
    {
      Navigate();
    }

    private void lstModules_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ShowActionsInSelectedModule();
    }

    private void lvwItems_SelectionChanged()
    {
      SetSelectedButtonText();
      SetAvailabilityOfControls();
    }

    private void lvwItems_ItemDoubleClick(int index)
    {
      Navigate();
    }

    private void lvwItems_KeyDown(object sender, KeyEventArgs e)
    {
      // Return acts like a double-click on the selected item.
      if (e.Key == Key.Return)
        Navigate();
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    #endregion Events handlers

    #region Private methods

    // Constructs a list of search conditions for the selected quick filter, if any.
    private ActionSearchConditionCollection GetQuickFilterConditions()
    {
      var list = new ActionSearchConditionCollection();

      // The case number is the tab index. Any other index, such as -1 when no tab is selected,
      // gives an empty list, so CanFind is false and Find returns without searching.
      switch (tsQuickFilters.SelectedIndex)
      {
        case 0:
          list.Add(new ActionSearchConditionCreatedModified(CreatedModifiedMode.ModifiedToday));
          break;
        case 1:
          list.Add(new ActionSearchConditionCreatedModified(CreatedModifiedMode.ModifiedThisWeek));
          break;
        case 2:
          list.Add(new ActionSearchConditionCategory("Houskeeping"));
          break;
        case 3:
          list.Add(new ActionSearchConditionCategory("Transformation"));
          break;
        case 4:
          list.Add(new ActionSearchConditionCategory("Error Correction", "CATEGORY_PLACEHOLDER_1"));
          break;
        case 5:
          list.Add(new ActionSearchConditionCategory("Matching", "CATEGORY_PLACEHOLDER_2"));
          break;
        case 6:
          list.Add(new ActionSearchConditionIsDisabled());
          break;
        case 7:
          list.Add(new ActionSearchConditionIsOfType("Comment"));
          break;
        default:
          break;
      }

      return list;
    }

    // Shows the specified message instead of the list view
    private void ShowMessage(string msg)
    {
      // The results grid and the selection links are hidden together, so the message takes the
      // whole area.
      WpfUtil.SetVisibility(false, grdItems, pnlSelect);
      WpfUtil.SetVisibility(true, bdrMessage);
      tbMessage.Text = msg;
    }

    // Shows the list view instead of the message
    private void HideMessage()
    {
      WpfUtil.SetVisibility(true, grdItems, pnlSelect);
      WpfUtil.SetVisibility(false, bdrMessage);
    }

    // Check all items in the list view.
    private void SelectAll()
    {
      lvwItems.SelectAll();
      // The selection is refreshed after a bulk change, and the button caption is recounted.
      lvwItems.RefreshSelection();

      SetSelectedButtonText();
    }

    // Uncheck all items in the list view.
    private void UnselectAll()
    {
      lvwItems.UnselectAll();
      lvwItems.RefreshSelection();
      SetSelectedButtonText();
    }

    // Sets the text of the Selected button according to the number of selected items.
    private void SetSelectedButtonText()
    {
      // For example, 3 selected items give "(3) Selected" and none gives "Selected".
      btnSelected.Text = (lvwItems.SelectedItems.Count > 0
        ? $"({lvwItems.SelectedItems.Count}) " : string.Empty) + "Selected";
    }

    // Initializes add menu items.
    private void InitializeAddMenu(ItemCollection items)
    {
      // Clears and rebuilds the menu from the registry each time, in its sorted order.
      items.Clear();

      foreach (var info in ConditionTemplateRegistry.SortedConditionTypes)
      {
        var title = info.Name;
        // Unary templates get an ellipsis and stay enabled. Every other type is disabled once the
        // builder already holds a condition of that type, so this menu adds it at most once.
        if (info.IsUnary)
          title += "...";

        var item = ControlFactory.CreateMenuItem(title, mnuAdd_Click, info, null);
        items.Add(item);
        WpfUtil.EnableControls(info.IsUnary || !conditionBuilder.HasConditionOfType(info.Type), item);
      }
    }

    // Initializes the search result list view.
    private ActionListView InitializeListView()
    {
      lvwItems.SetItemType(typeof(FindActionsListItem));

      // Select column headers
      lvwItems.SetColumnHeaders("Name", "Name", 300);
      lvwItems.SetColumnHeaders("CategoryModuleStatus", "Category", 100);
      lvwItems.SetColumnHeaders("CategoryModuleStatus", "Module", 150);
      lvwItems.BindColumns(new[] { "CategoryModuleStatus" });

      lvwItems.KeyDown += lvwItems_KeyDown;
      lvwItems.SetSelectionChangedHandler(lvwItems_SelectionChanged);
      lvwItems.SetItemDoubleClickHandler(lvwItems_ItemDoubleClick);

      return lvwItems;
    }

    // Indicates whether the search may be performed
    private bool CanFind => !CollectionUtil.IsListNullOrEmpty(conditionBuilder.Conditions);

    /// <summary>
    /// Each check builds a fresh SelectedActions list from the current selection.
    /// </summary>
    private bool CanDisable => SelectedActions.Any(d => !d.IsDisabled);
    private bool CanEnable => SelectedActions.Any(d => d.IsDisabled);

    // Indicates whether the search has found any items
    private bool HasResults => !CollectionUtil.IsListNullOrEmpty(_results);

    // Searches for and displays actions according to the specified criteria.
    public void Find()
    {
      if (!CanFind)
        return;

      // If conditionBuilder.Apply reports failure, the search stops and the current results stay
      // as they are.
      if (!conditionBuilder.Apply())
        return;

      // The search is built from a clone rather than the builder's live collection. It is added to
      // the recent searches before it runs, so searches that find nothing are listed there too.
      var search = new ActionSearch(conditionBuilder.Conditions.Clone());

      RecentSearchesManager.Instance.Add(search);

      var modules = InAllModules ? new List<Module>(Global.Project.Modules) : new List<Module>(new[] { Global.Module });

      _results.Clear();
      foreach (var module in modules)
      {
        // Chart and cross-table actions are left out of results, and a module with no remaining
        // matches gets no group.
        var actions = ModelServices.FindActions(new Model(module), search.Conditions).Where(d => !(d is ChartAction) && !(d is CrossTableAction)).ToArray();
        if (!CollectionUtil.IsListNullOrEmpty(actions))
          _results.Add(new ModuleActionGroup(module, actions));
      }

      if (!HasResults)
      {
        // With no matches, the columns and the module list are unbound and the message names the
        // search that failed.
        lvwItems.UnbindColumns(false);
        lstModules.ItemsSource = null;
        ShowMessage(string.Format("No actions matching the specified search criteria have been found:\r\n{0}", search.DisplayName));
      }
      else
      {
        HideMessage();

        // The modules list and splitter appear only for all-module searches; otherwise the column
        // is collapsed to zero width, and otherwise it gets its remembered width back.
        WpfUtil.SetVisibility(InAllModules, lstModules, splitterModules);
        if (!InAllModules)
        {
          colModules.MinWidth = 0;
          colModules.Width = new GridLength(0);
        }
        else
        {
          colModules.MinWidth = 150;
          ModulesAreaWidth = _savedModulesAreaWidth;
        }

        // Without the modules column, the list gets a 10-pixel left margin instead of sitting
        // against the splitter.
        bdrItems.Margin = new Thickness(InAllModules ? 0 : 10, 10, 10, 10);

        lstModules.ItemsSource = _results;
        // The handler is detached while the selection is set in code, so the selected module's
        // actions are bound once, by the explicit call below.
        lstModules.SelectionChanged -= lstModules_SelectionChanged;
        // Prefers the group whose module has the current module's name and otherwise takes the
        // first; _results has at least one entry on this path.
        if (InAllModules)
          lstModules.SelectedItem = _results.SingleOrDefault(k => k.Module.Name == Global.Module.Name) ?? _results[0];
        else
          lstModules.SelectedItem = _results[0];

        if (InAllModules && lstModules.SelectedItem != null)
        {
          WpfUtil.RefreshItemsControl(lstModules);
          WpfUtil.FocusListBoxItem(lstModules, lstModules.SelectedItem);
        }

        lstModules.SelectionChanged += lstModules_SelectionChanged;

        ShowActionsInSelectedModule();
      }

      // Clears the selection after rebinding, so the button captions and states start from zero.
      lvwItems.UnselectAll();
      SetAvailabilityOfControls();
    }

    // Searches for models using a quick filter.
    private void FindQuick()
    {
      // Replaces the builder's conditions with the quick filter's before searching; this is what
      // advanced mode later shows.
      conditionBuilder.SetConditions(GetQuickFilterConditions());
      Find();
    }

    private void ShowActionsInSelectedModule()
    {
      // With no module selected, null is passed and an empty list is bound.
      var result = lstModules.SelectedItem as ModuleActionGroup;
      if (result != null)
        ShowActions(result.Actions);
      else
        ShowActions(null);
    }

    private void ShowActions(ActionBase[] actions)
    {
      var items = new List<FindActionsListItem>();
      if (!CollectionUtil.IsListNullOrEmpty(actions))
      {
        foreach (var action in actions)
        {
          // Line breaks in the note are flattened to spaces for a one-line cell; an action without
          // a table gets a null table name.
          var item = new FindActionsListItem(ActionIcons.GetActionImage(action), action.LongDisplayName, action.Table?.Name, action.Note.Replace("\r\n", " "), action);
          items.Add(item);
        }
      }

      lvwItems.BindItems(items);
    }

    // Displays the recent search list and selects the specified search
    private void SelectRecentSearch()
    {
      // A null result leaves the conditions and results unchanged.
      var s = RecentSearchPicker.Select(RecentSearchesManager.Instance.Items, this);
      if (s != null)
      {
        conditionBuilder.SetConditions(s.Conditions);
        Find();
      }
    }
    
    // Navigates to the selected action
    private void Navigate()
    {
      // lvwItems.SelectedItem is cast to FindActionsListItem, so the list must be bound only to
      // those items.
      var item = (FindActionsListItem)this.lvwItems.SelectedItem;
      if (item != null)
      {
        Global.WorkArea.NavigateToAction(item.Action);
      }
    }

    // Returns a collection of Actions of selected items.
    private List<ActionBase> SelectedActions
    {
      get
      {
        // Builds a new list on each access, in the list view's selection order.
        var actions = new List<ActionBase>();
        foreach (FindActionsListItem item in lvwItems.SelectedItems)
          actions.Add(item.Action);
        return actions;
      }
    }

    #endregion Private methods

    #region Public properties

    /// <summary>
    /// Determines whether the form displays search results in advanced mode.
    /// </summary>
    public bool AdvancedMode
    {
      // Index 1 of rsMode means advanced mode and 0 means quick mode.
      get { return rsMode.SelectedIndex == 1; }
      set { rsMode.SelectedIndex = value ? 1 : 0; }
    }

    /// <summary>
    /// Gets or sets state of the "In All Modules" checkbox.
    /// </summary>
    public bool InAllModules
    {
      // IsChecked.Value throws if the checkbox is in its indeterminate (null) state.
      get { return chkAllModules.IsChecked.Value; }
      set { chkAllModules.IsChecked = value; }
    }

    // Determines whether the currently opened project has more that one module.
    private bool ProjectHasMultipleModules => Global.Project?.Modules.Count > 1;

    // Gets or sets height of the condition area.
    public string ConditionsAreaHeight
    {
      // Converts between the grid length and its configuration string through ConfigurationUtil.
      get { return ConfigurationUtil.GridLengthToString(rowConditions.Height); }
      set { ConfigurationUtil.SetGridLengthFromString(value, gridLength => { rowConditions.Height = gridLength; }); }
    }

    // Gets or sets width of the modules list area.
    public string ModulesAreaWidth
    {
      get { return ConfigurationUtil.GridLengthToString(colModules.Width); }
      set { ConfigurationUtil.SetGridLengthFromString(value, gridLength => { colModules.Width = gridLength; }); }
    }

    #endregion Public properties

    #region Private methods

    private void ReadSettings()
    {
      // Sizes are applied before the mode is set, and the remembered fields are seeded from the
      // applied values, so SetLayout later restores what was loaded.
      var s = Global.Configuration.FindActionsWindowConfiguration;

      ConfigurationUtil.ReadWindowLocationAndSize(this, s.WindowLocationAndSize);
      ListViewLayoutStore.ReadColumnsSetting(lvwItems, s.ListColumns);
      ConditionsAreaHeight = s.ConditionsAreaHeight;
      ModulesAreaWidth = s.ModulesAreaWidth;
      _savedConditionsAreaHeight = ConditionsAreaHeight;
      _savedModulesAreaWidth = ModulesAreaWidth;
      AdvancedMode = s.AdvancedMode;
      InAllModules = s.InAllModules;
    }

    private void SaveSettings()
    {
      var s = Global.Configuration.FindActionsWindowConfiguration;

      ConfigurationUtil.SaveWindowLocationAndSize(this, s.WindowLocationAndSize);
      ListViewLayoutStore.SaveColumnsSetting(lvwItems, s.ListColumns);
      // In quick mode this saves the remembered height, since rowConditions holds Auto while quick mode is active.
      s.ConditionsAreaHeight = AdvancedMode ? ConditionsAreaHeight : _savedConditionsAreaHeight;
      // A collapsed modules column has zero width, so the remembered width is saved instead.
      s.ModulesAreaWidth = InAllModules ? ModulesAreaWidth : _savedModulesAreaWidth;
      s.AdvancedMode = AdvancedMode;
      s.InAllModules = InAllModules;
    }

    #endregion Private methods
  }
}
