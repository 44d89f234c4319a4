using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Morph.Analysis;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Services;

namespace Views
{
  /// <summary>
  /// Shows the analysis objects (charts and cross tables) of an analysis view as tabs
  /// </summary>
  internal abstract partial class AnalysisWorkspaceView : UserControl
  {
    private LocationAndSize analysisChartDialogLocationAndSize;
    private LocationAndSize analysisCrossTableDialogLocationAndSize;
    private bool isBusy;

    public ShortcutManager Shortcuts = new ShortcutManager();

    public AnalysisWorkspaceView()
    {
      InitializeComponent();
    }

    #region Events

    /// <summary>
    /// The event that fires when the note of an object is changed
    /// </summary>
    private event ObjectEventHandler<Tuple<AnalysisObject, string, string>> ObjectNoteChanged;

    /// <summary>
    /// The event that fires when an object is renamed
    /// </summary>
    private event ObjectEventHandler<Tuple<AnalysisObject, string, string>> ObjectRenamed;
    private event ObjectEventHandler<AnalysisObject> ObjectAdded;
    private event ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> ObjectRemoved;
    private event ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> ObjectsReordered;

    public void AddNoteChangedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
    {
      ObjectNoteChanged += handler;
    }

    public void RemoveNoteChangedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
    {
      ObjectNoteChanged -= handler;
    }

    public void AddObjectRenamedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
    {
      ObjectRenamed += handler;
    }

    public void RemoveObjectRenamedHandler(ObjectEventHandler<Tuple<AnalysisObject, string, string>> handler)
    {
      ObjectRenamed -= handler;
    }

    public void AddObjectAddedHandler(ObjectEventHandler<AnalysisObject> handler)
    {
      ObjectAdded += handler;
    }

    public void RemoveObjectAddedHandler(ObjectEventHandler<AnalysisObject> handler)
    {
      ObjectAdded -= handler;
    }

    public void AddObjectRemovedHandler(ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> handler)
    {
      ObjectRemoved += handler;
    }

    public void RemoveObjectRemovedHandler(ObjectEventHandler<Tuple<AnalysisObject, AnalysisView, int>> handler)
    {
      ObjectRemoved -= handler;
    }

    public void AddObjectsReorderedHandler(ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> handler)
    {
      ObjectsReordered += handler;
    }

    public void RemoveObjectsReorderedHandler(ObjectEventHandler<Tuple<AnalysisView, List<string>, List<string>>> handler)
    {
      ObjectsReordered -= handler;
    }

    protected virtual void HandleModelChanged()
    {
      RefreshCommands();
    }
    protected virtual void HandlePropertiesChanged(NamedItemCollection properties)
    {
    }

    #endregion

    #region Properties

    protected virtual AnalysisView AnalysisView { get; }

    protected virtual MetaDataset MetaDataset { get; }

    protected virtual IDataset FilteredDataset { get; }

    public virtual LocationAndSize AnalysisChartDialogLocationAndSize => analysisChartDialogLocationAndSize;

    public virtual void SetAnalysisChartDialogLocationAndSize(LocationAndSize locationAndSize)
    {
      analysisChartDialogLocationAndSize = locationAndSize;
    }

    public virtual LocationAndSize AnalysisCrossTableDialogLocationAndSize => analysisCrossTableDialogLocationAndSize;

    public virtual void SetAnalysisCrossTableDialogLocationAndSize(LocationAndSize locationAndSize)
    {
      analysisCrossTableDialogLocationAndSize = locationAndSize;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Connects the tab control to this view, refreshes the commands and starts following the clipboard
    /// </summary>
    protected void AttachTabControl()
    {
      analysisTabControl.AnalysisObjectsPanel = this;
      // The handler is removed before the analysis view is set and added again afterwards, so
      // setting the view does not raise a selection change into this view, and calling this method
      // twice never subscribes the handler twice.
      analysisTabControl.SelectionChanged -= SelectedAnalysisChanged;
      analysisTabControl.UpdateCallback = UpdateControlAsync;
      analysisTabControl.ModelChangedCallback = HandleModelChanged;
      analysisTabControl.PropertiesChangedCallback = HandlePropertiesChanged;
      analysisTabControl.SetAnalysisView(AnalysisView);
      analysisTabControl.SelectionChanged += SelectedAnalysisChanged;
      RefreshCommands();
      // This subscribes to a shared singleton, which keeps this view alive until Shutdown removes
      // the handler.
      ClipboardMonitor.Instance.ClipboardChanged -= ClipboardOnClipboardChanged;
      ClipboardMonitor.Instance.ClipboardChanged += ClipboardOnClipboardChanged;
    }

    /// <summary>
    /// Must be called before the view is removed or there will be a memory leak
    /// </summary>
    public void Shutdown()
    {
      ClipboardMonitor.Instance.ClipboardChanged -= ClipboardOnClipboardChanged;
      analysisTabControl.Close();
    }

    /// <summary>
    /// Reorders the tabs of the analysis objects by the given list of object names
    /// </summary>
    public void ReorderObjects(List<string> names)
    {
      analysisTabControl.Reorder(names);
    }

    protected virtual void OnNoteChanged(ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
    {
      ObjectNoteChanged?.Invoke(this, e);
    }
    protected virtual void RaiseNoteChanged(AnalysisObject analysisObject, string oldNote, string newNote)
    {
      OnNoteChanged(new ObjectEventArgs<Tuple<AnalysisObject, string, string>>(
        new Tuple<AnalysisObject, string, string>(analysisObject, oldNote, newNote)));
    }
    protected virtual void OnObjectRenamed(ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
    {
      ObjectRenamed?.Invoke(this, e);
    }
    protected virtual void RaiseObjectRenamed(AnalysisObject analysisObject, string oldName, string newName)
    {
      OnObjectRenamed(new ObjectEventArgs<Tuple<AnalysisObject, string, string>>(
        new Tuple<AnalysisObject, string, string>(analysisObject, oldName, newName)));
    }
    protected virtual void OnObjectAdded(ObjectEventArgs<AnalysisObject> e)
    {
      ObjectAdded?.Invoke(this, e);
    }
    protected virtual void OnObjectRemoved(ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>> e)
    {
      ObjectRemoved?.Invoke(this, e);
    }

    protected virtual void OnObjectsReordered(ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
    {
      ObjectsReordered?.Invoke(this, e);
    }

    #endregion

    #region Shortcuts

    /// <summary>
    /// Registers the commands of the toolbar and the menus
    /// </summary>
    private void RegisterShortcuts()
    {
      // Reset runs first so loading the view more than once does not register the commands twice.
      Shortcuts.Reset();
      Shortcuts.Register(ResourceStrings.ResolveString(548665971), addButton, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548663784), addChartMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548663705), addCrossTableMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548663685), editPropertiesMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548612714), removeMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548664008), copyButton, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548663738), _selectionMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548663721), copyDataMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548663642), copyImageMenuItem, null);
      Shortcuts.Register(ResourceStrings.ResolveString(548667011), pasteMenuItem, null);
      Shortcuts.SetHostElement(this);
      Shortcuts.AddDiagramRequestedHandler(OnCanExecute);
      Shortcuts.AddTriggeredHandler(OnShortcutTriggered);
      RefreshCommands();
    }

    /// <summary>
    /// Executes the command with the given name
    /// </summary>
    private void OnShortcutTriggered(object sender, NamedValueEventArgs e)
    {
      string name = e.GetName();
      if (name == ResourceStrings.ResolveString(548663784))
      {
        AddChart();
      }
      else if (name == ResourceStrings.ResolveString(548663705))
      {
        AddCrossTable();
      }
      else if (name == ResourceStrings.ResolveString(548663685))
      {
        EditSelectedObject();
      }
      else if (name == ResourceStrings.ResolveString(548612714))
      {
        RemoveSelectedObject();
      }
      else if (name == ResourceStrings.ResolveString(548663738))
      {
        CopySelectedObject();
      }
      else if (name == ResourceStrings.ResolveString(548663721))
      {
        CopyData();
      }
      else if (name == ResourceStrings.ResolveString(548663642))
      {
        CopyImage();
      }
      else if (name == ResourceStrings.ResolveString(548667011))
      {
        Paste();
      }
    }

    /// <summary>
    /// Determines whether the command with the given name is enabled
    /// </summary>
    private void OnCanExecute(object sender, StatusEventArgs e)
    {
      string name = e.GetMessage();
      // The add button and both add menu items share the same check, as do the copy button and the
      // copy selection item.
      if (name == ResourceStrings.ResolveString(548665971)
        || name == ResourceStrings.ResolveString(548663784)
        || name == ResourceStrings.ResolveString(548663705))
      {
        e.SetIsHandled(CanAdd());
      }
      else if (name == ResourceStrings.ResolveString(548663685))
      {
        e.SetIsHandled(CanEditProperties());
      }
      else if (name == ResourceStrings.ResolveString(548612714))
      {
        e.SetIsHandled(CanRemove());
      }
      else if (name == ResourceStrings.ResolveString(548664008)
        || name == ResourceStrings.ResolveString(548663738))
      {
        e.SetIsHandled(CanCopy());
      }
      else if (name == ResourceStrings.ResolveString(548663721))
      {
        e.SetIsHandled(CanCopyData());
      }
      else if (name == ResourceStrings.ResolveString(548663642))
      {
        e.SetIsHandled(CanCopyImage());
      }
      else if (name == ResourceStrings.ResolveString(548667011))
      {
        e.SetIsHandled(CanPaste());
      }
      else
      {
        // Commands not listed here are reported as enabled.
        e.SetIsHandled(true);
      }
    }

    /// <summary>
    /// Asks all registered commands for their current state
    /// </summary>
    public void RefreshCommands()
    {
      Shortcuts.RequestAll();
    }

    #endregion

    #region AnalysisWorkspaceView event handling

    private void AnalysisWorkspaceViewLoaded(object sender, RoutedEventArgs e)
    {
      RegisterShortcuts();
    }
    private void AnalysisWorkspaceViewUnloaded(object sender, RoutedEventArgs e)
    {
      // Unloading clears the shortcuts; Loaded registers them again, so a view that is unloaded
      // and reloaded keeps working.
      Shortcuts.Clear3();
    }

    private void SelectedAnalysisChanged(object sender, SelectionChangedEventArgs e)
    {
      // With no selected tab the analysis view's selected object is set to null.
      AnalysisView.SelectedAnalysisObject = GetSelectedControl()?.AnalysisObject;
      RefreshCommands();
    }

    private void AnalysisObjectRenamed(object sender, ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
    {
      HandleModelChanged();
      OnObjectRenamed(e);
    }

    private void AnalysisObjectAdded(object sender, ObjectEventArgs<AnalysisObject> e)
    {
      HandleModelChanged();
      OnObjectAdded(e);
    }

    private void AnalysisObjectRemoved(object sender, ObjectEventArgs<Tuple<AnalysisObject, AnalysisView, int>> e)
    {
      HandleModelChanged();
      OnObjectRemoved(e);
    }

    private void AnalysisObjectsReordered(object sender, ObjectEventArgs<Tuple<AnalysisView, List<string>, List<string>>> e)
    {
      HandleModelChanged();
      OnObjectsReordered(e);
    }

    private void AnalysisNoteChanged(object sender, ObjectEventArgs<Tuple<AnalysisObject, string, string>> e)
    {
      HandleModelChanged();
      OnNoteChanged(e);
    }

    private void ClipboardOnClipboardChanged(object sender, EventArgs e)
    {
      RefreshCommands();
    }

    /// <summary>
    /// Sets the header of the copy menu item when the copy menu opens
    /// </summary>
    private void ClearMenuAddListItemClick(object sender, RoutedEventArgs e)
    {
      // The header names the type of the selected object only when the tab control reports that
      // copying is possible; otherwise a generic label is shown.
      _selectionMenuItem.Header = analysisTabControl.CanCopy ? string.Format(Localizer.Localize("CopyName"), analysisTabControl.SelectedObject.TypeName) : Localizer.Localize("CopyGeneric");
    }

    /// <summary>
    /// Determines if adding a chart or a cross table is enabled
    /// </summary>
    public bool CanAdd()
    {
      return !IsBusy();
    }
    /// <summary>
    /// Determines if editing the properties is enabled
    /// </summary>
    public bool CanEditProperties()
    {
      return !IsBusy() && GetSelectedControl() != null;
    }
    /// <summary>
    /// Determines if Remove in the context menu is enabled
    /// </summary>
    public bool CanRemove()
    {
      return !IsBusy() && GetSelectedControl() != null;
    }

    /// <summary>
    /// Determines if Copy in the context menu is enabled
    /// </summary>
    public bool CanCopy()
    {
      return !IsBusy() && GetSelectedControl() != null;
    }
    public bool CanCopyData()
    {
      // CanCopy runs first, so GetSelectedControl is known to be non-null when CanCopyData is
      // read.
      return CanCopy() && GetSelectedControl().CanCopyData;
    }
    public bool CanCopyImage()
    {
      return CanCopy() && GetSelectedControl().CanCopyImage;
    }
    /// <summary>
    /// Determines if Paste is enabled
    /// </summary>
    public bool CanPaste()
    {
      return !IsBusy() && analysisTabControl.CanPaste;
    }

    /// <summary>
    /// Creates a new chart tab
    /// </summary>
    public AnalysisChartControl AddChart()
    {
      return analysisTabControl.AddChart();
    }
    /// <summary>
    /// Creates a new crosstable tab
    /// </summary>
    public CrossTableAnalysisControl AddCrossTable()
    {
      return analysisTabControl.AddCrossTable();
    }


    public AnalysisChartControl AddChart(AnalysisChart analysisObject)
    {
      AnalysisChartControl result = analysisTabControl.AddChart(analysisObject);
      // Unlike the parameterless overloads, adding an existing object notifies model changes here.
      HandleModelChanged();
      return result;
    }
    /// <summary>
    /// Creates a new crosstable tab for the given cross table
    /// </summary>
    public CrossTableAnalysisControl AddCrossTable(AnalysisCrossTable analysisObject)
    {
      CrossTableAnalysisControl result = analysisTabControl.AddCrossTable(analysisObject);
      HandleModelChanged();
      return result;
    }

    /// <summary>
    /// Edits the properties of the currently selected analysis object
    /// </summary>
    private void EditSelectedObject()
    {
      if (GetSelectedControl() != null)
      {
        EditObjectPropertiesAsync();
      }
    }

    /// <summary>
    /// Removes the currently selected analysis object
    /// </summary>
    private void RemoveSelectedObject()
    {
      analysisTabControl.RemoveSelectedObject();
    }

    /// <summary>
    /// Copies the currently selected analysis object
    /// </summary>
    private void CopySelectedObject()
    {
      analysisTabControl.Copy();
    }
    private void CopyData()
    {
      GetSelectedControl()?.CopyData();
    }

    private void CopyImage()
    {
      GetSelectedControl()?.CopyImage();
    }

    /// <summary>
    /// Pastes the analysis object if possible
    /// </summary>
    public void Paste()
    {
      // The model is reported as changed only when the paste actually added something.
      if (analysisTabControl.Paste())
      {
        HandleModelChanged();
      }
    }

    // The names the workspace analysis host calls on the analysis panel's objects panel.

    public void PasteAnalysisObject() => Paste();

    public void NewChart() => AddChart();

    public void NewCrossTab() => AddCrossTable();

    /// <summary>Makes the object the active one of the panel.</summary>
    public void SetAnalysisContent(AnalysisObject analysisObject) => SetSelectedObject(analysisObject);

    /// <summary>Moves the keyboard focus to the control of the active object.</summary>
    public void FocusOnAnalysisContent() => GetSelectedObjectControl()?.Focus();

    public void RemoveAnalysisObject(AnalysisObject analysisObject) => RemoveObject(analysisObject);

    public void ShowTabForObject(AnalysisObject analysisObject)
    {
      // The tab is passed to RemoveTab with false; this method removes nothing else itself.
      AnalysisObjectTab tabItem = analysisTabControl.FindTabItemByObject(analysisObject);
      analysisTabControl.RemoveTab(tabItem, false);
    }

    public void RemoveObject(AnalysisObject analysisObject)
    {
      analysisTabControl.RemoveObject(analysisObject);
    }

    public void UpdateTabTitle(AnalysisObject analysisObject)
    {
      // This assumes the object has a tab; FindTabItemByObject returning null would throw here.
      analysisTabControl.FindTabItemByObject(analysisObject).Title = analysisObject.Name;
    }

    /// <summary>
    /// Shows the properties dialog of the selected object and reports a changed name or note
    /// </summary>
    public async void EditObjectPropertiesAsync()
    {
      // The dialogs edit the selected object, so its name and note are captured before they are
      // shown in order to tell afterwards whether either changed.
      if (GetSelectedObject() != null)
      {
        string originalName = GetSelectedObject().Name;
        string originalNote = GetSelectedObject().Note;

        bool result = false;
        if (GetSelectedChartControl() != null)
        {
          result = ShowChartPropertiesDialog();
        }
        else if (GetSelectedCrossTableControl() != null)
        {
          result = ShowCrossTablePropertiesDialog();
        }

        // The control is recalculated only when the dialog returns true; the name and note checks
        // below still run when it returns false.
        if (result)
        {
          // This await means EditObjectPropertiesAsync returns to its caller before the rename and
          // note events fire.
          await GetSelectedControl().Update();
          HandleModelChanged();
        }

        //Set the name and fire an event if the name is edited
        if (GetSelectedObject().Name != originalName)
        {
          analysisTabControl.GetSelectedTab().Title = GetSelectedObject().Name;
          RaiseObjectRenamed(GetSelectedObject(), originalName, GetSelectedObject().Name);
        }

        //set the note and fire an event if the note is edited
        if (GetSelectedObject().Note != originalNote)
        {
          RaiseNoteChanged(GetSelectedObject(), originalNote, GetSelectedObject().Note);
        }
      }
    }
    #endregion

    protected virtual bool ShowChartPropertiesDialog()
    {
      return DialogBase.ShowChartDialog(GetSelectedChartControl().GetAnalysisChart(), GetSelectedChartControl().MetaDataset, AnalysisView, AnalysisChartDialogLocationAndSize, Window.GetWindow(this));
    }

    protected virtual bool ShowCrossTablePropertiesDialog()
    {
      return TableWindowBase.ShowCrossTableDialog(GetSelectedCrossTableControl().GetAnalysisTable(), GetSelectedCrossTableControl().MetaDataset, AnalysisView, AnalysisCrossTableDialogLocationAndSize, Window.GetWindow(this));
    }

    #region Selection

    public AnalysisObject GetSelectedObject()
    {
      return analysisTabControl.SelectedObject;
    }

    public void SetSelectedObject(AnalysisObject analysisObject)
    {
      analysisTabControl.SelectedObject = analysisObject;
    }

    public AnalysisObjectControlBase GetSelectedObjectControl()
    {
      return analysisTabControl.SelectedObjectControl;
    }


    protected AnalysisObjectControlBase GetSelectedControl()
    {
      return analysisTabControl.SelectedObjectControl;
    }


    protected CrossTableAnalysisControl GetSelectedCrossTableControl()
    {
      return GetSelectedControl() as CrossTableAnalysisControl;
    }

    protected AnalysisChartControl GetSelectedChartControl()
    {
      return GetSelectedControl() as AnalysisChartControl;
    }

    public List<AnalysisObjectControlBase> GetObjectControls()
    {
      return analysisTabControl.AnalysisObjectControls;
    }

    #endregion

    #region Updating

    /// <summary>
    /// Marks all analysis objects as not calculated, then recalculates the selected one first and the rest after it
    /// </summary>
    public async Task UpdateControlsAsync()
    {
      SetIsBusy(true);
      try
      {
        // The tab list is copied before any await so both passes walk the same snapshot even if tabs
        // are added or removed while an update is running.
        List<AnalysisObjectTab> tabs = analysisTabControl.GetTabItems().Cast<AnalysisObjectTab>().ToList();
        foreach (var analysisChart in tabs)
        {
          analysisChart.GetAnalysisControl().Cancel();
          analysisChart.GetAnalysisControl().Clear();
          analysisChart.GetAnalysisControl().IsUpdated = false;
          analysisChart.GetAnalysisControl().ShowUncalculatedIndicator();
        }

        // The selected tab is recalculated first so the user sees the visible result as early as
        // possible; the second pass skips it because its IsUpdated flag is then already set.
        if (analysisTabControl.SelectedItem is AnalysisObjectTab selectedItem && !selectedItem.GetAnalysisControl().IsUpdated)
        {
          await selectedItem.GetAnalysisControl().Update(MetaDataset, FilteredDataset);
          RefreshCommands();
        }
        // Controls are updated one at a time and in tab order; each await finishes before the next
        // control starts.
        foreach (var analysisChart in tabs)
        {
          if (!analysisChart.GetAnalysisControl().IsUpdated)
          {
            await analysisChart.GetAnalysisControl().Update(MetaDataset, FilteredDataset);
            // Commands are refreshed after each control so copy data and copy image follow the state
            // of the selected control as soon as it has been recalculated.
            RefreshCommands();
          }
        }
      }
      finally
      {
        // Busy is cleared only after the last control is updated, so add, edit, remove, copy and
        // paste stay disabled for the whole run; it is cleared also when an update throws.
        SetIsBusy(false);
      }
    }

    /// <summary>
    /// Recalculates a single analysis object control
    /// </summary>
    public async void UpdateControlAsync(AnalysisObjectControlBase control)
    {
      await control.Update(MetaDataset, FilteredDataset);
      RefreshCommands();
    }

    /// <summary>
    /// Updates every analysis object control that uses one of the given columns
    /// </summary>
    /// <param name="metaColumns"></param>
    public void UpdateControlsUsingColumns(IEnumerable<MetaColumn> metaColumns)
    {
      // A control that uses several of the given columns is kept only once in the set, so it is
      // updated only once.
      HashSet<AnalysisObjectControlBase> analysisObjects = new HashSet<AnalysisObjectControlBase>();

      foreach (AnalysisObjectControlBase chart in GetObjectControls())
      {
        foreach (MetaColumn metaColumn in metaColumns)
        {
          if (chart.UsesMetaColumn(metaColumn) && !analysisObjects.Contains(chart))
          {
            analysisObjects.Add(chart);
          }
        }
      }

      foreach (var control in analysisObjects)
      {
        // The returned tasks are not awaited, so these updates run concurrently and the busy flag
        // and commands are not changed here.
        control.Update();
      }

    }

    public bool IsBusy()
    {
      return isBusy;
    }

    private void SetIsBusy(bool busy)
    {
      // Every change of the busy flag refreshes all commands, because all Can methods except the
      // copy data and copy image checks depend on it directly and those two depend on it through
      // CanCopy.
      isBusy = busy;
      RefreshCommands();
    }

    #endregion
  }
}
