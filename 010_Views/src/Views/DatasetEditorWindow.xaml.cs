/*
 * Shows a modal dialog in which a dataset is edited in a grid. The dataset comes from the caller,
 * a local file or a server path, and on confirm it is written back to that file or server path,
 * or, for a new dataset, only handed back to the caller. The static entry points create the
 * window, set the path, read-only flag or dataset, and show it. On load the window imports the
 * data, wraps its fields in an editable dataset and attaches it to the grid. Grid callbacks and
 * edit-bar events all end in RefreshCommands and UpdateControls, named commands run through
 * OnCanExecute and ExecuteCommand, and import, export and upload share one cancellation source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed partial class DatasetEditorWindow : DialogWindowBase
  {
    /// <summary>
    /// Result handed back to the caller; save replaces it with a snapshot of the grid's contents,
    /// and the entry points clear it after reading it.
    /// </summary>
    private Morph.FSContracts.Dataset dataset;
    /// <summary>
    /// Analysis view that came with the imported data; it is passed to file and server export and
    /// dropped in OnClosed.
    /// </summary>
    private AnalysisView analysisView;
    /// <summary>
    /// Set only after a successful save, just before DialogResult closes the window, so OnClosing
    /// skips the unsaved-changes question.
    /// </summary>
    private bool isAccepted;
    /// <summary>
    /// True between the grid's edit-start and edit-finish callbacks; while set, UpdateControls
    /// disables the panels and OnCanExecute reports every command unavailable.
    /// </summary>
    private bool isEditing;
    /// <summary>
    /// Replaced at the start of each import, build, export or upload, after CancelPendingWork has
    /// cancelled the previous one.
    /// </summary>
    private CancellationTokenSource cancellationSource;
    /// <summary>
    /// When true, IsNewDataset and IsLocalFile both return false, so import, save and the save
    /// button all take the server branch whatever the path is.
    /// </summary>
    private bool isReadOnly;
    private string datasetName = ResourceStrings.ResolveString(548649332);
    public ShortcutManager shortcutManager = new ShortcutManager();
    /// <summary>
    /// Height of the edit-bar row while expanded; it is updated by splitter drags, restored and
    /// persisted through the settings, and defaults to 100.
    /// </summary>
    private GridLength editBarHeight = new GridLength(100.0);
    /// <summary>
    /// An empty path means a new dataset, unless the window is read-only.
    /// </summary>
    private string filePath = string.Empty;

    public DatasetEditorWindow()
    {
      // InitializeComponent must run first because everything below uses the named elements it
      // creates.
      this.InitializeComponent();
      this.DatasetGrid.ColumnHeaderContextMenu = (ContextMenu) this.DatasetGrid.Resources["ColumnHeaderContextMenu"];
      this.DatasetGrid.RowHeaderContextMenu = (ContextMenu) this.DatasetGrid.Resources["RowHeaderContextMenu"];
      this.RegisterShortcuts();
      // Each grid notification ends in RefreshCommands and UpdateControls, so command states and
      // panel layout follow every selection, cell or data change.
      this.DatasetGrid.SetOnSelectionChanged(new System.Action(this.OnGridSelectionChanged));
      this.DatasetGrid.SetOnCellChanged(new System.Action(this.OnGridCellChanged));
      this.DatasetGrid.SetOnDataChanged((System.Action) (() =>
      {
        this.RefreshCommands();
        this.UpdateControls();
      }));
      this.DatasetGrid.SetOnEditStarting(new System.Action(this.OnEditStarting));
      this.DatasetGrid.SetOnEditFinished(new System.Action(this.OnEditFinished));
      // The selection summary reads its selection straight from the grid.
      this.SelectionSummary.SetModel(this.DatasetGrid);
    }

    public Morph.FSContracts.Dataset GetDataset() => this.dataset;

    public void SetDataset(Morph.FSContracts.Dataset value) => this.dataset = value;

    public Morph.CSContracts.Analysis.AnalysisView GetAnalysisView() => this.analysisView;

    public void SetAnalysisView(Morph.CSContracts.Analysis.AnalysisView value) => this.analysisView = value;

    public string GetDatasetName() => this.datasetName;

    public void SetDatasetName(string value) => this.datasetName = value;

    /// <summary>
    /// Example: not read-only with path "" is new; not read-only with path "x.csv" is local;
    /// read-only is neither, whatever the path.
    /// </summary>
    private bool IsNewDataset() => !this.IsReadOnly() && string.IsNullOrEmpty(this.GetFilePath());

    private bool IsLocalFile() => !this.IsReadOnly() && !string.IsNullOrEmpty(this.GetFilePath());

    protected override bool HasMaximizeButton => true;

    protected override void OnInitialized(System.EventArgs e)
    {
      base.OnInitialized(e);
      // Manual sizing stops the window from following its content size, so the size restored by
      // LoadSettings stays in effect.
      this.ResizeMode = ResizeMode.CanResizeWithGrip;
      this.SizeToContent = SizeToContent.Manual;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // Running work and any grid edit are cancelled before the question is asked; answering no
      // cancels the close, but that work stays cancelled.
      this.CancelPendingWork();
      // The question is only asked when the grid has undoable edits and the close did not come
      // from a successful save.
      if (this.DatasetGrid.CanUndoEdit() && !this.isAccepted && !MessageDialogs.ConfirmYesNo(ResourceStrings.ResolveString(548473974), (Window) this))
        e.Cancel = true;
      base.OnClosing(e);
    }

    protected override void OnClosed(System.EventArgs e)
    {
      // Settings are written before the grid is reset, while the edit bar still reports its state.
      this.SaveSettings();
      this.DatasetGrid.ResetView();
      this.SetAnalysisView(null);
      this.shortcutManager.Clear3();
      base.OnClosed(e);
    }

    /// <summary>
    /// Import runs first; if it fails or is cancelled, no dataset is ever attached, so the grid
    /// stays disabled through UpdateControls.
    /// </summary>
    private async void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
      // The save button depends only on the path and read-only flag, so it can be set before any
      // data is loaded.
      this.UpdateSaveButton();
      this.LoadSettings();
      if (!await this.ImportAsync())
        return;
      Morph.CSContracts.EditableDataset.EditableDataset editableDataset = null;
      if (this.GetDataset() != null)
        editableDataset = await Morph.CSContracts.EditableDataset.EditableDataset.Create(this.GetDataset().Fields);
      this.DatasetGrid.AttachDataset(editableDataset);
    }

    /// <summary>
    /// Headers use a singular label for one selected column, otherwise a label built around the
    /// count, so three columns give a text with "3" between the two resolved parts.
    /// </summary>
    private void ColumnHeaderMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
    {
      if (this.DatasetGrid.CanInsertColumn())
      {
        if (this.DatasetGrid.GetSelectedColumnIndices().Count == 1)
          ((HeaderedItemsControl) this.InsertColumnsMenuItem).Header = (object) ResourceStrings.ResolveString(548473918);
        else
          global::ControlFactory.SetMenuItemHeader(this.InsertColumnsMenuItem, ResourceStrings.ResolveString(548596972), this.DatasetGrid.GetSelectedColumnIndices().Count.ToString(), ResourceStrings.ResolveString(548473898), false);
      }
      // With no columns selected, the delete item keeps whatever header it last had.
      if (!this.DatasetGrid.HasSelectedColumns())
        return;
      if (this.DatasetGrid.GetSelectedColumnIndices().Count == 1)
        ((HeaderedItemsControl) this.DeleteColumnsMenuItem).Header = (object) ResourceStrings.ResolveString(548471772);
      else
        global::ControlFactory.SetMenuItemHeader(this.DeleteColumnsMenuItem, ResourceStrings.ResolveString(548658810), this.DatasetGrid.GetSelectedColumnIndices().Count.ToString(), ResourceStrings.ResolveString(548473898), false);
    }

    private void RowHeaderMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
    {
      // Same scheme as the column menu: a singular label for one row, a count-based label for
      // several.
      if (!this.DatasetGrid.HasSelectedRows())
        return;
      if (this.DatasetGrid.GetSelectedRowIndices().Count == 1)
        ((HeaderedItemsControl) this.DeleteRowsMenuItem).Header = (object) ResourceStrings.ResolveString(548471752);
      else
        global::ControlFactory.SetMenuItemHeader(this.DeleteRowsMenuItem, ResourceStrings.ResolveString(548658810), this.DatasetGrid.GetSelectedRowIndices().Count.ToString(), ResourceStrings.ResolveString(548471799), false);
    }

    /// <summary>
    /// Keeping the dragged height lets UpdateControls restore it when the bar is expanded again and
    /// lets SaveSettings persist it.
    /// </summary>
    private void EditBarSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) => this.editBarHeight = this.SplitterRow.Height;

    private void CellEditBar_ColumnRenamed(object sender, StringEventArgs e) => this.DatasetGrid.RenameColumn(e.Value);

    private void OnGridSelectionChanged()
    {
      this.SelectionSummary.RefreshResults();
      this.RefreshCommands();
      this.UpdateControls();
    }

    private void OnGridCellChanged()
    {
      // The edit bar gets the selected cell together with its column's meta information, so
      // renames and value changes can flow back to the grid.
      this.CellEditBar.SetCell(this.DatasetGrid.GetSelectedCell(), this.DatasetGrid.GetSelectedMetaColumn());
      this.RefreshCommands();
      this.UpdateControls();
    }

    private void OnEditStarting()
    {
      this.isEditing = true;
      this.RefreshCommands();
      this.UpdateControls();
    }

    private void OnEditFinished()
    {
      this.isEditing = false;
      this.RefreshCommands();
      this.UpdateControls();
    }

    /// <summary>
    /// Panels are enabled only when a dataset is attached and no edit is running. During an edit
    /// the method stops after disabling them, so the layout stays as it was until the edit
    /// finishes.
    /// </summary>
    private void UpdateControls()
    {
      WpfUtil.EnableControls(this.DatasetGrid.GetDataset() != null && !this.isEditing, this.DatasetGrid, this.CellEditBar, this.SelectionSummary);
      if (this.isEditing)
        return;
      // Edit bar shows when a cell is selected, the splitter only when the bar is expanded, the
      // summary with a column selection, and the hint when there is neither a cell nor a column
      // selection.
      WpfUtil.SetVisibility(this.DatasetGrid.GetSelectedCell() != null, this.CellEditBar);
      WpfUtil.SetVisibility(this.CellEditBar.ActualIsExpanded, this.EditBarSplitter);
      WpfUtil.SetVisibility(this.DatasetGrid.HasColumnSelection(), this.SelectionSummary);
      WpfUtil.SetVisibility(this.DatasetGrid.GetSelectedCell() == null && !this.DatasetGrid.HasColumnSelection(), this.HintText);
      // Collapsed, the row is a fixed 28 units high; expanded, it uses the last dragged or loaded
      // height, which defaults to 100.
      this.SplitterRow.Height = !this.CellEditBar.ActualIsExpanded ? new System.Windows.GridLength(28.0) : this.editBarHeight;
      this.CellEditBar.BorderThickness = this.CellEditBar.ActualIsExpanded ? new System.Windows.Thickness(0.0, 0.0, 0.0, 1.0) : new System.Windows.Thickness(0.0);
      this.UpdateHintText();
    }

    private void UpdateHintText()
    {
      // Same condition that makes HintText visible; otherwise the text is cleared.
      if (this.DatasetGrid.GetSelectedCell() == null && !this.DatasetGrid.HasColumnSelection())
      {
        System.Windows.Controls.TextBlock hintText = this.HintText;
        string str;
        // With rows selected the hint is the count followed by a resolved suffix, so 4 rows give
        // "4" plus that suffix.
        if (!this.DatasetGrid.HasRowSelection())
          str = ResourceStrings.ResolveString(548471788);
        else
          str = $"{this.DatasetGrid.GetSelectedRowIndices().Count}{ResourceStrings.ResolveString(548471691)}";
        hintText.Text = str;
      }
      else
        this.HintText.Text = string.Empty;
    }

    private void CancelPendingWork()
    {
      // Null before the first operation, hence the conditional call.
      this.cancellationSource?.Cancel();
      // Any edit open in the grid is abandoned along with the background work.
      this.DatasetGrid.CancelPendingEdit();
    }

    /// <summary>
    /// Each command is a resolved name bound to one or more elements, some with a key gesture and
    /// some with none. Dispatch compares these same names in OnCanExecute and ExecuteCommand, so a
    /// name must match in all three places. A name that OnCanExecute does not test falls to its
    /// default and is always available.
    /// </summary>
    private void RegisterShortcuts()
    {
      this.shortcutManager.Register(ResourceStrings.ResolveString(548577985), (UIElement) this.EditButton, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Z, System.Windows.Input.ModifierKeys.Control));
      this.shortcutManager.Register(ResourceStrings.ResolveString(548578038), (UIElement) this.DeleteButton, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.Y, System.Windows.Input.ModifierKeys.Control));
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474380), (UIElement) this.InsertRowButton, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.R, System.Windows.Input.ModifierKeys.Control));
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474412), (UIElement) this.FillButton, new System.Windows.Input.KeyGesture(System.Windows.Input.Key.I, System.Windows.Input.ModifierKeys.Control));
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474355), (UIElement) this.InsertColumnsMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474271), (UIElement) this.ExportButton, (System.Windows.Input.KeyGesture) null);
      // The array form binds one name to two elements, so both share the same availability and
      // action.
      this.shortcutManager.Register(ResourceStrings.ResolveString(548667011), new UIElement[] { this.SortAscendingButton, this.CopyAllMenuItem });
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474428), new UIElement[] { this.SortDescendingButton, this.DeleteRowsMenuItem });
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474329), new UIElement[] { this.FilterButton, this.DeleteColumnsMenuItem });
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474254), (UIElement) this.LoadMoreButton, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548572971), (UIElement) this.CopyMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474205), (UIElement) this.CopyColumnsMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474187), (UIElement) this.CopyColumnsFullMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474222), (UIElement) this.ResetSelectionMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474284), (UIElement) this.CopyRowsMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474174), (UIElement) this.CopyRowsFullMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474149), (UIElement) this.SelectAllMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474064), (UIElement) this.PasteMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474107), (UIElement) this.InsertRowBelowMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474001), (UIElement) this.InsertColumnLeftMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474134), (UIElement) this.UndoMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474042), (UIElement) this.PasteColumnsMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474086), (UIElement) this.PasteRowsMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548473932), (UIElement) this.MoveColumnLeftMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474019), (UIElement) this.MoveColumnRightMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474301), (UIElement) this.MoveRowUpMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474310), (UIElement) this.MoveRowDownMenuItem, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548474391), (UIElement) this.SaveButton, (System.Windows.Input.KeyGesture) null);
      this.shortcutManager.Register(ResourceStrings.ResolveString(548651677), (UIElement) this.CloseButton, (System.Windows.Input.KeyGesture) null);
      // The host is set and both handlers are attached before the first refresh, so the initial
      // states are computed through OnCanExecute.
      this.shortcutManager.SetHostElement(this);
      this.shortcutManager.AddDiagramRequestedHandler(new global::CanExecuteHandler(this.OnCanExecute));
      this.shortcutManager.AddTriggeredHandler(new CommandExecutedHandler((object sender, NamedValueEventArgs e) => this.ExecuteCommand(e)));
      this.RefreshCommands();
    }

    /// <summary>
    /// Called after every state change so the enabled state of all registered commands is
    /// recomputed.
    /// </summary>
    public void RefreshCommands() => this.shortcutManager.RequestAll();

    private void OnCanExecute(object sender, StatusEventArgs e)
    {
      // While a cell edit is open every command reports unavailable, which keeps grid actions from
      // running in the middle of an edit.
      if (this.isEditing)
      {
        e.SetIsHandled(false);
        return;
      }
      // The message is the command name; each branch reports availability through SetIsHandled,
      // using a grid predicate or CanSave/CanConfirm.
      string name = e.GetMessage();
      if (name == ResourceStrings.ResolveString(548577985))
        e.SetIsHandled(this.DatasetGrid.CanUndoEdit());
      else if (name == ResourceStrings.ResolveString(548578038))
        e.SetIsHandled(this.DatasetGrid.CanRedoEdit());
      else if (name == ResourceStrings.ResolveString(548474391))
        e.SetIsHandled(this.CanSave());
      else if (name == ResourceStrings.ResolveString(548474428))
        e.SetIsHandled(this.DatasetGrid.HasSelectedRows());
      else if (name == ResourceStrings.ResolveString(548474380))
        e.SetIsHandled(this.DatasetGrid.CanInsertRow());
      else if (name == ResourceStrings.ResolveString(548474329))
        e.SetIsHandled(this.DatasetGrid.HasSelectedColumns());
      else if (name == ResourceStrings.ResolveString(548474412))
        e.SetIsHandled(this.DatasetGrid.CanInsertColumn());
      else if (name == ResourceStrings.ResolveString(548474310))
        e.SetIsHandled(this.DatasetGrid.CanMoveRowDown());
      else if (name == ResourceStrings.ResolveString(548474254))
        e.SetIsHandled(this.DatasetGrid.IsRowSelectionDisabled());
      else if (name == ResourceStrings.ResolveString(548474271))
        e.SetIsHandled(this.DatasetGrid.CanInsertCells());
      else if (name == ResourceStrings.ResolveString(548474301))
        e.SetIsHandled(this.DatasetGrid.CanMoveRowUp());
      else if (name == ResourceStrings.ResolveString(548572971))
        e.SetIsHandled(this.DatasetGrid.CanDeleteSelection());
      else if (name == ResourceStrings.ResolveString(548474284))
        e.SetIsHandled(this.DatasetGrid.CanCopyRows());
      else if (name == ResourceStrings.ResolveString(548474222))
        e.SetIsHandled(this.DatasetGrid.CanCutColumns());
      else if (name == ResourceStrings.ResolveString(548474134))
        e.SetIsHandled(this.DatasetGrid.CanInsertColumnRight());
      else if (name == ResourceStrings.ResolveString(548474149))
        e.SetIsHandled(this.DatasetGrid.CanCutRows());
      else if (name == ResourceStrings.ResolveString(548474064))
        e.SetIsHandled(this.DatasetGrid.CanInsertRowAbove());
      else if (name == ResourceStrings.ResolveString(548474107))
        e.SetIsHandled(this.DatasetGrid.CanInsertRowBelow());
      else if (name == ResourceStrings.ResolveString(548474086))
        e.SetIsHandled(this.DatasetGrid.CanPasteRows());
      else if (name == ResourceStrings.ResolveString(548474001))
        e.SetIsHandled(this.DatasetGrid.CanInsertColumnLeft());
      else if (name == ResourceStrings.ResolveString(548474019))
        e.SetIsHandled(this.DatasetGrid.CanMoveColumnRight());
      else if (name == ResourceStrings.ResolveString(548474042))
        e.SetIsHandled(this.DatasetGrid.CanPasteCells());
      else if (name == ResourceStrings.ResolveString(548474355))
        e.SetIsHandled(this.DatasetGrid.CanInsertColumn());
      else if (name == ResourceStrings.ResolveString(548667011))
        e.SetIsHandled(this.DatasetGrid.CanPasteText());
      else if (name == ResourceStrings.ResolveString(548474205))
        e.SetIsHandled(this.DatasetGrid.CanCopyColumns());
      else if (name == ResourceStrings.ResolveString(548474187))
        e.SetIsHandled(this.DatasetGrid.CanCopyColumns());
      else if (name == ResourceStrings.ResolveString(548474174))
        e.SetIsHandled(this.DatasetGrid.CanCopyRows());
      else if (name == ResourceStrings.ResolveString(548473932))
        e.SetIsHandled(this.DatasetGrid.CanMoveColumnLeft());
      else if (name == ResourceStrings.ResolveString(548651677))
        e.SetIsHandled(this.CanConfirm());
      else
        e.SetIsHandled(true);
    }

    /// <summary>
    /// Event handler for triggered commands; exceptions from the awaited grid calls go to the
    /// dispatcher because the method is async void. Only undo, redo and the first row insertion are
    /// awaited. A name with no branch does nothing.
    /// </summary>
    private async void ExecuteCommand(NamedValueEventArgs e)
    {
      string name = e.GetName();
      if (name == ResourceStrings.ResolveString(548577985))
        await this.DatasetGrid.UndoAsync();
      else if (name == ResourceStrings.ResolveString(548578038))
        await this.DatasetGrid.RedoAsync();
      else if (name == ResourceStrings.ResolveString(548474391))
        this.ApplyResult();
      else if (name == ResourceStrings.ResolveString(548474380))
        await this.DatasetGrid.InsertRowBelowAsync();
      else if (name == ResourceStrings.ResolveString(548474428))
        this.DatasetGrid.RemoveSelectedRows();
      else if (name == ResourceStrings.ResolveString(548474412))
        this.DatasetGrid.InsertColumns(1);
      else if (name == ResourceStrings.ResolveString(548474329))
        this.DatasetGrid.RemoveSelectedColumns();
      else if (name == ResourceStrings.ResolveString(548474310))
        this.DatasetGrid.MoveRowDown();
      else if (name == ResourceStrings.ResolveString(548474271))
        this.DatasetGrid.PasteWithOptionsAsync();
      else if (name == ResourceStrings.ResolveString(548474254))
        this.DatasetGrid.SelectRow(1000);
      else if (name == ResourceStrings.ResolveString(548474301))
        this.DatasetGrid.MoveRowUp();
      else if (name == ResourceStrings.ResolveString(548572971))
        this.DatasetGrid.DeleteSelection();
      else if (name == ResourceStrings.ResolveString(548474284))
        this.DatasetGrid.CopyRows(false);
      else if (name == ResourceStrings.ResolveString(548474222))
        this.DatasetGrid.ResetSelection();
      else if (name == ResourceStrings.ResolveString(548474134))
        this.DatasetGrid.InsertColumnRight();
      else if (name == ResourceStrings.ResolveString(548474149))
        this.DatasetGrid.SelectAll();
      else if (name == ResourceStrings.ResolveString(548474064))
        this.DatasetGrid.InsertRowAboveAsync();
      else if (name == ResourceStrings.ResolveString(548474107))
        this.DatasetGrid.InsertRowBelow();
      else if (name == ResourceStrings.ResolveString(548474086))
        this.DatasetGrid.PasteRowsAsync();
      else if (name == ResourceStrings.ResolveString(548474001))
        this.DatasetGrid.InsertColumnLeft();
      else if (name == ResourceStrings.ResolveString(548474042))
        this.DatasetGrid.PasteColumnsAsync();
      else if (name == ResourceStrings.ResolveString(548474019))
        this.DatasetGrid.MoveColumnRight();
      else if (name == ResourceStrings.ResolveString(548474355))
        this.DatasetGrid.InsertColumns(this.DatasetGrid.GetSelectedColumnIndices().Count);
      else if (name == ResourceStrings.ResolveString(548667011))
        this.PasteData();
      else if (name == ResourceStrings.ResolveString(548474205))
        this.DatasetGrid.CopyColumns(false);
      else if (name == ResourceStrings.ResolveString(548474187))
        this.DatasetGrid.CopyColumns(true);
      else if (name == ResourceStrings.ResolveString(548474174))
        this.DatasetGrid.CopyRows(true);
      else if (name == ResourceStrings.ResolveString(548473932))
        this.DatasetGrid.MoveColumnLeft();
    }

    /// <summary>
    /// Label and image follow the mode: new dataset, local file, or server, which includes
    /// read-only windows.
    /// </summary>
    private void UpdateSaveButton()
    {
      if (this.IsNewDataset())
      {
        this.SaveButton.Text = ResourceStrings.ResolveString(548471734);
        this.SaveButton.Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548612624));
      }
      else if (this.IsLocalFile())
      {
        this.SaveButton.Text = ResourceStrings.ResolveString(548471714);
        this.SaveButton.Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548471631));
      }
      else
      {
        this.SaveButton.Text = ResourceStrings.ResolveString(548471676);
        this.SaveButton.Image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548471654));
      }
    }

    /// <summary>
    /// Saving needs an attached grid dataset and no open cell edit.
    /// </summary>
    private bool CanSave() => this.DatasetGrid.GetDataset() != null && !this.isEditing;

    private bool CanConfirm() => !this.isEditing;

    /// <summary>
    /// isAccepted must be set before DialogResult, because assigning DialogResult closes the modal
    /// window and runs OnClosing, which would otherwise ask about unsaved edits.
    /// </summary>
    private async void ApplyResult()
    {
      if (await this.ValidateAndSaveAsync())
      {
        this.isAccepted = true;
        this.DialogResult = new bool?(true);
      }
    }

    /// <summary>
    /// Returns false without any message when the grid reports that columns cannot be moved;
    /// otherwise the mode decides between building, writing to file or uploading.
    /// </summary>
    private async Task<bool> ValidateAndSaveAsync()
    {
      // Branch order matters: IsNewDataset and IsLocalFile are mutually exclusive, and anything
      // else, including read-only, uploads.
      if (!this.DatasetGrid.CanMoveColumns())
        return false;
      if (this.IsNewDataset())
        return this.BuildDataset();
      if (this.IsLocalFile())
        return this.SaveToFile();
      return await this.UploadAsync();
    }

    /// <summary>
    /// Converts the grid's contents into fields under a fresh token and stores them as the result;
    /// nothing is written anywhere, and the caller receives the dataset.
    /// </summary>
    private bool BuildDataset()
    {
      try
      {
        this.CancelPendingWork();
        this.cancellationSource = new CancellationTokenSource();
        Mouse.OverrideCursor = Cursors.Wait;
        Field[] array = this.DatasetGrid.GetDataset().ToFields(this.cancellationSource.Token);
        this.SetDataset(new Morph.FSContracts.Dataset((IEnumerable<Field>) array));
        Mouse.OverrideCursor = null;
        return true;
      }
      catch (OperationCanceledException)
      {
        // On cancellation the method returns false without a message.
        return false;
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        MessageDialogs.ShowError(ex.Message, this);
        return false;
      }
    }

    /// <summary>
    /// Builds the same snapshot as BuildDataset and then exports it to the file path, using an
    /// empty analysis view when none was imported.
    /// </summary>
    private bool SaveToFile()
    {
      try
      {
        this.CancelPendingWork();
        Mouse.OverrideCursor = Cursors.Wait;
        this.cancellationSource = new CancellationTokenSource();
        Field[] array = this.DatasetGrid.GetDataset().ToFields(this.cancellationSource.Token);
        // The snapshot is stored before the export, so it remains set even when the export throws.
        this.SetDataset(new Morph.FSContracts.Dataset((IEnumerable<Field>) array));
        DatasetExportDriver.RunQuickExport(this.GetFilePath(), array, this.GetAnalysisView() == null ? new AnalysisView() : this.GetAnalysisView(), this.cancellationSource.Token);
        Mouse.OverrideCursor = null;
        return true;
      }
      catch (OperationCanceledException)
      {
        return false;
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        MessageDialogs.ShowError(ex.Message, this);
        return false;
      }
    }

    /// <summary>
    /// Snapshots the grid, opens a server connection, reports upload progress and exports to the
    /// directory and file name taken from the path. The finally block detaches the handler and
    /// hides the busy panel on every outcome.
    /// </summary>
    private async Task<bool> UploadAsync()
    {
      bool result;
      IServerConnection serverConnection = null;
      try
      {
        this.CancelPendingWork();
        this.ShowBusy(ResourceStrings.ResolveString(548474475));
        Mouse.OverrideCursor = Cursors.Wait;
        this.cancellationSource = new CancellationTokenSource();
        Field[] fields = this.DatasetGrid.GetDataset().ToFields(this.cancellationSource.Token);
        // As in SaveToFile, the result is replaced before the upload starts.
        this.SetDataset(new Morph.FSContracts.Dataset((IEnumerable<Field>) fields));
        serverConnection = await ServerConnections.GetConnectionAsync(this.cancellationSource.Token);
        // Subscribed only after the connection exists; the null check in finally covers failures
        // before this point.
        serverConnection.ApiClient.OnDataUploadProgress += new System.EventHandler<FileTransferProgressEventArgs>(this.OnTransferProgress);
        (string, string) tuple = NixBasedPathUtil.SplitPath(this.GetFilePath());
        string directory = tuple.Item1;
        string fileName = tuple.Item2;
        await DatasetExportDriver.RunQuickExportToServerAsync(fields, AnalysisView.IsNullOrEmpty(this.GetAnalysisView()) ? new AnalysisView() : this.GetAnalysisView(), serverConnection, directory, fileName, true, this.cancellationSource.Token);
        Mouse.OverrideCursor = null;
        result = true;
      }
      catch (OperationCanceledException)
      {
        Mouse.OverrideCursor = null;
        result = false;
      }
      catch (Exception ex)
      {
        Mouse.OverrideCursor = null;
        MessageDialogs.ShowError(ex.Message, this);
        result = false;
      }
      finally
      {
        if (serverConnection != null)
          serverConnection.ApiClient.OnDataUploadProgress -= new System.EventHandler<FileTransferProgressEventArgs>(this.OnTransferProgress);
        this.HideBusy();
      }
      return result;
    }

    /// <summary>
    /// The dialog returns null when nothing is pasted. Otherwise its cells are copied into a
    /// column-major jagged array, cells[field][row], so 2 fields of 3 rows give two arrays of three
    /// cells.
    /// </summary>
    private void PasteData()
    {
      Morph.FSContracts.Dataset dataset = Morph.PasteDataDialog.ShowPasteDataDialog(Morph.Global.Configuration.Preferences.GetNumberSeparator(), false, this);
      if (dataset == null)
        return;
      Morph.FSContracts.Cell[][] cells = new Morph.FSContracts.Cell[dataset.Fields.Length][];
      for (int index = 0; index <= dataset.Fields.Length - 1; ++index)
      {
        cells[index] = new Morph.FSContracts.Cell[dataset.Length];
        for (int index1 = 0; index1 <= dataset.Length - 1; ++index1)
          cells[index][index1] = dataset.RefCell(index, index1);
      }
      // The grid receives the whole block at once.
      this.DatasetGrid.PasteCellRangeAsync(cells);
    }

    /// <summary>
    /// A value edited in the edit bar is pushed into the selected grid cell.
    /// </summary>
    private void CellEditBar_CellValueChanged(object sender, ObjectEventArgs<Morph.FSContracts.Cell> e) => this.DatasetGrid.TrySetCellValue(e.Object);

    private void CellEditBar_StateChanged(object sender, System.EventArgs e)
    {
      this.RefreshCommands();
      this.UpdateControls();
    }

    private void CellEditBar_Expanded(object sender, System.EventArgs e) => this.SetEditBarExpanded(true);

    private void CellEditBar_Collapsed(object sender, System.EventArgs e) => this.SetEditBarExpanded(false);

    public bool IsEditBarExpanded() => this.CellEditBar.IsExpanded;

    /// <summary>
    /// Used by the expand and collapse events and by LoadSettings to restore the saved state; each
    /// call relayouts and refreshes the commands.
    /// </summary>
    public void SetEditBarExpanded(bool value)
    {
      this.CellEditBar.IsExpanded = value;
      this.RefreshCommands();
      this.UpdateControls();
    }

    public string GetFilePath() => this.filePath;

    public void SetFilePath(string value) => this.filePath = value;

    public bool IsReadOnly() => this.isReadOnly;

    public void SetReadOnly(bool value) => this.isReadOnly = value;

    /// <summary>
    /// Progress events are routed through the application dispatcher so the progress bar is set on
    /// the UI thread, whichever thread raises them.
    /// </summary>
    private void OnTransferProgress(object sender, Morph.Server.Sdk.Events.FileTransferProgressEventArgs e) => System.Windows.Application.Current.Dispatcher.Invoke<double?>(() => this.LocalProgress.Value = e.Percent);

    /// <summary>
    /// A local file is imported on a worker thread, and a server path through a connection that
    /// reports download progress. A new dataset skips both and keeps the dataset passed in. Returns
    /// true on each path that completes; cancellation returns false silently, and any other error
    /// shows a prefixed message.
    /// </summary>
    private async Task<bool> ImportAsync()
    {
      IServerConnection serverConnection = null;
      try
      {
        this.CancelPendingWork();
        // The token is created even for a new dataset, which imports nothing.
        this.cancellationSource = new CancellationTokenSource();
        if (this.IsLocalFile())
        {
          this.ShowBusy(ResourceStrings.ResolveString(548474529));
          DatasetImportResult importResult = null;
          // The lambda stores the result in the captured local, which is read after the await on
          // the UI thread.
          await Task.Run<DatasetImportResult>(() => importResult = DatasetImportDriver.RunQuickImport(this.GetFilePath(), true, this.cancellationSource.Token));
          // A local import yields bare fields plus a view, while the server import hands back a
          // dataset directly.
          this.SetDataset(new Morph.FSContracts.Dataset((IEnumerable<Field>) importResult.Fields));
          this.SetAnalysisView(importResult.AnalysisView);
          this.HideBusy();
        }
        else if (!this.IsNewDataset())
        {
          this.ShowBusy(ResourceStrings.ResolveString(548474440));
          serverConnection = await ServerConnections.GetConnectionAsync(this.cancellationSource.Token);
          serverConnection.ApiClient.OnDataDownloadProgress += new System.EventHandler<FileTransferProgressEventArgs>(this.OnTransferProgress);
          DatasetImportResult result = await DatasetImportDriver.RunQuickImportFromServerAsync(serverConnection, this.GetFilePath(), true, this.cancellationSource.Token);
          this.SetDataset(result.GetDataset());
          this.SetAnalysisView(result.AnalysisView);
          this.HideBusy();
        }
        return true;
      }
      catch (OperationCanceledException)
      {
        return false;
      }
      catch (Exception ex)
      {
        MessageDialogs.ShowError(ResourceStrings.ResolveString(548633366) + ex.Message, (Window) this);
        this.HideBusy();
        return false;
      }
      finally
      {
        // Runs after both branches and after errors, so the download handler never outlives this
        // import.
        if (serverConnection != null)
          serverConnection.ApiClient.OnDataDownloadProgress -= new System.EventHandler<FileTransferProgressEventArgs>(this.OnTransferProgress);
      }
    }

    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // OnClosing cancels again and may still ask about unsaved edits.
      this.cancellationSource?.Cancel();
      this.Close();
    }

    /// <summary>
    /// Hides the content panel and shows the message panel; which progress bar appears depends on
    /// IsLocalFile.
    /// </summary>
    private void ShowBusy(string message)
    {
      this.BusyMessageText.Text = message;
      WpfUtil.SetVisibility(false, this.ContentPanel);
      WpfUtil.SetVisibility(true, this.ErrorPanel);
      WpfUtil.SetVisibility(this.IsLocalFile(), this.ServerProgress);
      WpfUtil.SetVisibility(!this.IsLocalFile(), this.LocalProgress);
    }

    /// <summary>
    /// Restores the content panel; progress bar visibility is left as ShowBusy set it.
    /// </summary>
    private void HideBusy()
    {
      WpfUtil.SetVisibility(true, this.ContentPanel);
      WpfUtil.SetVisibility(false, this.ErrorPanel);
    }

    private void LoadSettings()
    {
      // Restores window placement, then the stored edit-bar height; a stored value that does not
      // convert falls back to 100.
      ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.DatasetEditorWindowConfiguration.GetWindowSettings());
      System.Nullable<System.Windows.GridLength> gridLength = ConfigurationUtil.GridLengthFromString(Morph.Global.Configuration.DatasetEditorWindowConfiguration.GetCellEditBarHeight());
      this.editBarHeight = gridLength.HasValue ? gridLength.GetValueOrDefault() : new System.Windows.GridLength(100.0);
      // Expanding or collapsing here also runs UpdateControls, which applies the restored height.
      this.SetEditBarExpanded(Morph.Global.Configuration.DatasetEditorWindowConfiguration.IsCellEditBarExpanded());
    }

    private void SaveSettings()
    {
      // Counterpart of LoadSettings, run from OnClosed.
      ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.DatasetEditorWindowConfiguration.GetWindowSettings());
      Morph.Global.Configuration.DatasetEditorWindowConfiguration.SetCellEditBarExpanded(this.IsEditBarExpanded());
      Morph.Global.Configuration.DatasetEditorWindowConfiguration.SetCellEditBarHeight(ConfigurationUtil.GridLengthToString(this.editBarHeight));
    }

    /// <summary>
    /// A non-empty path opens in local-file mode and an empty one as a new dataset. The dataset is
    /// returned only when the dialog result is true, which only a successful save sets; otherwise
    /// null is returned.
    /// </summary>
    public static Morph.FSContracts.Dataset OpenFileEditor(string filePath, System.Windows.Window owner)
    {
      DatasetEditorWindow window = new DatasetEditorWindow();
      window.SetFilePath(filePath);
      window.Owner = owner;
      if (window.ShowDialog().GetValueOrDefault())
      {
        Morph.FSContracts.Dataset dataset = window.GetDataset();
        // Clears the window's reference once the result has been read.
        window.SetDataset(null);
        return dataset;
      }
      return null;
    }

    /// <summary>
    /// The read-only flag sends both import and save through the server branch, so the path is used
    /// as a server path.
    /// </summary>
    public static Morph.FSContracts.Dataset ViewFileReadOnly(string filePath, System.Windows.Window owner)
    {
      DatasetEditorWindow window = new DatasetEditorWindow();
      window.SetFilePath(filePath);
      window.SetReadOnly(true);
      window.Owner = owner;
      if (window.ShowDialog().GetValueOrDefault())
      {
        Morph.FSContracts.Dataset dataset = window.GetDataset();
        window.SetDataset(null);
        return dataset;
      }
      return null;
    }

    /// <summary>
    /// No path is set, so the window is in new-dataset mode and returns the built snapshot. The
    /// name is stored on the window.
    /// </summary>
    public static Morph.FSContracts.Dataset EditDataset(Morph.FSContracts.Dataset dataset, string datasetName, System.Windows.Window owner)
    {
      DatasetEditorWindow window = new DatasetEditorWindow();
      window.SetDatasetName(datasetName);
      window.SetDataset(dataset);
      window.Owner = owner;
      if (window.ShowDialog().GetValueOrDefault())
      {
        Morph.FSContracts.Dataset result = window.GetDataset();
        window.SetDataset(null);
        return result;
      }
      return null;
    }
  }
}
