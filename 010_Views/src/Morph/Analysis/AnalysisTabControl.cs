/*
 * Shows the analysis objects of an AnalysisView as tabs, one per cross table or chart, and keeps
 * the order of the tabs in step with the view's AnalysisObjects collection. SetAnalysisView
 * rebuilds the tabs and binds the command manager, which links each shared context-menu item to a
 * command name. The CanExecute and Executed handlers route those names to rename, annotate, move,
 * reorder, copy, paste, remove and go-to operations. Most operations change the model collection
 * first, then the tabs, and then raise an event with the old and new state. Host callbacks are
 * copied into each control when it is created, so they must be set before any tabs are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Morph.Controls.DataGrid;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Controls.TabControlEx;
using Morph.Util;
using Morph.CSContracts;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Morph.Analysis
{
  /// <summary>
  /// Tab control whose tabs are AnalysisObjectTab items. Each tab wraps one analysis object and its
  /// control, and every tab shares a single context menu.
  /// </summary>
  class AnalysisTabControl : ReorderableTabControl
  {
    #region Constructors

    /// <summary>
    /// Builds the shared context menu here, before any tab exists, because AddTabItem hands
    /// _cmnuTab to every new tab. FindResource throws if the "AnnotatedTabControl" template cannot
    /// be found.
    /// </summary>
    public AnalysisTabControl() : base(false)
    {
      this.Template = (ControlTemplate)this.FindResource("AnnotatedTabControl");
      this.SetAllowEmpty(true);
      this.IsSynchronizedWithCurrentItem = true;

      InitializeTabContextMenu();
    }

    #endregion

    #region Properties

    /// <summary>
    /// One command manager per control. InitializeCommands resets it on every SetAnalysisView, and
    /// Close clears it.
    /// </summary>
    public ShortcutManager CommandManager = new ShortcutManager();

    public AnalysisWorkspaceView AnalysisObjectsPanel { get; set; }

    public AnalysisView AnalysisView { get; private set; }

    /// <summary>
    /// Drops the tabs of any previous view, then adds a tab for each cross table or chart in the
    /// new view. Objects of any other type get no tab. The view's selected object is restored if it
    /// has a tab; otherwise the first tab is selected. Commands are initialised last so that their
    /// enabled state reflects the tabs just built.
    /// </summary>
    public void SetAnalysisView(AnalysisView analysisView)
    {
      this.ClearTabs();

      this.AnalysisView = analysisView;

      // Add tabs for all existing analysis objects
      foreach (var analysisObject in analysisView.AnalysisObjects)
      {
        var analysisCrossTable = analysisObject as AnalysisCrossTable;
        if (analysisCrossTable != null)
        {
          this.AddAnalysisCrossTableControl(analysisCrossTable);
          continue;
        }

        var chart = analysisObject as AnalysisChart;
        if (chart != null)
        {
          this.AddAnalysisChartControl(chart);
          continue;
        }
      }

      // Determine which analysis object to select
      if (analysisView.SelectedAnalysisObject != null)
      {
        // Gives null when the selected object has no tab, which lets the first-tab fallback below
        // take over.
        this.SelectedItem = this.FindTabItemByObject(analysisView.SelectedAnalysisObject);
      }

      // If no tabs are currently selected, select the first one
      if (this.SelectedItem == null && this.Items.Count > 0)
        this.SelectedItem = this.Items[0];

      this.InitializeCommands();
    }

    public AnalysisObject SelectedObject
    {
      get
      {
        // Gives null when nothing is selected or when the selected tab is not an
        // AnalysisObjectTab.
        return this.SelectedTabItem?.GetAnalysisObject();
      }
      set
      {
        // An object with no tab gives null from FindTabItemByObject, so the selection is cleared.
        this.SelectedTabItem = this.FindTabItemByObject(value);
      }
    }

    public AnalysisObjectControlBase SelectedObjectControl
    {
      get
      {
        return this.SelectedTabItem?.GetAnalysisControl();
      }
    }

    public AnalysisObjectTab SelectedTabItem
    {
      get
      {
        return this.GetSelectedTab() as AnalysisObjectTab;
      }
      set
      {
        // The base selection is assigned only when it actually differs from the new value.
        if (base.SelectedItem != value)
        {
          base.SelectedItem = value;
        }
      }
    }

    public List<AnalysisObjectTab> TabItems
    {
      get
      {
        // Builds a new list on each call, so callers get a snapshot. Cast throws if any tab is not
        // an AnalysisObjectTab; every tab added through AddTabItem is one.
        return this.GetTabItems().Cast<AnalysisObjectTab>().ToList();
      }
    }

    public AnalysisObjectCollection AnalysisObjects
    {
      get
      {
        return this.AnalysisView?.AnalysisObjects;
      }
    }

    /// <summary>
    /// Gets the AnalysisObjectControls for all tabs.
    /// </summary>
    public List<AnalysisObjectControlBase> AnalysisObjectControls
    {
      get 
      { 
        // Tabs whose content is not an AnalysisObjectControlBase are left out.
        return TabItems.Where(b => b.Content is AnalysisObjectControlBase).Select(b => b.Content as AnalysisObjectControlBase).ToList(); 
      }
    }

    /// <summary>
    /// Gets the tab item with the given analysis object.
    /// </summary>
    public AnalysisObjectTab FindTabItemByObject(AnalysisObject aObj)
    {
      // SingleOrDefault throws if two tabs hold objects that compare equal with ==, so each object
      // must have at most one tab.
      return 
        this.TabItems.SingleOrDefault(b => b.GetAnalysisObject() == aObj);
    }

    #endregion

    #region Note Annotation

    /// <summary>
    /// Does nothing when no object is selected. NoteChanged is raised only if the trimmed text
    /// differs from the stored note; for example, "abc " saved over "abc" raises nothing.
    /// </summary>
    public void EditNote()
    {
      if (this.SelectedObject == null)
        return;
      var note = this.SelectedObject.Note;
      if (InputDialog.ShowDialog(ref note, Localizer.Localize("Annotate"), 1000, false, true, null, null, Window.GetWindow(this)))
      {
        note = note.Trim();
        if (this.SelectedObject.Note != note)
        {
          var oldNote = this.SelectedObject.Note;
          this.SelectedObject.Note = note;
          OnNoteChanged(this.SelectedObject, oldNote, note);
        }
      }
    }

    #endregion

    #region Tab Item Name Editing

    /// <summary>
    /// Validation failures throw inside the try block. The catch then cancels the rename and shows
    /// the message, so the tab keeps its old title. A name that FindByKey matches to the same
    /// object being renamed is accepted. The collection key is changed before Name is assigned, and
    /// prevName is captured first so ObjectRenamed can report it.
    /// </summary>
    protected override void OnTabItemRenaming(ValueChangingEventArgs e)
    {
      base.OnTabItemRenaming(e);

      try
      {
        // Get the analysis object from the tab
        AnalysisObjectTab tabItemEx = (AnalysisObjectTab)e.Object;
        AnalysisObject analysisObject = tabItemEx.GetAnalysisObject();

        // Ensure new name is not null or white space
        if (string.IsNullOrWhiteSpace(e.GetNewValue()))
          throw new Exception(Localizer.Localize("NameCannotBeWhiteSpace"));

        // Ensure new name is unique
        AnalysisObject existingAnalysisObj = this.AnalysisView.AnalysisObjects.FindByKey(e.GetNewValue());
        if (existingAnalysisObj != null && existingAnalysisObj != analysisObject)
          throw new Exception(Localizer.Localize("AnObjectWithTheSameNameAlreadyExists"));

        var prevName = analysisObject.Name;

        this.AnalysisView.AnalysisObjects.ChangeKey(analysisObject, e.GetNewValue());

        // Update tab name
        analysisObject.Name = e.GetNewValue();
        tabItemEx.Title = e.GetNewValue();

        this.OnObjectRenamed(analysisObject, prevName, e.GetNewValue());
      }
      catch (Exception ex)
      {
        // Cancelling tells the base control to reject the edited title.
        e.Cancel = true;
        MessageDialogs.ShowError(ex.Message, this);
      }
    }

    #endregion

    /// <summary>
    /// Closes every hosted control, then clears the command manager. Tabs whose content is not a
    /// control base are skipped.
    /// </summary>
    public void Close()
    {
      var tabItems = this.TabItems;
      foreach (var tabItem in tabItems)
      {
        var content = tabItem.Content as AnalysisObjectControlBase;
        if (content != null)
          content.Close();
      }

      this.CommandManager.Clear3();
    }

    #region Commands

    /// <summary>
    /// Each menu item is registered under a name that matches the constants at the bottom of the
    /// class and the cases in both handler switches. Renaming a command means changing all three
    /// places.
    /// </summary>
    private void InitializeCommands()
    {
      // Tab
      this.CommandManager.Reset();
      this.CommandManager.Register("Rename", this._mnuRename, null);
      this.CommandManager.Register("Annotate", this._mnuAnnotate, null);
      this.CommandManager.Register("MoveLeft", this._mnuMoveLeft, null);
      this.CommandManager.Register("MoveRight", this._mnuMoveRight, null);
      this.CommandManager.Register("Reorder", this._mnuReorder, null);
      this.CommandManager.Register("Copy", this._mnuCopy, null);
      this.CommandManager.Register("Paste", this._mnuPaste, null);
      this.CommandManager.Register("Remove", this._mnuRemove, null);
      this.CommandManager.Register("GoTo", this._mnuGoTo, null);

      // Link with control
      this.CommandManager.SetHostElement(this);

      // Set CanExecute and Executed event-handler methods
      this.CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
      this.CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));

      // Update commands to reflect current state.
      // This also enables command when appropriate.
      this.UpdateCommands();
    }

    public void UpdateCommands()
    {
      this.CommandManager.RequestAll();
    }

    /// <summary>
    /// SetIsHandled receives the enabled state of each command. Rename, Annotate, Copy and unknown
    /// names are always enabled. Move, Reorder, Paste and Remove depend on their Can* properties,
    /// which also check whether the workspace panel is busy.
    /// </summary>
    void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
    {
      switch (e.GetMessage())
      {
        case "Rename":
        case "Annotate":
          e.SetIsHandled(true);
          break;
        case "MoveLeft":
          e.SetIsHandled(this.CanMoveLeft);
          break;
        case "MoveRight":
          e.SetIsHandled(this.CanMoveRight);
          break;
        case "Reorder":
          e.SetIsHandled(this.CanReorder);
          break;
        case "Copy":
          e.SetIsHandled(true);
          break;
        case "Paste":
          e.SetIsHandled(this.CanPaste);
          break;
        case "Remove":
          e.SetIsHandled(this.CanRemove);
          break;
        case "GoTo":
          // GoTo is enabled only when more than one tab is visible.
          e.SetIsHandled(this.HasMultipleVisibleTabs());
          break;
        default:
          e.SetIsHandled(true);
          break;
      }
    }

    /// <summary>
    /// Sends each executed command name to its operation. Names not listed here do nothing.
    /// </summary>
    void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
    {
      switch (e.GetName())
      {
        case "Rename":
          this.StartEditingSelected();
          break;
        case "Annotate":
          this.EditNote();
          break;
        case "MoveLeft":
          this.MoveLeft();
          break;
        case "MoveRight":
          this.MoveRight();
          break;
        case "Reorder":
          this.Reorder();
          break;
        case "Copy":
          this.Copy();
          break;
        case "Paste":
          this.Paste();
          break;
        case "Remove":
          this.RemoveSelectedObject();
          break;
        case "GoTo":
          this.SelectTabFromDialog();
          break;
        default:
          break;
      }
    }

    #endregion

    #region Tab Item Context Menu

    /// <summary>
    /// The Opened handler refreshes all command states, so the items match the current selection
    /// each time the menu is shown.
    /// </summary>
    void InitializeTabContextMenu()
    {
      this._cmnuTab = new ContextMenu();
      this._cmnuTab.Opened += 
        (s, e) => 
        {
          UpdateCommands();
        };
      // Clears the placement target and sets placement back to Mouse, so the next opening is not
      // tied to the last target.
      this._cmnuTab.Closed += delegate(object s, RoutedEventArgs e)
      {
        // Reset context menu state
        this._cmnuTab.PlacementTarget = null;
        this._cmnuTab.Placement = PlacementMode.Mouse;
      };

      this._mnuRename = ControlFactory.CreateMenuItem(Localizer.Localize("Rename"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuRename);

      this._mnuAnnotate = ControlFactory.CreateMenuItem(Localizer.Localize("annotate"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuAnnotate);

      this._cmnuTab.Items.Add(new Separator());

      this._mnuMoveLeft = ControlFactory.CreateMenuItem(Localizer.Localize("MoveLeft"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuMoveLeft);

      this._mnuMoveRight = ControlFactory.CreateMenuItem(Localizer.Localize("MoveRight"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuMoveRight);

      this._mnuReorder = ControlFactory.CreateMenuItem(Localizer.Localize("Reorder"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuReorder);

      this._cmnuTab.Items.Add(new Separator());

      this._mnuGoTo = ControlFactory.CreateMenuItem(Localizer.Localize("GoTo"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuGoTo);

      this._cmnuTab.Items.Add(new Separator());

      this._mnuCopy = ControlFactory.CreateMenuItem(Localizer.Localize("Copy"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuCopy);

      this._mnuPaste = ControlFactory.CreateMenuItem(Localizer.Localize("Paste"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuPaste);

      this._cmnuTab.Items.Add(new Separator());

      this._mnuRemove = ControlFactory.CreateMenuItem(Localizer.Localize("Remove"), null, null, null, null);
      this._cmnuTab.Items.Add(this._mnuRemove);
    }
    /// <summary>
    /// These menu items are created once and shared by every tab through the single _cmnuTab
    /// instance.
    /// </summary>
    private ContextMenu _cmnuTab;
    private MenuItem _mnuRename;
    private MenuItem _mnuAnnotate;
    private MenuItem _mnuMoveLeft;
    private MenuItem _mnuMoveRight;
    private MenuItem _mnuReorder;
    private MenuItem _mnuCopy;
    private MenuItem _mnuPaste;
    private MenuItem _mnuRemove;
    private MenuItem _mnuGoTo;

    #endregion

    #region Object Add Methods

    /// <summary>
    /// Adds a new chart to the model collection, then creates its tab, then raises ObjectAdded.
    /// </summary>
    public AnalysisChartControl AddChart()
    {
      var chart = this.AnalysisView.AnalysisObjects.AddChart();
      var tabItem = this.AddChart(chart);
      this.OnObjectAdded(chart);

      return tabItem;
    }

    /// <summary>
    /// Creates only the control and tab for the given chart. It does not add the chart to
    /// AnalysisObjects and does not raise ObjectAdded.
    /// </summary>
    public AnalysisChartControl AddChart(AnalysisChart chart)
    {
      var tabItem = this.AddAnalysisChartControl(chart);
      WpfUtil.Refresh(this);
      this.UpdateCallback?.Invoke(tabItem);

      // Select new tab
      this.SelectedItem = this.Items[this.Items.Count - 1];

      return tabItem;
    }

    /// <summary>
    /// The host callbacks are copied into the control at creation time. Assigning a new callback to
    /// this control later does not reach controls that already exist.
    /// </summary>
    private AnalysisChartControl AddAnalysisChartControl(AnalysisChart analysisChart)
    {
      // Create control
      var chtCtl = new AnalysisChartControl(analysisChart);
      chtCtl.Margin = new Thickness(0, 0, 0, 5);
      chtCtl.ModelChangedCallback = this.ModelChangedCallback;
      chtCtl.PropertiesChangedCallback = this.PropertiesChangedCallback;
      chtCtl.GetModel().SetCanDropDataGridColumnsToCategoriesPanelCallback(
        this.CanDropDataGridColumnsToCategoriesPanelCallback);
      chtCtl.GetModel().SetCanDropDataGridColumnsToSeriesPanelCallback(
        this.CanDropDataGridColumnsToSeriesPanelCallback);
      // Show uncalculated indicator
      chtCtl.ShowUncalculatedIndicator();

      // Create tab
      this.AddTabItem(analysisChart, chtCtl);

      return chtCtl;
    }

    /// <summary>
    /// Same order as AddChart: add to the model collection, create the tab, then raise ObjectAdded.
    /// </summary>
    public CrossTableAnalysisControl AddCrossTable()
    {
      var crossTable = this.AnalysisView.AnalysisObjects.AddCrossTable();
      var xtbl = AddCrossTable(crossTable);
      this.OnObjectAdded(crossTable);

      return xtbl;
    }

    /// <summary>
    /// Creates the control and tab for an existing cross table and selects it. It does not add the
    /// cross table to the collection and does not raise an event.
    /// </summary>
    public CrossTableAnalysisControl AddCrossTable(AnalysisCrossTable crossTable)
    {
      var xtbl = this.AddAnalysisCrossTableControl(crossTable);
      WpfUtil.Refresh(this);
      this.UpdateCallback?.Invoke(xtbl);

      // Select new tab
      this.SelectedItem = this.Items[this.Items.Count - 1];

      return xtbl;
    }

    /// <summary>
    /// Passes the three drop-permission callbacks for the column, row and metric panels to the
    /// cross-table view, along with the model and property callbacks.
    /// </summary>
    private CrossTableAnalysisControl AddAnalysisCrossTableControl(AnalysisCrossTable analysisCrossTable)
    {
      // Create control
      var xtblCtl = new CrossTableAnalysisControl(analysisCrossTable);
      xtblCtl.Margin = new Thickness(0, 0, 0, 5);
      xtblCtl.ModelChangedCallback = this.ModelChangedCallback;
      xtblCtl.PropertiesChangedCallback = this.PropertiesChangedCallback;
      xtblCtl.GetView().SetCanDropDataGridColumnsToColumnsPanelCallback(this.CanDropDataGridColumnsToColumnsPanelCallback);
      xtblCtl.GetView().SetCanDropDataGridColumnsToRowsPanelCallback(this.CanDropDataGridColumnsToRowsPanelCallback);
      xtblCtl.GetView().SetCanDropDataGridColumnsToMetricsPanelCallback(this.CanDropDataGridColumnsToMetricsPanelCallback);

      // Show uncalculated indicator
      xtblCtl.ShowUncalculatedIndicator();

      // Create tab
      this.AddTabItem(analysisCrossTable, xtblCtl);

      return xtblCtl;
    }

    /// <summary>
    /// Every tab gets the analysis object, its control and the shared context menu.
    /// </summary>
    private AnalysisObjectTab AddTabItem(AnalysisObject aObj, AnalysisObjectControlBase ctl)
    {
      AnalysisObjectTab tabItem = new AnalysisObjectTab(aObj, ctl, this._cmnuTab);
      this.AddTab(tabItem, -1, true);

      return tabItem;
    }

    #endregion

    #region Remove

    /// <summary>
    /// When AnalysisObjectsPanel is null, null != true is true, so only the base rule applies. A
    /// busy panel blocks removal.
    /// </summary>
    public override bool CanRemove
    {
      get
      {
        return base.CanRemove &&
          this.AnalysisObjectsPanel?.IsBusy() != true;
      }
    }

    /// <summary>
    /// Removes the analysis object on the currently selected tab item.
    /// </summary>
    public void RemoveSelectedObject()
    {
      // The index is captured before removal, so ObjectRemoved can report where the object used to
      // sit. The order is: remove from the collection, close the tab, raise the event.
      if (!this.CanRemove)
        return;

      var analysisObject = this.SelectedObject;

      // Confirm the delete
      if (!MessageDialogs.ConfirmYesNo(string.Format(Localizer.Localize("confirmDeleteOfThisObject"), analysisObject.TypeName), this))
        return;

      var index = this.AnalysisView.AnalysisObjects.IndexOf(analysisObject);

      this.AnalysisView.AnalysisObjects.Remove(analysisObject);

      this.CloseSelectedTab();

      this.OnObjectRemoved(analysisObject, index);
    }

    /// <summary>
    /// Removes given analysisObject.
    /// </summary>
    public void RemoveObject(AnalysisObject aObj)
    {
      // A null object returns at once. Deletion needs the user's Yes. The index is read before
      // removal so the event can report it.
      if (aObj == null)
        return;

      // Confirm the delete
      if (!MessageDialogs.ConfirmYesNo(string.Format(Localizer.Localize("confirmDeleteOfObjectNamed"), aObj.Name.InDoubleQuotes(), aObj.TypeName), this))
        return;

      var index = this.AnalysisView.AnalysisObjects.IndexOf(aObj);

      this.AnalysisView.AnalysisObjects.Remove(aObj);

      AnalysisObjectTab tabItem = this.FindTabItemByObject(aObj);
      this.RemoveTab(tabItem, false);

      this.OnObjectRemoved(aObj, index);
    }

    #endregion

    #region Move

    /// <summary>
    /// Uses the same busy-panel rule as CanRemove: a null panel does not block the move.
    /// </summary>
    public override bool CanMoveLeft
    {
      get
      {
        return base.CanMoveLeft &&
          this.AnalysisObjectsPanel?.IsBusy() != true;
      }
    }

    public override bool CanMoveRight
    {
      get
      {
        return base.CanMoveRight &&
          this.AnalysisObjectsPanel?.IsBusy() != true;
      }
    }

    /// <summary>
    /// The base control has already moved the tab. This override moves the object to the same index
    /// in the collection. Failures go to the static ExceptionHandlerCallback and are silently
    /// dropped if it is unset.
    /// </summary>
    protected override void OnTabItemMoved(TabItemEx tabItem, int index, int newIndex)
    {
      base.OnTabItemMoved(tabItem, index, newIndex);

      try
      {
        AnalysisObject analysisObject = ((AnalysisObjectTab)tabItem).GetAnalysisObject();
        this.AnalysisView.AnalysisObjects.MoveItem(analysisObject, newIndex);
      }
      catch (Exception ex)
      {
        ExceptionHandlerCallback?.Invoke(ex, "MoveView", string.Empty);
      }
    }

    /// <summary>
    /// Move the given tab to the left.
    /// </summary>
    public void MoveLeft()
    {
      // Test the command; though, CommandsExecuted() should return false from the start
      if (!this.CanMoveLeft)
        return;

      // The target is one slot to the left; for example, a selected index of 2 moves the object
      // and tab to 1. The copied collection keeps the old order, so ObjectsReordered can carry
      // both name lists.
      try
      {
        // Get selected tab and its analysis object
        AnalysisObjectTab tabItem = this.SelectedTabItem;
        AnalysisObject analysisObject = tabItem.GetAnalysisObject();

        // Get item below (where it will be after move)
        int index = this.SelectedIndex - 1;

        // Store prev index for use in undo below
        AnalysisObjectCollection prevObjects = new AnalysisObjectCollection(this.AnalysisObjects);

        // Move the analysis object in the analysis object collection
        this.AnalysisView.AnalysisObjects.MoveItem(analysisObject, index);

        // Move the tab in this control
        this.MoveTab(tabItem, index);
        // The moved tab is selected again after MoveTab.
        this.SelectedTabItem = tabItem;

        List<string> newOrder = this.AnalysisView.AnalysisObjects.Names.ToList();
        List<string> prevOrder = prevObjects.Names.ToList();
        this.OnObjectsReordered(prevOrder, newOrder);
      }
      catch (Exception ex)
      {
        ExceptionHandlerCallback?.Invoke(ex, "MoveView", string.Empty);
      }
    }

    /// <summary>
    /// Move the given tab to the right.
    /// </summary>
    public void MoveRight()
    {
      // Test the command; though, CommandsExecuted() should return false from the start
      if (!this.CanMoveRight)
        return;

      // The target is one slot to the right; for example, a selected index of 1 moves to 2. The
      // model collection is moved before the tab, as in MoveLeft.
      try
      {
        // Get selected tab and its analysis object
        AnalysisObjectTab tabItem = this.SelectedTabItem;
        AnalysisObject analysisObject = tabItem.GetAnalysisObject();

        // Get item below (where it will be after move)
        int newIndex = this.SelectedIndex + 1;

        // Store prev index for use in undo below
        AnalysisObjectCollection prevObjects = new AnalysisObjectCollection(this.AnalysisObjects);

        // Move the analysis object in the analysis object collection
        this.AnalysisView.AnalysisObjects.MoveItem(analysisObject, newIndex);

        // Move the tab in this control
        this.MoveTab(tabItem, newIndex);
        this.SelectedTabItem = tabItem;

        List<string> newOrder = this.AnalysisView.AnalysisObjects.Names.ToList();
        List<string> prevOrder = prevObjects.Names.ToList();
        this.OnObjectsReordered(prevOrder, newOrder);
      }
      catch (Exception ex)
      {
        ExceptionHandlerCallback?.Invoke(ex, "MoveView", string.Empty);
      }
    }

    #endregion

    #region Reorder

    /// <summary>
    /// Uses the same busy-panel rule as the other move operations.
    /// </summary>
    public override bool CanReorder
    {
      get
      {
        return base.CanReorder && 
          this.AnalysisObjectsPanel?.IsBusy() != true;
      }
    }

    /// <summary>
    /// The dialog edits a copy of the collection, so cancelling leaves the view untouched. A change
    /// is detected by comparing element order rather than by the dialog's result. Only then is the
    /// collection replaced, the tabs rebuilt and ObjectsReordered raised.
    /// </summary>
    private void Reorder()
    {
      // Clone the analysis objects
      AnalysisObjectCollection analysisObjectCollection = new AnalysisObjectCollection(this.AnalysisObjects);

      // Let user modify order of cloned objects
      ListReorderDialog<AnalysisObject>.ShowDialog(
          analysisObjectCollection,
          "Name",
          null,
          Localizer.Localize("AnalysisViewInstructions"),
          null,
          null,
          Window.GetWindow(this));

      // Only change if modifications were made
      if (!analysisObjectCollection.SequenceEqual(this.AnalysisObjects))
      {
        var oldOrder = this.AnalysisView.AnalysisObjects.Names.ToList();
        var newOrder = analysisObjectCollection.Names.ToList();

        // Apply
        this.AnalysisView.AnalysisObjects = analysisObjectCollection;

        this.RefreshAfterReorder();

        this.OnObjectsReordered(oldOrder, newOrder);
      }
    }

    /// <summary>
    /// Maps each object to its tab, clears Items, and re-adds the tabs in collection order. Every
    /// object in the collection must already have a tab, or the dictionary lookup throws. The
    /// selection is saved first because clearing Items drops it.
    /// </summary>
    public void RefreshAfterReorder()
    {
      var tabItems = this.TabItems;

      // Haven't found a way to reorder the items in place,
      // so instead we just recreate them
      var dic = new Dictionary<AnalysisObject, AnalysisObjectTab>();
      for (int n = 0; n <= tabItems.Count - 1; n++)
      {
        dic.Add(tabItems[n].GetAnalysisObject(), tabItems[n]);
      }

      // Preserve selected item
      var selectedItem = this.SelectedTabItem;

      this.Items.Clear();
      for (int n = 0; n <= this.AnalysisView.AnalysisObjects.Count - 1; n++)
      {
        this.Items.Add(dic[this.AnalysisView.AnalysisObjects[n]]);
      }

      this.SelectedTabItem = selectedItem;
    }

    /// <summary>
    /// Reorder tabs of this control to match the arrangement provided 
    /// (Primarily to allow undo/redo).
    /// </summary>
    public void Reorder(List<string> names)
    {
      var tabItems = this.TabItems;

      // Haven't found a way to reorder the items in place,
      // so instead we just recreate them
      var dic = new Dictionary<string, AnalysisObjectTab>();
      for (int n = 0; n <= tabItems.Count - 1; n++)
      {
        dic.Add(tabItems[n].GetAnalysisObject().Name, tabItems[n]);
      }

      // Preserve selected item
      var selectedItem = this.SelectedTabItem;

      // Reset order
      this.Items.Clear();
      this.AnalysisView.AnalysisObjects.Clear();
      for (int n = 0; n <= names.Count - 1; n++)
      {
        this.Items.Add(dic[names[n]]);
        this.AnalysisView.AnalysisObjects.Add(dic[names[n]].GetAnalysisObject());
      }

      // Restore selected item
      this.SelectedTabItem = selectedItem;
    }
    #endregion

    /// <summary>
    /// Snapshots the names before and after the base drop, and raises ObjectsReordered only when
    /// the sequence actually changed.
    /// </summary>
    public override void HandleDrop(TabItemEx tabItem1, DragEventArgs e, bool dropAfter)
    {
      var prevOrder = this.AnalysisView.AnalysisObjects.Names.ToList();

      base.HandleDrop(tabItem1, e, dropAfter);

      // If the order has changed, notify caller
      var newOrder = this.AnalysisView.AnalysisObjects.Names.ToList();
      if (!prevOrder.SequenceEqual(newOrder))
        this.OnObjectsReordered(prevOrder, newOrder);
    }

    #region Copy Paste Analysis Objects

    public bool CanCopy
    {
      get
      {
        return this.SelectedObject != null;
      }
    }

    /// <summary>
    /// Unlike the other checks, this uses == false, so a null AnalysisObjectsPanel disables Paste.
    /// </summary>
    public bool CanPaste
    {
      get
      {
        return
          Clipboard.ContainsData(ClipboardFormatConstants.ClipboardFormatAnalysisObject) &&
          this.AnalysisObjectsPanel?.IsBusy() == false;
      }
    }

    /// <summary>
    /// Serialises the selected object to XML whose root element is named after its runtime type,
    /// for example AnalysisChart. Paste uses that root name to recreate the right type.
    /// </summary>
    public void Copy()
    {
      if (!this.CanCopy)
        return;

      try
      {
        // Save object to xml format
        XDocument xd = new XDocument();
        xd.Add(SelectedObject.Save(this.SelectedObject.GetType().Name));
        string xml = xd.ToString();

        ClipboardHelper.Copy(ClipboardFormatConstants.ClipboardFormatAnalysisObject, xml, Window.GetWindow(this));
      }
      catch (Exception ex)
      {
        ExceptionHandlerCallback?.Invoke(ex, "CopyAnalysisObject", "CopyAnalysisObjectFailed");
      }
    }

    /// <summary>
    /// Attempts to paste an analysis from the clipboard.
    /// </summary>
    /// <returns>True if a view was pasted.</returns>
    public bool Paste()
    {
      if (!this.CanPaste)
        return false;

      try
      {
        var xd = XDocument.Parse(Clipboard.GetData(ClipboardFormatConstants.ClipboardFormatAnalysisObject).ToString());

        var aObject = AnalysisObject.Create(xd.Root.Name.LocalName);
        aObject.Read(xd.Root);

        // Confirm usage of all referenced objects
        aObject.ReadReferences();

        if (aObject != null)
        {
          // Assign a unique name
          {
            // GetUniqueName is given the existing names, so a pasted copy does not clash with the
            // object it was copied from.
            aObject.Name =
              ContractsUtil.GetUniqueName(
                aObject.Name,
                this.AnalysisView.AnalysisObjects.Names,
                false);
          }

          this.AnalysisView.AnalysisObjects.Add(aObject);

          AnalysisObjectControlBase aObjCtrl = null;
          var analysisCrossTable = aObject as AnalysisCrossTable;
          if (analysisCrossTable != null)
          {
            aObjCtrl = this.AddAnalysisCrossTableControl(analysisCrossTable);
          }
          else
          {
            var analysisChart = aObject as AnalysisChart;
            if (analysisChart != null)
            {
              aObjCtrl = this.AddAnalysisChartControl(analysisChart);
            }
          }

          WpfUtil.Refresh(this);

          if (aObjCtrl != null)
          {
            this.UpdateCallback?.Invoke(aObjCtrl);

            // Select new tab
            this.SelectedItem = this.Items[this.Items.Count - 1];
          }

          this.OnObjectAdded(aObject);

          return true;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandlerCallback?.Invoke(ex, "PasteAnalysisObject", "PasteAnalysisObjectFailed");
      }

      return false;
    }
    #endregion

    #region Change Handling

    /// <summary>
    /// Each event carries the values needed to reverse the change, such as the old and new note,
    /// the old and new name, or the old and new name order.
    /// </summary>
    public event ObjectEventHandler<Tuple<AnalysisObject, string, string>> NoteChanged;          // Current Note (if any), Previous note (if any), New note
    public event ObjectEventHandler<Tuple<AnalysisObject, string, string>> ObjectRenamed;        // analysis object, prev name, new name
    public event ObjectEventHandler<AnalysisObject> ObjectAdded;                                 // Added analysis object
    /// <summary>
    /// ObjectRemoved also carries the view and the index the object was removed from.
    /// </summary>
    public event ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> ObjectRemoved;     // Removed analysis object, AnalysisView, index it was removed from
    public event ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> ObjectsReordered;    // AnalysisView, prev list, new list

    protected virtual void OnNoteChanged(AnalysisObject analysisObject, string oldNote, string newNote)
    {
      this.NoteChanged?.Invoke(this, new ObjectEventArgs<Tuple<AnalysisObject, string, string>>(new Tuple<AnalysisObject, string, string>(analysisObject, oldNote, newNote)));
    }

    protected virtual void OnObjectRenamed(AnalysisObject analysisObject, string oldName, string newName)
    {
      this.ObjectRenamed?.Invoke(this, new ObjectEventArgs<Tuple<AnalysisObject, string, string>>(new Tuple<AnalysisObject, string, string>(analysisObject, oldName, newName)));
    }

    protected virtual void OnObjectAdded(AnalysisObject analysisObject)
    {
      this.ObjectAdded?.Invoke(this, new ObjectEventArgs<AnalysisObject>(analysisObject));
    }

    protected virtual void OnObjectRemoved(AnalysisObject analysisObject, int index)
    {
      this.ObjectRemoved?.Invoke(this, new ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>>(new Tuple<AnalysisObject, AnalysisView, int>(analysisObject, this.AnalysisView, index)));
    }

    protected virtual void OnObjectsReordered(List<string> oldNames, List<string> newNames)
    {
      this.ObjectsReordered?.Invoke(this, new ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>>(new Tuple<AnalysisView, List<string>, List<string>>(this.AnalysisView, oldNames, newNames)));
    }

    #endregion

    #region Properties

    /// <summary>
    /// These callbacks are read when each control is created, so set them before SetAnalysisView,
    /// adding or pasting.
    /// </summary>
    public Action<AnalysisObjectControlBase> UpdateCallback { get; set; }
    public Action ModelChangedCallback { get; set; }
    public Action<NamedItemCollection> PropertiesChangedCallback { get; set; }
    public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToSeriesPanelCallback { get; set; }
    public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToCategoriesPanelCallback { get; set; }
    public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToColumnsPanelCallback { get; set; }
    public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToRowsPanelCallback { get; set; }
    public Func<List<DataGridColumn>, bool> CanDropDataGridColumnsToMetricsPanelCallback { get; set; }
    /// <summary>
    /// Static, so one handler serves every instance. When it is unset, caught exceptions from move,
    /// copy and paste go unreported.
    /// </summary>
    public static Action<Exception, string, string> ExceptionHandlerCallback { get; set; }
    /// <summary>
    /// These values match the string literals registered in InitializeCommands and used in both
    /// command switches.
    /// </summary>
    public const string RenameCommandName = "Rename";
    public const string AnnotateCommandName = "Annotate";
    public const string MoveLeftCommandName = "MoveLeft";
    public const string MoveRightCommandName = "MoveRight";
    public const string ReorderCommandName = "Reorder";
    public const string CopyCommandName = "Copy";
    public const string PasteCommandName = "Paste";
    public const string RemoveCommandName = "Remove";
    public const string GoToCommandName = "GoTo";

    #endregion
  }
}
