/*
 * Shows one model table in the workspace: a title bar, a toolbar with one toggle button per action
 * of the table, and a data grid that displays the output of the active action, or its input when
 * the output is not yet calculated. Choosing a button sets ActiveAction, which writes through to
 * the table, restyles every button, rebuilds the grid through Refresh and raises selection
 * changed. The grid holds no cell data itself; it calls back into GetCellTextAlignmentColor for
 * each visible cell, which reads whichever dataset of the active action is calculated. Context
 * menus on the title, buttons, columns and cells turn user choices into WorkArea requests such as
 * filter, trim, sort, move or export. Button dragging goes through an ActionDragDropHelper that is
 * created on demand, and the _suppressActionButtonCheckEvents flag is raised around code that sets
 * IsChecked itself so the Checked and Unchecked handlers do not re-enter selection.
 */
using Morph.CSContracts;
using Morph.Controls.DataGrid;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Views;
using static Morph.CSContracts.Constants;
using static Morph.CSContracts.Util.ContractsUtil;
using static Morph.CSContracts.Util.WpfUtil;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Run = System.Windows.Documents.Run;

namespace Morph.Controls
  {
  /// <summary>
  /// Interaction logic for WorkspaceTableControl.xaml
  /// </summary>
  internal partial class WorkspaceTableControl : WorkspaceObjectControl
    {
    /// <summary>
    /// Backing field of IsSelected: whether this control is the selected workspace object.
    /// ShowBorder also reads it to decide whether to restore the selection shadow.
    /// </summary>
    private bool _isSelected;
    /// <summary>
    /// The model table this control displays. Only the table constructor assigns it; most members
    /// read it through the Table property.
    /// </summary>
    private readonly Table _table;
    /// <summary>
    /// While true, btnAction_Checked and btnAction_Unchecked return at once. It is raised around
    /// code that sets IsChecked itself, so those changes do not start a second round of
    /// SelectAction.
    /// </summary>
    private bool _suppressActionButtonCheckEvents;
    /// <summary>
    /// Backing field of ActiveAction. It stays null until the table constructor assigns the table's
    /// remembered or source action.
    /// </summary>
    private ActionBase _activeAction;
    /// <summary>
    /// Set only while a drag is being started or a drop zone is shown, and reset to null
    /// afterwards. Every drag handler calls it with ?. so it does nothing while the field is null.
    /// </summary>
    private ActionDragDropHelper _dragDropHelper;
    /// <summary>
    /// Brushes resolved and frozen once in InitializeBrushes, then passed to cell formatting on
    /// every cell request: one for null cells, one for error text in output, one for error text
    /// while input is shown.
    /// </summary>
    private Brush _nullCellBrush, _errorTextBrush, _errorTextBrushInput;

    /// <summary>
    /// The last grid scroll position of each action. dataGrid_ScrollChanged writes it on every
    /// scroll, Refresh restores it when that action is shown again, and RemoveActions drops the
    /// entry of each removed action.
    /// </summary>
    public Dictionary<ActionBase, Point> ActionScrollOffsets { get; set; } = new Dictionary<ActionBase, Point>();
    /// <summary>
    /// The actions whose buttons are checked. This can be empty, or hold a whole range,
    /// independently of ActiveAction, which is marked on its button by SetActive. Every assignment
    /// to IsSelected clears it.
    /// </summary>
    public List<ActionBase> SelectedActions { get; private set; } = new List<ActionBase>();

    /// <summary>
    /// Shared setup: builds the XAML content, links the title menu to the grid and watches size
    /// changes so control_SizeChanged can hide the info border when space runs short.
    /// </summary>
    public WorkspaceTableControl(WorkspaceView workspace) : base(workspace)
      {
      InitializeComponent();
      ctlTitle.SetMenuItem(dataGrid);
      SizeChanged += control_SizeChanged;
      }

    /// <summary>
    /// Wires a table into the control. The order matters: the table and brushes must exist before
    /// ActiveAction is assigned at the end, because that assignment refreshes the grid and the grid
    /// immediately asks for cell content.
    /// </summary>
    public WorkspaceTableControl(Table table, WorkspaceView workspace) : this(workspace)
      {
      InitializeTitleBar(ctlTitle);

      // Must be set before ActiveAction, because the ActiveAction setter writes
      // _table.ActiveAction and Refresh reads Table.Columns.
      _table = table;
      // Lets the title highlight follow the table's skipped state whenever it changes.
      _table.IsSkippedChanged += table_IsSkippedChanged;
      Title = _table.Name;
      // The brushes are needed by GetCellTextAlignmentColor, which the grid starts calling once
      // Refresh loads data.
      InitializeBrushes();

      // hook events
      dataGrid.SetGetCellIndentsFeedback(GetCellTextAlignmentColor);
      dataGrid.SetColumnResizedFeedback(HandleColumnResize);
      dataGrid.SetColumnClickedFeedback(HandleColumnClick);
      dataGrid.SetColumnDoubleClickedFeedback(HandleColumnDoubleClick);
      dataGrid.SetSelectionChangingFeedback(HandleSelectionChanging);
      dataGrid.SetSelectionChangedFeedback(HandleSelectionChanged);
      dataGrid.SetGetColumnsDragObjects(GetColumnsDragObjects);
      dataGrid.SetColumnsDroppedFeedback(HandleColumnsDrop);
      dataGrid.SetCellDoubleClickedFeedback(HandleCellDoubleClick);

      // Adds one button per existing action, appended in table order, so that toolbar positions
      // line up with Table.Actions indexes, which MoveActions relies on.
      foreach (ActionBase action in _table.Actions)
        {
        AddActionButton(action);
        }

      SetInitialSize(_table);

      // Restores the action the table last had active; when there is none, the table's source
      // action is shown. The setter performs the first Refresh and raises selection changed.
      if (table.ActiveAction == null)
        {
        ActiveAction = _table.SourceAction;
        }
      else
        {
        ActiveAction = _table.ActiveAction;
        }
      }

    public double SidebarVerticalScrollOffset { get; set; }

    /// <summary>
    /// Runs the update synchronously on the UI thread through the application dispatcher, so
    /// ctlTitle is only touched from that thread whichever thread raises IsSkippedChanged.
    /// </summary>
    private void table_IsSkippedChanged(object sender, EventArgs e)
      {
      Application.Current.Dispatcher.Invoke(() =>
      {
      bool isSkipped = _table.IsSkipped;
      ctlTitle.SetHighlighted(isSkipped);
      return isSkipped;
      });
      }

    /// <summary>
    /// Only matters while input is shown in place of output (output invalid, input valid). The info
    /// border is then visible only if the new height exceeds title + toolbar + three header rows +
    /// horizontal scrollbar + 10. Example: title 24, toolbar 40, header 20, scrollbar 17 gives 24 +
    /// 40 + 60 + 17 + 10 = 151, so a height of 150 hides the border and 152 shows it.
    /// </summary>
    private void control_SizeChanged(object sender, SizeChangedEventArgs e)
      {
      if (ActiveAction == null)
        {
        return;
        }

      if (!ActiveAction.IsOutputValid && ActiveAction.IsInputValid)
        {
        double includedPanelsHeight =
          +ctlTitle.ActualHeight
          + tbrActions.ActualHeight
          + dataGrid.HeightHeader * 3
          + dataGrid.GetScrollBarHeight()
          + 10;
        SetVisibility(e.NewSize.Height > includedPanelsHeight, bdrInfo);
        }
      }

    /// <summary>
    /// Swaps which row takes the remaining height. With the grid visible, the grid row is
    /// star-sized and the info row sizes to its content; with the grid hidden, the grid row
    /// collapses to zero and the info text gets all the space.
    /// </summary>
    private void SetDataGridVisibility(bool isVisible)
      {
      SetVisibility(isVisible, dataGrid);

      if (isVisible)
        {
        rowGrid.Height = new GridLength(1, GridUnitType.Star);
        rowInfo.Height = GridLength.Auto;
        }
      else
        {
        rowGrid.Height = new GridLength(0);
        rowInfo.Height = new GridLength(1, GridUnitType.Star);
        }
      }

    /// <summary>
    /// Refreshes this instance.
    /// </summary>
    public override void Refresh()
      {
      // reset display
      dataGrid.SetBusy(true, ActiveAction == null);

      // Clears any earlier skipped-table message so it does not linger when a different action is
      // shown.
      dataGrid.SetInfoTextMessage(string.Empty);

      // With no active action the grid stays busy and empty, and the info border keeps its last
      // visibility.
      if (ActiveAction == null)
        {
        return;
        }

      // tbInfo collects the messages below by assignment and appending, so it starts empty;
      // whether it ends non-empty decides the info border's visibility at the end.
      tbInfo.Text = string.Empty;

      // Output path: the same medium color for all three border kinds marks the grid as showing
      // results that can be edited.
      if (ActiveAction.IsOutputValid)
        {
        // show output result
        dataGrid.CellBorderColor = (Color) FindResource("MediumColor");
        dataGrid.SetFocusedCellBorderColor((Color) FindResource("MediumColor"));
        dataGrid.SetHighlightedCellBorderColor((Color) FindResource("MediumColor"));

        // The table of the active action, which may be a skipped one. In that case no columns or
        // rows are loaded; the grid shows only a message chosen by the table's source action:
        // derived table first, then sandbox, otherwise merge.
        Table skippedTable = ActiveAction.Table;
        if (skippedTable != null && skippedTable.IsSkipped)
          {
          // IsSkipped
          // is the skipped ActionTable a 'Merge', or a 'DeriveTable'?
          if (skippedTable.SourceAction is DeriveTableTransformation)
            {
            dataGrid.SetInfoTextMessage(Constants.MsgActionDeriveTableIsDisabled);
            }
          else if (skippedTable.IsSandbox)
            {
            dataGrid.SetInfoTextMessage(Constants.MsgSkippedSandbox);
            }
          else // merge
            {
            dataGrid.SetInfoTextMessage(Constants.MsgActionIsPartOfAMerge);
            }
          }
        else
          {
          // regular output is valid
          Dataset datasetOutput = ActiveAction.FirstOutput.Dataset;
          // Appends a grid column for every output field, creating missing table columns with a
          // suggested number format.
          AddColumnsToTable(datasetOutput);
          dataGrid.CellsAreEditable = true;
          // Only the row count is handed over; each cell's text is pulled later through
          // GetCellTextAlignmentColor.
          dataGrid.SetData(datasetOutput.Length);
          }

        SetDataGridVisibility(true);
        }
      else
        {
        // show input with info message

        if (ActiveAction.State == TransformationState.NotExecuted)
          {
          if (WorkArea.GetActiveProject().AutoRun)
            {
            if (ActiveAction.CausesSideEffects)
              {
              tbInfo.Text = Constants.MsgSideEffectWarningTitle;
              }
            else
              {
              tbInfo.Text = MsgActionNotYetExecutedWillDisplayThePreviousAction;
              }
            }
          else
            {
            tbInfo.Text = MsgActionWillNotDisplayBecauseAutomaticPreviewIsTurnedOff;
            }
          }
        else if (ActiveAction.State == TransformationState.NotUpdated)
          {
          tbInfo.Text = MsgActionNotUpdatedWillDisplayThePreviousAction;
          }

        // is it useful to show the input?
        if (ActiveAction.IsInputValid && ActiveAction != Table.SourceAction)
          {
          Dataset datasetInput = ActiveAction.FirstInput.Dataset;
          AddColumnsToTable(datasetInput);

          // reload data from input
          dataGrid.CellBorderColor = (Color) FindResource("LightColor");
          dataGrid.SetFocusedCellBorderColor((Color) FindResource("MediumColor"));
          dataGrid.SetHighlightedCellBorderColor((Color) FindResource("LightColor"));

          dataGrid.CellsAreEditable = false;
          dataGrid.SetData(datasetInput.Length);

          string inputInfo = Constants.MsgRunTheActionToSeeTheResults;
          // Appended after any state message above. MaxHeight 40 keeps the banner short while the
          // grid shares the space.
          tbInfo.Text += inputInfo;
          tbInfo.MaxHeight = 40;
          SetDataGridVisibility(true);
          }
        else // input is invalid
          {
          SetDataGridVisibility(false);
          // With the grid hidden the info text may take any height.
          tbInfo.MaxHeight = double.PositiveInfinity;
          }
        }

      // Brings back the scroll position that dataGrid_ScrollChanged last saved for this action.
      if (ActionScrollOffsets.ContainsKey(ActiveAction))
        {
        dataGrid.SetScrollOffset(ActionScrollOffsets[ActiveAction]);
        }

      // The banner is shown exactly when tbInfo has text; control_SizeChanged may hide it again
      // when the control is too short.
      SetVisibility(!string.IsNullOrEmpty(tbInfo.Text), bdrInfo);
      dataGrid.UpdateCellsArea(refresh: true);
      }

    /// <summary>
    /// Handles the PreviewMouseDown event of the action buttons.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
    private void btnAction_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
      var btn = (BigToggleButton) sender;

      // A click on the button that is already active and selected is not sent through selection
      // changing; the button is set checked with the check handlers suppressed.
      if (ActiveAction == btn.Tag && IsActiveActionSelected)
        {
        _suppressActionButtonCheckEvents = true;
        btn.IsChecked = true;
        _suppressActionButtonCheckEvents = false;
        }
      else
        {
        // For any other click, listeners receive the button's action and may cancel, for example
        // to keep the current selection.
        var ccea = new CancelObjectEventArgs(btn.Tag);
        OnSelectionChanging(ccea);
        e.Handled = ccea.Cancel;
        }

      // handle ctrl click
      if (!e.Handled && Keyboard.Modifiers == ModifierKeys.Control)
        {
        var action = (ActionBase) btn.Tag;
        WorkArea.RemoveAction(action);
        }
      }

    /// <summary>
    /// Handles the MouseRightButtonDown event of the action buttons control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
    private void btnAction_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
      {
      // Right click on an action that belongs to a multi-selection of two or more opens the
      // multiple-actions menu. Otherwise only that action becomes selected and the single-action
      // menu opens. Neither menu opens while the model is executing.
      ActionBase action = (ActionBase) (((BigToggleButton) sender).Tag);
      if (SelectedActions.Count > 1 && SelectedActions.Contains(action) && !WorkArea.GetModel().IsExecuting())
        {
        // multiple actions
        SetupAndOpenMultipleActionsContextMenu();
        }
      else
        {
        _suppressActionButtonCheckEvents = true;
        SelectAction(action);
        _suppressActionButtonCheckEvents = false;
        if (!WorkArea.GetModel().IsExecuting())
          {
          // The menu is a shared resource, so SetupActionContextMenu resets its enabled states and
          // headers before every opening.
          var cmnu = (ContextMenu) FindResource("cmnuAction");
          SetupActionContextMenu(cmnu);
          cmnu.IsOpen = true;
          }
        }
      }

    /// <summary>
    /// Handles the Checked event of the action buttons control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void btnAction_Checked(object sender, EventArgs e)
      {
      if (_suppressActionButtonCheckEvents)
        {
        return;
        }

      ActionBase action = (ActionBase) ((BigToggleButton) sender).Tag;

      // Shift+click selects the range between the clicked action and the active action; a plain
      // check selects only the clicked action.
      if (Keyboard.Modifiers == ModifierKeys.Shift)
        {
        SelectMultipleActions(action);
        }
      else
        {
        SelectAction(action);
        }
      }

    /// <summary>
    /// Handles the Unchecked event of the action buttons control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void btnAction_Unchecked(object sender, EventArgs e)
      {
      if (_suppressActionButtonCheckEvents)
        {
        return;
        }

      ActionBase action = (ActionBase) ((BigToggleButton) sender).Tag;

      // Unchecking a button drops any multi-selection and reselects that action on its own, so a
      // click on a checked button leaves it as the single selection rather than clearing it.
      SelectedActions.Clear();
      SelectAction(action);
      }

    /// <summary>
    /// The actions toolbar became active (i.e. mouse-down).
    /// </summary>
    private void toolBarTray_PreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
      // A mouse-down anywhere on the toolbar first asks listeners whether selection may move to
      // this control; a cancel swallows the mouse-down.
      var args = new CancelObjectEventArgs(this);
      OnSelectionChanging(args);
      e.Handled = args.Cancel;
      }

    /// <summary>
    /// Adds the specified action.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="index">The index.</param>
    /// <param name="isSelected">How the actions added will be selected.</param>
    public void AddAction(ActionBase action, int index = -1, bool? isSelected = null)
      {
      // Wraps the single action so both paths share AddActions.
      AddActions(new List<ActionBase> { action }, index, isSelected);
      }

    /// <summary>
    /// Adds the specified actions.
    /// </summary>
    /// <param name="actions">The actions.</param>
    /// <param name="index">The index.</param>
    /// <param name="isSelected">How the actions added will be selected.</param>
    public void AddActions(List<ActionBase> actions, int index = -1, bool? isSelected = null)
      {
      // With index -1 each button is appended. Otherwise the buttons are inserted at consecutive
      // positions, which keeps their order: adding A and B at index 2 places A at 2 and B at 3.
      foreach (ActionBase action in actions)
        {
        if (index == -1)
          {
          AddActionButton(action);
          }
        else
          {
          AddActionButton(action, index++);
          }
        }

      // The first added action becomes active, which refreshes the grid. The list must be
      // non-empty because its first element is read.
      ActiveAction = actions[0];

      // Null leaves the action selection untouched; true selects the new active action, false
      // clears the selection, each raising selection changed.
      if (isSelected != null)
        {
        SelectActiveAction(isSelected.Value, raiseSelectionChanged: true);
        }
      }

    /// <summary>
    /// Removes the specified actions.
    /// </summary>
    /// <param name="actions">The actions.</param>
    public void RemoveActions(List<ActionBase> actions)
      {
      // Each button is unhooked from every handler AddActionButton attached. Every action passed
      // in must have a button here, since the button returned by FindActionButton is used without
      // a null check.
      foreach (ActionBase action in actions)
        {
        if (ActionScrollOffsets.ContainsKey(action))
          {
          ActionScrollOffsets.Remove(action);
          }

        var btn = FindActionButton(action);
        btn.PreviewMouseDown -= btnAction_PreviewMouseDown;
        btn.MouseRightButtonDown -= btnAction_MouseRightButtonDown;
        btn.BigMouseMove -= btnAction_BigMouseMove;
        btn.Checked -= btnAction_Checked;
        btn.Unchecked -= btnAction_Unchecked;
        btn.DragOver -= btnAction_DragOver;
        btn.DragEnter -= btnAction_DragEnter;
        btn.DragLeave -= btnAction_DragLeave;
        btn.Drop -= btnAction_Drop;

        // select the active action before removing
        if (action == actions[actions.Count - 1])
          {
          int actionIndex = ActionButtons.IndexOf(btn);
          // The action selection is cleared, raising selection changed, before the active action
          // moves to the neighbour.
          SelectActiveAction(false, true);
          ActiveAction = actionIndex == ActionButtons.Count - 1
            ? (ActionBase) ActionButtons[actionIndex - 1].Tag
            : (ActionBase) ActionButtons[actionIndex + 1].Tag;
          }

        tbrActions.Items.Remove(btn);
        }
      }

    /// <summary>
    /// Moves the specified actions to the left.
    /// </summary>
    /// <param name="actions">The actions.</param>
    public void MoveLeftActions(List<ActionBase> actions)
      {
      // One position before the first moved action. Example: moving [C,D] out of [A,B,C,D] uses
      // index 2 - 1 = 1.
      int newIndex = Table.Actions.IndexOf(actions[0]) - 1;
      MoveActions(actions, newIndex);
      }

    /// <summary>
    /// Moves the specified actions to the right.
    /// </summary>
    /// <param name="actions">The actions.</param>
    public void MoveRightActions(List<ActionBase> actions)
      {
      // One position past the last moved action. Example: moving [A,B] out of [A,B,C,D] uses index
      // 1 + 1 = 2.
      int newIndex = Table.Actions.IndexOf(actions[actions.Count - 1]) + 1;
      MoveActions(actions, newIndex);
      }

    /// <summary>
    /// Moves the specified actions.
    /// </summary>
    /// <param name="actions">The actions.</param>
    /// <param name="newIndex">The new index.</param>
    public void MoveActions(List<ActionBase> actions, int newIndex)
      {
      // Indexes come from Table.Actions but are applied to toolbar items, so the two orders must
      // match. An index at or past the action count appends the buttons in order. Moving left
      // increments the target after each insert; moving right needs no increment because removing
      // each button shifts the later ones down. Example right: [A,B,C,D], moving [A,B] to 2 gives
      // [B,C,A,D], then [C,A,B,D].
      BigToggleButton btn;
      bool moveRight = newIndex >= Table.Actions.Count;
      int firstOldIndex = Table.Actions.IndexOf(actions[0]);
      // True when moving left. Example left: [A,B,C,D], moving [C,D] to 1 inserts C at 1 giving
      // [A,C,B,D], then D at 2 giving [A,C,D,B].
      bool correctDestination = newIndex < firstOldIndex;

      foreach (ActionBase action in actions)
        {
        btn = FindActionButton(action);
        tbrActions.Items.Remove(btn);
        if (moveRight)
          {
          tbrActions.Items.Add(btn);
          }
        else
          {
          tbrActions.Items.Insert(newIndex, btn);

          if (correctDestination)
            {
            newIndex++;
            }
          }
        }
      }

    /// <summary>
    /// Adds the action button.
    /// </summary>
    /// <param name="action">The action.</param>
    private void AddActionButton(ActionBase action, int index = -1)
      {
      // Builds the button. AllowDrop lets it receive the drag events used for reordering; the
      // action goes into Tag, which every handler and FindActionButton use to map a button back to
      // its action by reference.
      var btn = new BigToggleButton
      {
        Image = ActionImages.CreateActionImage(action),
        Padding = new Thickness(2),
        Focusable = false,
        AllowDrop = true
      };
      btn.SetCaption(action.LongDisplayName);
      btn.Tag = action;
      // Each handler attached here has a matching detach in RemoveActions; adding a handler means
      // adding its removal there too.
      btn.PreviewMouseDown += btnAction_PreviewMouseDown;
      btn.MouseRightButtonDown += btnAction_MouseRightButtonDown;
      btn.BigMouseMove += btnAction_BigMouseMove;
      btn.Checked += btnAction_Checked;
      btn.Unchecked += btnAction_Unchecked;
      btn.DragOver += btnAction_DragOver;
      btn.DragEnter += btnAction_DragEnter;
      btn.DragLeave += btnAction_DragLeave;
      btn.Drop += btnAction_Drop;

      // -1 appends; any other value is an item index into the toolbar.
      if (index == -1)
        {
        tbrActions.Items.Add(btn);
        }
      else
        {
        tbrActions.Items.Insert(index, btn);
        }

      // show keyboard focus visual indicator on focus
      ClipboardHelper.SetupKeyboardFocusedVisualIndicator(btn);
      }

    /// <summary>
    /// Grid callback for each cell: returns text, alignment, null-cell brush and error brush. The
    /// result stays empty, left-aligned and without brushes when there is no action, when the cell
    /// lies outside every calculated dataset, or when the field has no table column. Output takes
    /// precedence; input is used only when the output is not calculated or the cell is outside it.
    /// Example: output 3 columns by 10 rows, input 5 columns; column 4 fails the output bounds and
    /// is drawn from the input with the input error brush.
    /// </summary>
    private Tuple<string, TextAlignment, Brush, Brush> GetCellTextAlignmentColor(int col, int row)
      {
      var cell = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);

      if (ActiveAction == null)
        {
        return cell;
        }

      bool outputIsValid = MetaDataset.IsCalculated(ActiveAction.FirstOutput);
      bool inputIsValid = MetaDataset.IsCalculated(ActiveAction.FirstInput);

      if (outputIsValid && ActiveAction.FirstOutput.Dataset.Width > 0
            && ActiveAction.FirstOutput.Dataset.Length > 0
            && NumberUtil.IsBetween(col, 0, ActiveAction.FirstOutput.Dataset.Width - 1)
            && NumberUtil.IsBetween(row, 0, ActiveAction.FirstOutput.Dataset.Length - 1))
        {
        // The field name locates the table column so its stored format controls how the value is
        // rendered.
        Column column = Table.Columns.FindByKey(ActiveAction.FirstOutput.Dataset.Fields[col].Name);
        if (column != null)
          {
          cell = GetCellTextAndAlignmentColorWithFormat(ActiveAction.FirstOutput.Dataset, column.Format, col, row, _nullCellBrush, _errorTextBrush);
          }
        }
      else if (inputIsValid && ActiveAction.FirstInput.Dataset.Width > 0
              && ActiveAction.FirstInput.Dataset.Length > 0
              && NumberUtil.IsBetween(col, 0, ActiveAction.FirstInput.Dataset.Width - 1)
              && NumberUtil.IsBetween(row, 0, ActiveAction.FirstInput.Dataset.Length - 1))
        {
        Column column = Table.Columns.FindByKey(ActiveAction.FirstInput.Dataset.Fields[col].Name);
        if (column != null)
          {
          cell = GetCellTextAndAlignmentColorWithFormat(ActiveAction.FirstInput.Dataset, column.Format, col, row, _nullCellBrush, _errorTextBrushInput);
          }
        }

      return cell;
      }

    private void HandleColumnResize(int col, int newWidth)
      {
      // Maps the grid column index to its name and stores the new width on the table column, so
      // the width is used again whenever AddColumnsToTable rebuilds the grid; then raises
      // ColumnResized.
      Table.Columns.FindByKey(dataGrid.GetColumns()[col].Name).Width = newWidth;
      OnColumnResized();
      }

    private void HandleColumnClick(int col)
      {
      }

    /// <summary>
    /// A header double-click opens the summary window only for calculated output;
    /// ShowFilterProfileColumnWindow also needs a selected column.
    /// </summary>
    private void HandleColumnDoubleClick(int col)
      {
      if (ActiveAction != null && ActiveAction.IsOutputValid)
        {
        ShowFilterProfileColumnWindow();
        }
      }

    /// <summary>
    /// The grid asks before moving its selection. Listeners receive this control with the column
    /// and row and may cancel; true lets the change proceed.
    /// </summary>
    private bool HandleSelectionChanging(int col, int row)
      {
      var args = new CancelObjectEventArgs(new Tuple<WorkspaceTableControl, int, int>(this, col, row));
      OnSelectionChanging(args);
      return !args.Cancel;
      }

    private void HandleSelectionChanged()
      {
      // Selecting columns while the active action is selected drops the action selection, and
      // SelectActiveAction raises selection changed; in every other case it is raised here.
      if (dataGrid.HasSelectedColumns() && IsActiveActionSelected)
        {
        SelectActiveAction(false);
        }
      else
        {
        OnSelectionChanged();
        }

      // re-initializes the Summary Sidebar Window for a newly selected column
      if (AppServices.GetSummaryWindow() != null && dataGrid.GetColumnName() != AppServices.GetSummaryWindow().ColumnName)
        {
        AppServices.InitializeSummaryDataGrid(Table, ActiveAction, SelectedColumnName);
        }
      }

    /// <summary>
    /// Converts the dragged grid column indexes into table columns by name and returns an array
    /// with a single element, the whole list, so all dragged columns travel as one drag object.
    /// </summary>
    private System.Collections.IEnumerable GetColumnsDragObjects(List<int> columnIndexes)
      {
      var columns = new List<Column>();
      foreach (int index in columnIndexes)
        {
        columns.Add(Table.Columns.FindByKey(Columns[index].Name));
        }

      return new[] { columns };
      }

    /// <summary>
    /// Index is the grid column the drop lands after. Below zero means the beginning, the last
    /// column means the end, anything else means after that column's name. Example with 5 columns:
    /// index 4 gives End with no name, index 1 gives AfterColumn with the name of column 1. Ctrl
    /// adds a column-position rule action instead of a plain move.
    /// </summary>
    private void HandleColumnsDrop(List<DataGridColumn> columns, int index)
      {
      string colName = string.Empty;
      ColumnPosition position = ColumnPosition.AfterColumn;

      if (index < 0)
        {
        position = ColumnPosition.Beginning;
        }
      else
      if (index == dataGrid.GetColumns().Count - 1)
        {
        position = ColumnPosition.End;
        }
      else
        {
        colName = dataGrid.GetColumns()[index].Name;
        }

      if (Keyboard.Modifiers == ModifierKeys.Control)
        {
        var rule = new ColumnPositionRule
        {
          Position = position,
          AfterColumnName = colName
        };
        WorkArea.ApplyActionAddRuleColumnPositionColumns(columns.Select(e => e.Name).ToList(), rule);
        }
      else
        {
        WorkArea.ApplyActionMoveColumns(columns.Select(e => e.Name).ToList(), colName, position);
        }
      }

    private void HandleCellDoubleClick()
      {
      // Double-click on a cell adds a filter keeping its value; with Ctrl the filter removes it
      // instead.
      AddFilterBySelectedCell(Keyboard.Modifiers == ModifierKeys.Control);
      }

    private void ctlTitle_SearchActivated(object sender, EventArgs e)
      {
      // Activating search in the title selects this table in the workspace.
      Workspace.SelectTable(this);
      }

    #region Events
    /// <summary>
    /// Raised when the user presses a scrollbar of the grid, so the workspace can react before
    /// scrolling starts.
    /// </summary>
    public event MouseButtonEventHandler HScrollBarPreviewMouseDown;
    public event MouseButtonEventHandler VScrollBarPreviewMouseDown;
    /// <summary>
    /// Raised after HandleColumnResize has stored a new width on the table column.
    /// </summary>
    public event EventHandler ColumnResized;

    protected virtual void OnHScrollBarPreviewMouseDown(MouseButtonEventArgs e)
      {
      HScrollBarPreviewMouseDown?.Invoke(this, e);
      }

    protected virtual void OnVScrollBarPreviewMouseDown(MouseButtonEventArgs e)
      {
      VScrollBarPreviewMouseDown?.Invoke(this, e);
      }

    protected virtual void OnColumnResized()
      {
      ColumnResized?.Invoke(this, EventArgs.Empty);
      }
    #endregion

    #region DataGrid Events

    private void dataGrid_HScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
      OnHScrollBarPreviewMouseDown(e);
      }

    private void dataGrid_VScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
      OnVScrollBarPreviewMouseDown(e);
      }

    private void dataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
      {
      // save the top-left cell position on the DataGrid for the current Action
      if (ActiveAction != null)
        {
        // Saves the top-left offset under the current action, overwriting the previous entry;
        // Refresh restores it the next time this action is shown.
        ActionScrollOffsets[ActiveAction] = new Point(e.HorizontalOffset, e.VerticalOffset);
        }
      }

    private void dataGrid_CellsAreaPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
      // ensure action selection first
      if (!IsSelected)
        {
        var args = new CancelObjectEventArgs(this);
        OnSelectionChanging(args);
        e.Handled = args.Cancel;
        }
      }

    public void UpdateGrid(bool refresh = false)
      {
      dataGrid.UpdateCellsArea(refresh);
      }

    public void ActivateColumnAndRow(int column, int row)
      {
      dataGrid.ActivateColumnAndRow(column, row);
      }

    #endregion DataGrid Events

    #region Properties

    /// <summary>
    /// Every assignment clears SelectedActions and restyles the buttons, even when the value does
    /// not change. Selecting adds the shadow effect, a medium border and grid focus; unselecting
    /// sets a gray border and clears column selection.
    /// </summary>
    public override bool IsSelected
      {
      get => _isSelected;
      set
      {
      // Despite its name this is true when the value actually changes, in either direction.
      bool wasSelected = _isSelected != value;
      _isSelected = value;
      ctlTitle.IsSelected = _isSelected;

      SelectedActions.Clear();
      UpdateActionButtons();
      if (_isSelected)
        {
        bdrContent.Effect = SelectedBorderEffect;

        dataGrid.BorderColor = (Color) FindResource("MediumColor");
        dataGrid.HandleFocusOnSelectionChanged();
        }
      else
        {
        bdrContent.Effect = null;

        dataGrid.BorderColor = (Color) FindResource("Gray3AA");
        UnselectColumns();
        }

      dataGrid.IsSelected = _isSelected;

      // Valid only if we've just selected (or unselected) this object
      if (wasSelected && dataGrid.GetActiveCellColumn() > -1)
        {
        dataGrid.UpdateCellsArea(refresh: true);
        }
      }
      }

    public int ActiveColumn => dataGrid.GetActiveCellColumn();

    public int ActiveRow => dataGrid.GetActiveCellRow();

    /// <summary>
    /// The cell under the grid's active position, read from the output when it is calculated,
    /// otherwise from the input. Null when there is no action, no active cell or neither dataset is
    /// calculated.
    /// </summary>
    public Cell ActiveCell
      {
      get
        {
        if (ActiveAction != null && dataGrid.GetActiveCellColumn() >= 0 && dataGrid.GetActiveCellRow() >= 0)
          {
          bool outputIsValid = MetaDataset.IsCalculated(ActiveAction.FirstOutput);
          bool inputIsValid = MetaDataset.IsCalculated(ActiveAction.FirstInput);

          if (outputIsValid)
            {
            return GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow());
            }

          if (inputIsValid)
            {
            return GetCell(ActiveAction.FirstInput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow());
            }
          }

        return null;
        }
      }

    public Table Table => _table;

    public override ModelObject ModelObject => Table;

    public int RowCount => dataGrid.GetRowCount();

    public bool ShowResultTableFlag
      {
      get => ctlTitle.IsIconVisible();
      set => ctlTitle.SetIconVisible(value);
      }

    /// <summary>
    /// Width of the last button plus 30, or 50 with no buttons. Example: a last button 120 wide
    /// gives 150. ActualWidth is 0 until layout has run, which gives 30.
    /// </summary>
    public override int MinWidth
      {
      get
        {
        BigToggleButton lastButton = CollectionChecks.LastOrNull(ActionButtons);
        if (lastButton != null)
          {
          return (int) lastButton.ActualWidth + 30;
          }

        return 50;
        }
      }

    public override int MinHeight
      {
      get
        {
        // A title height of 0 means layout has not measured the title yet; UpdateLayout forces a
        // pass so the sum below uses real sizes.
        if (TitleHeight == 0)
          {
          UpdateLayout();
          }

        return TitleHeight + MinContentHeight;
        }
      }

    /// <summary>
    /// Toolbar height plus the grid border's vertical margins and border thickness, truncated to
    /// int. Example: toolbar 40, margins 2 and 2, borders 1 and 1 give 46.
    /// </summary>
    public override int MinContentHeight =>
      (int) (GetElementHeight(tbrActions) + bdrGrid.Margin.Top + bdrGrid.Margin.Bottom + bdrGrid.BorderThickness.Top + bdrGrid.BorderThickness.Bottom);

    public override UIElement ContentControl => grdContent;

    public override ModelObjectState State
      {
      get => base.State;
      // Only a partial search match uses a medium selected-cell border and shows a border on
      // focus; every other state uses the system fill color and no focus border.
      set
      {
      base.State = value;

      dataGrid.SetSelectedCellBorderColor(value == ModelObjectState.SearchedPartialMatch
                                          ? (Color) FindResource("MediumColor")
                                          : (Color) FindResource("SystemFill"));
      dataGrid.SetShowBorderOnFocus(value == ModelObjectState.SearchedPartialMatch);
      }
      }

    public void Clear()
      {
      // Puts the grid into its busy state with both flags set, the same call Refresh makes when
      // there is no active action.
      dataGrid.SetBusy(true, true);
      }

    public void SetScrollOffset(Point offset)
      {
      dataGrid.SetScrollOffset(offset);
      }

    public override void HideBorder()
      {
      bdrContent.BorderThickness = new Thickness(0);
      bdrContent.Effect = null;
      }

    public override void ShowBorder()
      {
      bdrContent.BorderThickness = new Thickness(1);
      // Restores the shadow only when this control is selected, matching what the IsSelected
      // setter applies.
      bdrContent.Effect = _isSelected ? SelectedBorderEffect : null;
      }

    public override void FocusOverride()
      {
      dataGrid.HandleFocusOnSelectionChanged();
      }
    #endregion Properties

    #region View Public Properties

    /// <summary>
    /// Gets or sets the active action.
    /// </summary>
    /// <value>
    /// The active action.
    /// </value>
    public ActionBase ActiveAction
      {
      get => _activeAction;
      // Assigning the same action does nothing, so no refresh happens; callers that need a redraw
      // must call Refresh themselves. Otherwise the order is: store, write through to the table,
      // restyle the buttons, rebuild the grid, raise selection changed.
      set
      {
      if (_activeAction == value)
        {
        return;
        }

      _activeAction = value;

      // setting the ActiveAction also sets the ActionTable's ActiveAction
      _table.ActiveAction = _activeAction;

      UpdateActionButtons();

      Refresh();
      OnSelectionChanged();
      }
      }

    /// <summary>
    /// Gets a value indicating whether this instance has selected actions.
    /// </summary>
    /// <value>
    /// True if this instance has selected actions; otherwise, false.
    /// </value>
    public bool HasSelectedActions => !CollectionUtil.IsListNullOrEmpty(SelectedActions);

    /// <summary>
    /// Gets a value indicating whether this instance is active action selected.
    /// </summary>
    /// <value>
    /// True if this instance is active action selected; otherwise, false.
    /// </value>
    public bool IsActiveActionSelected => SelectedActions.Contains(ActiveAction);
    #endregion View Public Properties

    #region Selection Handling

    /// <summary>
    /// Selects the active action.
    /// </summary>
    /// <param name="isSelected">if set to <c>true</c> [is selected].</param>
    /// <param name="raiseSelectionChanged">if set to <c>true</c> [raise selection changed].</param>
    public void SelectActiveAction(bool isSelected, bool raiseSelectionChanged = true)
      {
      if (isSelected)
        {
        if (!SelectedActions.Contains(ActiveAction))
          {
          SelectedActions.Clear();
          SelectedActions.Add(ActiveAction);
          UpdateActionButtons();
          UnselectColumns();
          if (raiseSelectionChanged)
            {
            OnSelectionChanged();
            }
          }
        }
      else // unselect
        {
        if (!CollectionChecks.HasItems(SelectedActions))
          {
          return;
          }

        SelectedActions.Clear();
        UpdateActionButtons();
        if (raiseSelectionChanged)
          {
          OnSelectionChanged();
          }
        }
      }

    /// <summary>
    /// Selects the action.
    /// </summary>
    /// <param name="action">The action.</param>
    private void SelectAction(ActionBase action)
      {
      // Commits a pending title rename and makes this the workspace's selected object before the
      // action changes, so later handlers see this table as selected.
      ctlTitle.CommitEdit();
      Workspace.SetSelectedObject(this);

      ActiveAction = action;

      // SelectActiveAction selects the object, so that changing an action attempts to select the Table
      // and therefore triggers a SelectionChanging event in the WorkArea and shows this object in the
      // Workspace if it's not already highlighted on a different tab.
      SelectActiveAction(true);
      }

    /// <summary>
    /// Selects the multiple actions.
    /// </summary>
    /// <param name="action">The action.</param>
    private void SelectMultipleActions(ActionBase action)
      {
      // Shift-clicking the active action itself changes nothing.
      if (action == ActiveAction)
        {
        return;
        }

      ctlTitle.CommitEdit();
      Workspace.SetSelectedObject(this);

      SelectedActions.Clear();

      // Selects every action between the clicked one and the active one, inclusive, in table
      // order; ActiveAction itself does not change. Example: active at 1, Shift-click at 4 selects
      // 1 to 4; Shift-click at 0 swaps the bounds and selects 0 to 1.
      int index1 = Table.Actions.IndexOf(action);
      int index2 = Table.ActiveActionIndex;

      if (index1 > index2)
        {
        HelperUtil.Swap(ref index1, ref index2);
        }

      for (int index = index1; index <= index2; index++)
        {
        SelectedActions.Add(Table.Actions[index]);
        }

      UpdateActionButtons();
      OnSelectionChanged();
      }

    /// <summary>
    /// Updates the action buttons.
    /// </summary>
    private void UpdateActionButtons()
      {
      // Checked follows membership in SelectedActions and the active marker follows ActiveAction.
      // Suppression keeps the IsChecked writes from re-entering selection; the flag is set back to
      // false at the end whatever it was before.
      _suppressActionButtonCheckEvents = true;

      foreach (BigToggleButton btn in ActionButtons)
        {
        var action = (ActionBase) btn.Tag;
        btn.IsChecked = (SelectedActions.Contains(action));
        btn.SetActive(action == ActiveAction);
        }

      _suppressActionButtonCheckEvents = false;
      }

    /// <summary>
    /// Gets the active action button.
    /// </summary>
    /// <value>
    /// The active action button.
    /// </value>
    public BigToggleButton ActiveActionButton => FindActionButton(ActiveAction);

    #endregion Selection Handling

    #region Action Dragging

    /// <summary>
    /// Initializes the drag drop helper.
    /// </summary>
    public void InitializeDragDropHelper()
      {
      // create the helper...
      _dragDropHelper = new ActionDragDropHelper(Orientation.Horizontal, this, this, ActionButtons.Cast<Control>().ToList());
      }

    /// <summary>
    /// Handles the MouseMove event of the Button control when dragging is possible.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
    private void btnAction_BigMouseMove(object sender, MouseEventArgs e)
      {
      // With the left button down, drags this button together with the selected actions. The
      // helper is created fresh for each drag and released as soon as MoveButton returns.
      if (e.LeftButton == MouseButtonState.Pressed)
        {
        // ...and move the selected item using the helper.
        InitializeDragDropHelper();
        _dragDropHelper.MoveButton((BigToggleButton) sender, SelectedActions);
        _dragDropHelper = null;
        }
      }

    /// <summary>
    /// Handles the DragEnter event of the action buttons.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.DragEventArgs" /> instance containing the event data.</param>
    private void btnAction_DragEnter(object sender, DragEventArgs e)
      {
      _dragDropHelper?.DragEnterButton((BigToggleButton) sender, e);
      }

    /// <summary>
    /// Handles the DragLeave event of the action buttons.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.DragEventArgs" /> instance containing the event data.</param>
    private void btnAction_DragLeave(object sender, DragEventArgs e)
      {
      _dragDropHelper?.DragLeaveButton();
      }

    /// <summary>
    /// Handles the DragOver event of the action buttons.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
    private void btnAction_DragOver(object sender, DragEventArgs e)
      {
      _dragDropHelper?.DropOverButton((BigToggleButton) sender, e);
      }

    /// <summary>
    /// Handles the Drop event of the action buttons.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.DragEventArgs" /> instance containing the event data.</param>
    private void btnAction_Drop(object sender, DragEventArgs e)
      {
      _dragDropHelper?.DropButton((BigToggleButton) sender, e);
      }

    private void dzGrid_DragEnter(object sender, DragEventArgs e)
      {
      // On an allowed drop, highlights the button of the active action, or of the last action when
      // none is active, as the insertion target, and lights up the drop zone.
      if (CanDropOnDataGrid(sender, e))
        {
        _dragDropHelper?.DragEnterButton(
          FindActionButton(ActiveAction ?? Table.Actions.Last()), true, e);
        ActivateActionDropZone(true);
        }
      }

    private void dzGrid_DragLeave(object sender, DragEventArgs e)
      {
      _dragDropHelper?.DragLeaveGrid();
      ActivateActionDropZone(false);
      }

    private void dzGrid_DragOver(object sender, DragEventArgs e)
      {
      // Recomputes the effect on every move because holding or releasing Ctrl switches between
      // copy and move; Handled stops further routing.
      CanDropOnDataGrid(sender, e);
      e.Handled = true;
      }

    private void dzGrid_Drop(object sender, DragEventArgs e)
      {
      DropOnDataGrid(sender, e);
      e.Handled = true;
      }

    private bool CanDropOnDataGrid(object target, DragEventArgs e)
      {
      // Starting from None means every false return below refuses the drop.
      e.Effects = DragDropEffects.None;

      // Only a list of actions is accepted as drag data.
      if (!e.Data.GetDataPresent(typeof(List<ActionBase>)))
        {
        return false;
        }

      var actions = (List<ActionBase>) e.Data.GetData(typeof(List<ActionBase>));

      // No dragging Table Insert and Column Insert actions here.
      if (actions.Any(action => ActionQueries.IsTableInsert(action)))
        {
        return false;
        }

      // The first action's table decides the source: no table means the actions come from the
      // action bar and are moved; another table means copy with Ctrl, move without; this same
      // table refuses the drop.
      Table table = actions[0].Table;
      if (table == null)
        {
        e.Effects = DragDropEffects.Move;
        return true; // from action bar
        }

      // no copies onto the same Table
      if (table != Table)
        {
        bool isControlKeyPressed = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
        e.Effects = isControlKeyPressed ? DragDropEffects.Copy : DragDropEffects.Move;
        return true;
        }

      return false;
      }

    private void DropOnDataGrid(object target, DragEventArgs e)
      {
      // Checks again at drop time because data and key state may differ from the last DragOver.
      if (!CanDropOnDataGrid(target, e))
        {
        return;
        }

      _dragDropHelper?.DragLeaveGrid();

      var actions = (List<ActionBase>) e.Data.GetData(typeof(List<ActionBase>));
      // New actions go right after the active action, or to -1 when there is none. Example: active
      // action at index 2 inserts at 3.
      var atIndex = ActiveAction != null ? Table.ActiveActionIndex + 1 : -1;

      // Actions from the action bar are run as inserts with this control as the drop target;
      // actions from another table are copied with Ctrl and moved without.
      if (actions[0].Table == null)
        {
        WorkArea.SetDropTargetTable(this);
        WorkArea.RunInsertActions(actions, atIndex);
        }
      else if ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
        {
        WorkArea.RunCopyToTableActions(this, atIndex);
        }
      else
        {
        WorkArea.RunMoveToTableActions(this, atIndex);
        }
      }

    public void ShowActionDropZone(bool multipleActions)
      {
      // Creates the helper that the drag handlers use while the zone is shown.
      InitializeDragDropHelper();

      // The overlay is not shown for a skipped search match. Its text is singular or plural, it
      // starts inactive until a drag enters, and Z-index 1 places it above the grid.
      if (State != ModelObjectState.SkippedSearchMatch)
        {
        dzGrid.CellText = multipleActions
                                          ? StrAddActionsHere2
                                          : StrAddActionHere;
        dzGrid.SetActive(false);
        SetVisibility(true, dzGrid);
        Panel.SetZIndex(dzGrid, 1);
        }
      }

    public void HideActionDropZone()
      {
      SetVisibility(false, dzGrid);
      // Releases the helper so drag handlers do nothing once the zone is hidden.
      _dragDropHelper = null;
      }

    private void ActivateActionDropZone(bool isActive)
      {
      dzGrid.SetActive(isActive);
      }
    #endregion Action Dragging

    #region Data Grid Events

    #region Copy Methods

    public bool CanCopyCell => ClipboardHelper2.CanCopyCell(dataGrid);

    public void CopyCell()
      {
      ClipboardHelper2.CopyCell(dataGrid);
      }
    #endregion Copy Methods

    #region Columns

    /// <summary>
    /// The grid's live column list, to which Refresh appends through AddColumnsToTable.
    /// </summary>
    public DataGridColumnList Columns
      {
      get => dataGrid.GetColumns();
      set => dataGrid.SetColumns(value);
      }

    public bool CanFitColumns
      {
      get
        {
        // Fitting is offered when the grid has columns and the control is not a skipped search
        // match.
        return State != ModelObjectState.SkippedSearchMatch && !CollectionUtil.IsListNullOrEmpty(dataGrid.GetColumns());
        }
      }

    public void FitColumns()
      {
      // Fits every column's width to its content and header.
      dataGrid.FitColumnsContentToHeader(0);
      }

    #endregion Column Filter

    /// <summary>
    /// Format of the table column behind the active grid column, taken from the output when
    /// calculated, otherwise from the input. DontCare when there is no action, no active column,
    /// the index is past the dataset's fields, or no table column has that name.
    /// </summary>
    public ColumnFormat ActiveColumnFormat
      {
      get
        {
        if (ActiveAction != null && dataGrid.GetActiveCellColumn() >= 0)
          {
          bool outputIsValid = MetaDataset.IsCalculated(ActiveAction.FirstOutput);
          bool inputIsValid = MetaDataset.IsCalculated(ActiveAction.FirstInput);
          Dataset ds = null;

          if (outputIsValid)
            {
            ds = ActiveAction.FirstOutput.Dataset;
            }
          else if (inputIsValid)
            {
            ds = ActiveAction.FirstInput.Dataset;
            }

          if (ds != null && dataGrid.GetActiveCellColumn() <= ds.Fields.Length - 1)
            {
            Column column = Table.Columns.FindByKey(ds.Fields[dataGrid.GetActiveCellColumn()].Name);
            if (column != null)
              {
              return column.Format;
              }
            }
          }

        return ColumnFormat.DontCare;
        }
      }

    #region Column Selections

    public bool HasSelectedColumns
      {
      get => dataGrid.HasSelectedColumns();
      }

    /// <summary>
    /// Returns null rather than an empty list when nothing is selected or the names cannot be read;
    /// otherwise one table column per selected name, in selection order.
    /// </summary>
    public List<Column> SelectedColumns
      {
      get
        {
        if (!HasSelectedColumns)
          {
          return null;
          }

        var names = SelectedColumnNames;
        if (CollectionUtil.IsListNullOrEmpty(names))
          {
          return null;
          }

        var columns = new List<Column>();
        foreach (string name in names)
          {
          columns.Add(Table.Columns.FindByKey(name));
          }

        return columns;
        }
      }

    /// <summary>
    /// The name of the first index the grid reports as selected; null when nothing is selected or
    /// that index is outside the column list.
    /// </summary>
    public string SelectedColumnName
      {
      get
        {
        if (!HasSelectedColumns)
          {
          return null;
          }

        int index = dataGrid.GetSelectedColumns().First();
        if (!NumberUtil.IsBetween(index, 0, dataGrid.GetColumns().Count - 1))
          {
          return null;
          }

        return dataGrid.GetColumns()[index].Name;
        }
      }

    /// <summary>
    /// All or nothing: an out-of-range index reports an error, clears the grid's selection, redraws
    /// and returns an empty list. Example: 4 columns with selection {1, 6}: column 1's name is
    /// added, then 6 fails and the list is emptied.
    /// </summary>
    private List<string> SelectedColumnNames
      {
      get
        {
        if (!HasSelectedColumns)
          {
          return null;
          }

        var names = new List<string>();
        foreach (int index in dataGrid.GetSelectedColumns())
          {
          if (NumberUtil.IsBetween(index, 0, dataGrid.GetColumns().Count - 1))
            {
            names.Add(dataGrid.GetColumns()[index].Name);
            }
          else
            {
            ErrorReporter.ShowError(string.Format(MsgUnexpectedIndexSelectedColumn, index, dataGrid.GetColumns().Count));
            names.Clear();
            dataGrid.GetSelectedColumns().Clear();
            dataGrid.UpdateCellsArea(refresh: true);
            break;
            }
          }

        return names;
        }
      }

    /// <summary>
    /// When the summary window shows this table it is re-initialized; after unselecting,
    /// SelectedColumnName is null.
    /// </summary>
    public void UnselectColumns()
      {
      dataGrid.UnselectColumns();

      if (AppServices.GetSummaryWindow() != null && AppServices.GetSummaryWindow().GetTable() == Table)
        {
        AppServices.InitializeSummaryDataGrid(Table, ActiveAction, SelectedColumnName);
        }
      }

    #endregion Column Selections

    /// <summary>
    /// Fill the datagrid columns associated to the table
    /// with the columns from the passed dataset, if
    /// missing.
    /// NOTE: only available when there is a selected Action.
    /// </summary>
    /// <param name="ds">The ds.</param>
    private void AddColumnsToTable(Dataset ds)
      {
      // For each field, reuses the table column with that name or creates one with a format
      // suggested from the field. Grid columns are always appended with the table column's stored
      // width, while table columns are added only when missing.
      Column column;
      foreach (Field field in ds.Fields)
        {
        string name = field.Name;
        column = Table.Columns.FindByKey(name);
        if (column == null)
          {
          ColumnFormat format = TypeDetector.SuggestNumberFormat(field);
          column = new Column(name, format);
          Table.Columns.Add(column);
          }

        dataGrid.GetColumns().Add(new DataGridColumn(column.Name, column.Width));
        }
      }
    #endregion Data Grid Events

    #region Action Buttons

    /// <summary>
    /// Gets the action buttons.
    /// </summary>
    /// <value>
    /// The action buttons.
    /// </value>
    public List<BigToggleButton> ActionButtons => tbrActions.Items.OfType<BigToggleButton>().ToList();

    /// <summary>
    /// Gets the visible action button count.
    /// </summary>
    /// <value>
    /// The visible action button count.
    /// </value>
    public int VisibleActionButtonCount => ActionButtons.Count(e => e.IsVisible);

    /// <summary>
    /// Gets the overflow button.
    /// </summary>
    /// <value>
    /// The overflow button.
    /// </value>
    public ToggleButton OverflowButton => tbrActions.GetToggleButton();

    /// <summary>
    /// Finds the action button.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <returns></returns>
    public BigToggleButton FindActionButton(ActionBase action)
      {
      // SingleOrDefault returns null with no match and throws if two buttons carry the same
      // action, so each action may have at most one button.
      if (action != null)
        {
        return ActionButtons.SingleOrDefault(e => e.Tag == action);
        }

      return null;
      }
    #endregion Action Buttons

    #region Context Menu Events

    /// <summary>
    /// Adds a filter keeping rows matching, or not matching, the cell value,
    /// referring to the active column.
    /// </summary>
    /// <param name="removeValue">if set to <c>true</c> the filter will remove th cell value.</param>
    private void AddFilterBySelectedCell(bool removeValue)
      {
      // Needs an active cell; the column name and the cell are read from the output dataset.
      if (dataGrid.GetActiveCellColumn() == -1 || dataGrid.GetActiveCellRow() == -1)
        {
        return;
        }

      WorkArea.AddFilterBasedOnCell(
        GetColumnName(
          Table,
          ActiveAction.FirstOutput.Dataset,
          dataGrid.GetActiveCellColumn()),
        GetCell(
          ActiveAction.FirstOutput.Dataset,
          dataGrid.GetActiveCellColumn(),
          dataGrid.GetActiveCellRow()),
        removeValue);
      }

    /// <summary>
    /// Adds a filter keeping rows greater or less than the active numeric cell.
    /// </summary>
    private void AddComparisonFilterBySelectedNumericCell(bool greater)
      {
      // Only a numeric cell produces a filter. The script is built from constant pieces: prefix,
      // column name, keep-rows part, column name, space, the comparison sign, space, the value,
      // suffix.
      Cell cell = GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow());
      if (cell == null || !cell.IsNumber)
        {
        return;
        }

      string comparison = greater ? ">" : "<";
      string columnName = dataGrid.GetColumns()[dataGrid.GetActiveCellColumn()].Name;
      var number = (Cell.Number) cell;
      // Invariant culture fixes the decimal separator; a negative value is wrapped in parentheses.
      // Example: -2.5 becomes (-2.5), while 3 stays 3.
      string strNumber = number.Item.ToString(System.Globalization.CultureInfo.InvariantCulture);
      string strFilterParameter = number.Item < 0
                                    ? "(" + strNumber + ")"
                                    : strNumber;

      string actionScript = StrActionRule + columnName + StrActionKeepRows + columnName + StrSpace +
          comparison + StrSpace + strFilterParameter + StrActionKeepRowsSuffix;
      WorkArea.RunActionScript(actionScript);
      }

    private void ShowFindActionsWindow()
      {
      // Needs a selected column to search for.
      string columnName = SelectedColumnName;
      if (string.IsNullOrEmpty(columnName))
        {
        return;
        }

      FindActionsWindow.ShowFindActions(columnName);
      }

    private void ShowFilterProfileColumnWindow()
      {
      if (ActiveAction == null)
        {
        return;
        }

      if (!ActiveAction.IsOutputValid)
        {
        return;
        }

      if (string.IsNullOrEmpty(SelectedColumnName))
        {
        return;
        }

      // Opens only for calculated output and a selected column, which the guards above check in
      // turn.
      SummaryWindow.Open(Table, ActiveAction, SelectedColumnName);
      }

    private void ShowCellMetadataWindow()
      {
      // Passes the active cell, null when none, with the format of its column.
      CellMetadataWindow.ShowForCell(ActiveCell, ActiveColumnFormat);
      }

    #endregion Context Menu Events

    #region Cell menu events

    #region Methods

    /// <summary>
    /// Sets the cell value header for the menu items.
    /// </summary>
    /// <param name="menuItem"></param>
    /// <param name="text">The text with a mnemonic ("_") before the letter that may be used as shortcut.</param>
    /// <param name="value"></param>
    private void SetCellValueMenuHeader(MenuItem menuItem, string text, string value)
      {
      // Mnemonics and line breaks are stripped from the value so an underscore in data does not
      // become an access key and the header stays on one line; the label is plain and the value
      // bold.
      value = StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(value));
      var textBlock = new TextBlock();
      textBlock.Inlines.Add(text + Constants.Spaces);
      textBlock.Inlines.Add(new Run(value) { FontWeight = FontWeights.Bold });
      menuItem.Header = textBlock;
      }

    #endregion Methods

    private void dataGrid_CellContextMenuOpened(object sender, RoutedEventArgs e)
      {
      // Enables the filter, clean-up and trim items only for calculated output. When the output is
      // not valid, item headers keep whatever the previous opening set.
      bool isValid = ActiveAction != null && ActiveAction.IsOutputValid;

      // The Columns Menu is set (and enabled/disabled) through events triggered from the DataGrid Control, but since this ContextMenu is not attached
      // to the DataGrid, we need to handle its enabled/disabled state manually. Additionally, any headers that are
      // set due to the user having right-clicked on a cell with content, must be, in turn, reset to default, in the case that
      // the user right-clicks a cell that is empty (as we would want to display the default/emplty - no value- menu header for the hypothetical filter option)
      mnuCellFilter.IsEnabled = isValid;
      mnuCellCleanUp.IsEnabled = isValid;
      mnuCellTrim.IsEnabled = isValid;

      if (isValid)
        {
        // cell to have filter options?
        var cell = GetCellTextAlignmentColor(dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow());

        Cell ds = GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow());

        if (!string.IsNullOrEmpty(cell.Item1))
          {
          string value = cell.Item1;

          SetCellValueMenuHeader(mnuCellFilterKeep, Constants.MnuCellsFilterKeepCell, value);

          SetCellValueMenuHeader(mnuCellFilterRemove, Constants.MnuCellsFilterRemoveCell, value);

          SetCellValueMenuHeader(mnuCellCleanUpKeep, Constants.MnuCellsFilterKeepCell, value);

          SetCellValueMenuHeader(mnuCellCleanUpRemove, Constants.MnuCellsFilterRemoveCell, value);
          }

        else
          {
          mnuCellFilterKeep.Header = Constants.MnuCellsFilterKeepCellDefault;
          mnuCellFilterRemove.Header = Constants.MnuCellsFilterRemoveCellDefault;
          mnuCellCleanUpKeep.Header = Constants.MnuCellsFilterKeepCellDefault;
          mnuCellCleanUpRemove.Header = Constants.MnuCellsFilterRemoveCellDefault;
          }

        // numeric?
        if (ds?.IsNumber == true)
          {
          SetCellValueMenuHeader(mnuCellFilterGreater, Constants.MnuCellsFilterGreater, cell.Item1);

          SetCellValueMenuHeader(mnuCellFilterLess, Constants.MnuCellsFilterLess, cell.Item1);
          }

        else // if we have a menu item that says '' the value displayed in the actual UI is wrong
          {
          mnuCellFilterGreater.Header = Constants.MnuCellsFilterGreaterByColumnNumeric;
          mnuCellFilterLess.Header = Constants.MnuCellsFilterLessByColumnNumeric;
          }

        EnableControls(ds?.IsNumber == true, mnuCellFilterGreater, mnuCellFilterLess);

        // trim cells to have their values considered
        mnuCellTrimAboveRow.IsEnabled = dataGrid.GetActiveCellRow() > 0;
        mnuCellTrimBelowRow.IsEnabled = dataGrid.GetActiveCellRow() < dataGrid.GetRowCount() - 1;
        }
      }

    /// <summary>
    /// Handles the Click event of the mnuCellCopy control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuCellCopy_Click(object sender, RoutedEventArgs e)
      {
      CopyCell();
      }

    /// <summary>
    /// Handles the Click event of the mnuCellMetadata control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuCellMetadata_Click(object sender, RoutedEventArgs e)
      {
      ShowCellMetadataWindow();
      }

    private void mnuCellFilterKeep_Click(object sender, RoutedEventArgs e)
      {
      AddFilterBySelectedCell(removeValue: false);
      }

    private void mnuCellFilterRemove_Click(object sender, RoutedEventArgs e)
      {
      AddFilterBySelectedCell(removeValue: true);
      }

    private void mnuCellFilterLess_Click(object sender, RoutedEventArgs e)
      {
      AddComparisonFilterBySelectedNumericCell(false);
      }

    private void mnuCellFilterGreater_Click(object sender, RoutedEventArgs e)
      {
      AddComparisonFilterBySelectedNumericCell(true);
      }

    private void mnuCellCleanUpKeep_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.AddCleanIfAction(
        ContractsUtil.GetColumnName(Table, ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn()),
        ContractsUtil.GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow()),
        removeValue: false);
      }

    private void mnuCellCleanUpRemove_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.AddCleanIfAction(
        ContractsUtil.GetColumnName(Table, ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn()),
        ContractsUtil.GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow()),
        removeValue: true);
      }

    private void mnuCellTrimAboveRow_Click(object sender, RoutedEventArgs e)
      {
      // Works with a 1-based row number and the half point rowCount / 2 in integer division. In
      // the first half it passes rowIndex - 1 with flags false, true; otherwise rowCount -
      // rowIndex + 1 with true, false. Example with 10 rows: active row 2 gives rowIndex 3 < 5 and
      // passes 2; active row 7 gives rowIndex 8 and passes 3.
      int rowCount = dataGrid.GetRowCount();
      int rowIndex = dataGrid.GetActiveCellRow() + 1;
      if (rowIndex < rowCount / 2)
        {
        WorkArea.AddTrimRowsAction(rowIndex - 1, false, true);
        }
      else
        {
        WorkArea.AddTrimRowsAction(rowCount - rowIndex + 1, true, false);
        }
      }

    private void mnuCellTrimAboveValue_Click(object sender, RoutedEventArgs e)
      {
      // Sends the table column object and the active output cell; false here and true in the below
      // variant tell the two trims apart.
      WorkArea.AddTrimCellAction(
        ContractsUtil.GetColumn(Table, ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn()),
        ContractsUtil.GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow()),
        false);
      }

    private void mnuCellTrimBelowRow_Click(object sender, RoutedEventArgs e)
      {
      // Same split as trim above, with the counts shifted by one. Example with 10 rows: active row
      // 2 gives rowIndex 3 and passes 3 with false, false; active row 7 gives rowIndex 8 and
      // passes 2 with true, true.
      int rowCount = dataGrid.GetRowCount();
      int rowIndex = dataGrid.GetActiveCellRow() + 1;
      if (rowIndex < rowCount / 2)
        {
        WorkArea.AddTrimRowsAction(rowIndex, false, false);
        }
      else
        {
        WorkArea.AddTrimRowsAction(rowCount - rowIndex, true, true);
        }
      }

    private void mnuCellTrimBelowValue_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.AddTrimCellAction(
        ContractsUtil.GetColumn(Table, ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn()),
        ContractsUtil.GetCell(ActiveAction.FirstOutput.Dataset, dataGrid.GetActiveCellColumn(), dataGrid.GetActiveCellRow()),
        true);
      }

    #endregion Cell menu events

    #region Tab menu events

    private void ctlTitle_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
      // Each title item is enabled from the current WorkArea and project state; the result item's
      // header depends on whether this table is currently the project's result table.
      mnuTableDeriveFrom.IsEnabled = WorkArea.CanDeriveTableFromClipboard();
      mnuTablePasteAction.IsEnabled = WorkArea.CanPasteActionFromClipboard();
      mnuTableMove.IsEnabled = WorkArea.GetActiveProject().HasMultipleTabs;
      mnuTableMerge.IsEnabled = WorkArea.CanMergeTables();
      mnuTableResult.Header = WorkArea.GetActiveProject().IsResultTable(Table) ? Constants.CmnuTableResultTableDefault : Constants.CmnuTableResultTableResult;
      }

    private void mnuTableCopy_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.CopyTableToClipboard();
      }

    private void mnuTablePasteAction_Click(object sender, RoutedEventArgs e)
      {
      // Pastes with index -1, whereas the action menu pastes at the active action's index.
      WorkArea.RunPasteModelObject(-1);
      }

    private void mnuTableRename_Click(object sender, RoutedEventArgs e)
      {
      ctlTitle.BeginEdit();
      }

    private void mnuTableDerive_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.Derive();
      }

    private void mnuTableDeriveChart_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.DeriveChart();
      }

    private void mnuTableMove_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.MoveTable();
      }

    private void mnuTableDeriveFrom_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.CopyTableFromClipboard();
      }

    private void mnuTableMerge_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.Merge();
      }

    private void mnuTableFitColumns_Click(object sender, RoutedEventArgs e)
      {
      FitColumns();
      }

    private void mnuTableResult_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ResultTableToggle(Table);
      }

    private void mnuTableRemove_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RemoveTable();
      }
    #endregion Tab menu events

    #region Action menu events

    /// <summary>
    /// Sets up the action context menu.
    /// </summary>
    private void SetupActionContextMenu(ContextMenu cmnuAction)
      {
      // Reads ActiveAction, which the right-click handler set through SelectAction just before;
      // items are looked up by name in the shared menu.
      ActionBase action = ActiveAction;
      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionRun")).IsEnabled =
        !action.IsDisabled && !AutoRunService.IsRunning();

      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionInvalidate")).IsEnabled =
        !action.IsDisabled && action.IsOutputValid;

      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionCopy")).IsEnabled =
        WorkArea.CanCopyActionToClipboard();

      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionPaste")).IsEnabled = WorkArea.CanPasteActionFromClipboard();

      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionRemoveFrom")).IsEnabled = WorkArea.CanMoveActions();

      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionSplit")).IsEnabled = WorkArea.CanSplitAction();

      // The sandbox submenu is enabled only for calculated output and is rebuilt only then.
      MenuItem mnuSandbox = (MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionSandbox");
      Separator sepActionSandbox = (Separator) LogicalTreeHelper.FindLogicalNode(cmnuAction, "sepActionSandbox");
      mnuSandbox.IsEnabled = action.IsOutputValid;
      if (mnuSandbox.IsEnabled)
        {
        InitializeSandboxMenuItems(action, mnuSandbox, sepActionSandbox);
        }

      // set the export menu items' enabled state
      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionSendToTextFile")).IsEnabled = CanSendDataset;
      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionSendToExcelSpreadsheet")).IsEnabled = CanSendDataset;
      ((MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionSendToTableau")).IsEnabled = CanSendDataset;

      // sandbox ending
      var mnuActionSandboxEnd = (MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionSandboxEnd");
      var sepActionSandboxEnd = (Separator) LogicalTreeHelper.FindLogicalNode(cmnuAction, "sepActionSandboxEnd");
      // The end-sandbox item and its separator are visible only for a sandbox table and enabled
      // only when WorkArea allows moving actions out of it.
      SetVisibility(Table.IsSandbox, mnuActionSandboxEnd, sepActionSandboxEnd);
      if (Table.IsSandbox)
        {
        mnuActionSandboxEnd.IsEnabled = WorkArea.CanMoveActionsFromActiveSandbox();
        }

      // disable/enable
      var mnuActionDisableEnable = (MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuAction, "mnuActionDisableEnable");
      mnuActionDisableEnable.IsEnabled = WorkArea.CanDisableEnableAction(action);
      // The header names the opposite of the action's current state.
      mnuActionDisableEnable.Header = action.IsDisabled ? Constants.MnuActionsEnableAction : Constants.MnuActionsDisableAction;
      }

    /// <summary>
    /// Runs the selected action.
    /// </summary>
    private void mnuActionRun_Click(object sender, RoutedEventArgs e)
      {
      AutoRunService.RunAction(ActiveAction);
      }

    private void mnuActionInvalidate_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.InvalidateActions();
      }

    private void mnuActionDisableEnable_Click(object sender, RoutedEventArgs e)
      {
      // Requests the opposite of the active action's current disabled state.
      WorkArea.RunDisableEnableAction(!ActiveAction.IsDisabled);
      }

    private void mnuActionCopy_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.CopyActionToClipboard();
      }

    private void mnuActionPaste_Click(object sender, RoutedEventArgs e)
      {
      // Pastes at the active action's index, unlike the title menu's -1.
      WorkArea.RunPasteModelObject(Table.ActiveActionIndex);
      }

    private void mnuActionRemove_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RemoveAction();
      }

    private void mnuActionRemoveFrom_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RunRemoveFromActiveActionIndex();
      }

    private void mnuActionSplit_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.SplitActiveAction();
      }

    private void mnuActionSandboxNew_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RunSandboxNew(null);
      }

    private void mnuActionSandboxExisting_Click(object sender, RoutedEventArgs e)
      {
      // Tag holds the sandbox table assigned when InitializeSandboxMenuItems built this item.
      var existingSandbox = (Table) ((MenuItem) sender).Tag;
      WorkArea.RunSandboxStart(existingSandbox);
      }

    private void mnuActionSendToTextFile_Click(object sender, RoutedEventArgs e)
      {
      SendToTextFile();
      }

    private void mnuActionSendToExcelSpreadsheet_Click(object sender, RoutedEventArgs e)
      {
      SendToExcelSpreadsheet();
      }

    private void mnuActionSendToTableau_Click(object sender, RoutedEventArgs e)
      {
      SendToTableau();
      }

    private void mnuActionSendToQlik_Click(object sender, RoutedEventArgs e)
      {
      SendToQlik();
      }

    private void mnuActionSendToDataset_Click(object sender, RoutedEventArgs e)
      {
      SendToDatasetFile();
      }

    private void mnuActionCopyData_Click(object sender, RoutedEventArgs e)
      {
      // Copies the output data, passing indexes that run from 0 to the last output field.
      ClipboardHelper2.CopyData(dataGrid, ActiveAction.FirstOutput.Dataset, Table, CollectionUtil.IntList(0, ActiveAction.FirstOutput.Dataset.FieldNames.Length - 1, 1));
      }

    private void mnuActionSendToServer_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RunSendToServer();
      }

    private void mnuActionCollapse_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RunCollapseClonedAction();
      }

    /// <summary>
    /// Initializes the sandbox menu items.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="menuItem">The menu item.</param>
    /// <param name="sepActionSandbox">The separator bar.</param>
    private void InitializeSandboxMenuItems(ActionBase action, MenuItem menuItem, Separator sepActionSandbox)
      {
      // remove previously added items
      var menuItemsToRemove = menuItem.Items.OfType<MenuItem>().Where(e => e.Tag is Table).ToList();
      for (int itemIndex = menuItemsToRemove.Count - 1; itemIndex >= 0; itemIndex--)
        {
        menuItem.Items.Remove(menuItemsToRemove[itemIndex]);
        }

      // Lists the project's sandbox tables except the action's own table, each labelled without
      // mnemonics and tagged with its table.
      IEnumerable<Table> sandboxedTables = ActionQueries.GetSandboxedTables(WorkArea.GetActiveProject()).Where(e => action.Table != e);
      foreach (Table sandbox in sandboxedTables)
        {
        var mnuSubItemEnd = new MenuItem
        {
          Header = WpfUtil.RemoveMnemonic(sandbox.Name),
          Tag = sandbox
        };
        mnuSubItemEnd.Click += mnuActionSandboxExisting_Click;
        menuItem.Items.Add(mnuSubItemEnd);
        }

      // show menu items only if there are existing sandboxes
      SetVisibility(sandboxedTables.Any(), sepActionSandbox);
      }

    /// <summary>
    /// Setups the and open multiple actions context menu.
    /// </summary>
    private void SetupAndOpenMultipleActionsContextMenu()
      {
      // The multiple-actions menu applies only to two or more selected actions.
      if (SelectedActions.Count < 2)
        {
        return;
        }

      var cmnuMultiple = (ContextMenu) FindResource("cmnuActions");
      var menuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(cmnuMultiple, "mnuActionsDisableEnable");

      // set menu item display
      if (ActiveAction != null)
        {
        // The header follows the active action's state alone, not the mix within the selection.
        menuItem.Header = ActiveAction.IsDisabled ? Constants.MnuActionsEnableAction : Constants.MnuActionsDisableAction;
        }

      cmnuMultiple.IsOpen = true;
      }

    private void mnuActionsCopy_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.CopyActionToClipboard();
      }

    private void mnuActionsDisableEnable_Click(object sender, RoutedEventArgs e)
      {
      // The direction is decided by the active action alone, and only actions not already in the
      // target state are passed. Example: selection [A disabled, B enabled] with A active enables
      // A only.
      if (ActiveAction != null)
        {
        if (ActiveAction.IsDisabled)
          {
          // they can all be enabled
          WorkArea.RunDisableEnableActions(null, SelectedActions.Where(v => v.IsDisabled).ToList(), false);
          return;
          }

        // all can be disabled
        WorkArea.RunDisableEnableActions(SelectedActions.Where(v => !v.IsDisabled).ToList(), null, false);
        }
      }

    private void mnuActionsRemove_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.RemoveAction();
      }
    #endregion Action menu events

    #region Column menu events

    /// <summary>
    /// Sets the multi column menu header for the Insert New Column
    /// and Select submenus.
    /// </summary>
    /// <param name="menuItem">The menu item.</param>
    /// <param name="text">The text with a mnemonic ("_") before the letter that may be used as shortcut.</param>
    private void SetMultiColumnMenuHeader(MenuItem menuItem, string text)
      {
      // With more than one selected column the header reads text, spaces, the count in bold,
      // spaces and the plural word; otherwise the text plus the singular word. Example: 3 columns
      // gives text, then bold 3, then the plural word.
      List<Column> columns = SelectedColumns;

      int count;
      if (columns != null && (count = columns.Count) > 1)
        {
        var textBlock = new TextBlock();
        textBlock.Inlines.Add(text + Constants.Spaces);
        textBlock.Inlines.Add(new Run(count.ToString()) { FontWeight = FontWeights.Bold });
        textBlock.Inlines.Add(Constants.Spaces + Constants.StrColumns);
        menuItem.Header = textBlock;
        }
      else
        {
        menuItem.Header = text + Constants.StrSingularColumn;
        }
      }

    /// <summary>
    /// Handles the Opened event of the mnuColumn control - when the user right-clicks a column.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void mnuColumn_Opened(object sender, RoutedEventArgs e)
      {
      // Items need calculated output and a right-click on a selected column: isSelected checks
      // that the active column is among the selected ones. Single-column items also need exactly
      // one selected column, and copying values also needs at least one row.
      if (ActiveAction != null && ActiveAction.IsOutputValid)
        {
        bool hasSelectedColumns = HasSelectedColumns;
        bool isSelected =
          hasSelectedColumns && dataGrid.GetSelectedColumns().Contains(dataGrid.GetActiveCellColumn());
        bool hasSelectedColumn =
          hasSelectedColumns && dataGrid.GetSelectedColumns().Count == 1;

        mnuColumnCopy.IsEnabled = isSelected;
        mnuColumnCopyHeaders.IsEnabled = isSelected;
        mnuColumnCopyValues.IsEnabled = isSelected && dataGrid.GetRowCount() > 0;
        mnuColumnFilterProfile.IsEnabled = isSelected && hasSelectedColumn;
        mnuColumnFind.IsEnabled = isSelected && hasSelectedColumn;
        mnuColumnModifyRule.IsEnabled = isSelected && hasSelectedColumn;
        mnuColumnInsert.IsEnabled = isSelected;
        mnuColumnSelect.IsEnabled = isSelected;
        mnuColumnRename.IsEnabled = isSelected;
        mnuColumnAggregate.IsEnabled = isSelected;
        mnuColumnConvert.IsEnabled = isSelected;
        mnuColumnModify.IsEnabled = isSelected;
        mnuColumnSort.IsEnabled = isSelected;
        mnuColumnKeep.IsEnabled = isSelected;
        mnuColumnRemove.IsEnabled = isSelected;
        mnuColumnRemoveColumn.IsEnabled = isSelected;
        }
      else
        {
        mnuColumnCopy.IsEnabled = false;
        mnuColumnCopyHeaders.IsEnabled = false;
        mnuColumnCopyValues.IsEnabled = false;
        mnuColumnFilterProfile.IsEnabled = false;
        mnuColumnFind.IsEnabled = false;
        mnuColumnModifyRule.IsEnabled = false;
        mnuColumnInsert.IsEnabled = false;
        mnuColumnSelect.IsEnabled = false;
        mnuColumnRename.IsEnabled = false;
        mnuColumnAggregate.IsEnabled = false;
        mnuColumnConvert.IsEnabled = false;
        mnuColumnModify.IsEnabled = false;
        mnuColumnSort.IsEnabled = false;
        mnuColumnKeep.IsEnabled = false;
        mnuColumnRemove.IsEnabled = false;
        mnuColumnRemoveColumn.IsEnabled = false;
        }

      // Headers are set even when the items are disabled, so they reflect the current column
      // count.
      SetMultiColumnMenuHeader(mnuColumnInsert, Constants.ColContextMenuInsertAction);
      SetMultiColumnMenuHeader(mnuColumnSelect, Constants.ColContextMenuSelectAction);
      SetMultiColumnMenuHeader(mnuColumnRemoveColumn, Constants.ColContextMenuRemoveColumn);
      }

    private void mnuColumnCopyHeaders_Click(object sender, RoutedEventArgs e)
      {
      // Copies the header names of the selected output columns.
      ClipboardHelper2.CopyColumnHeaders(dataGrid, ActiveAction.FirstOutput.Dataset, Table);
      }

    private void mnuColumnCopyValues_Click(object sender, RoutedEventArgs e)
      {
      // Copies the values of the grid's selected column indexes, taken as a snapshot list.
      ClipboardHelper2.CopyData(dataGrid, ActiveAction.FirstOutput.Dataset, Table, new List<int>(dataGrid.GetSelectedColumns()));
      }

    private void mnuColumnFind_Click(object sender, RoutedEventArgs e)
      {
      ShowFindActionsWindow();
      }

    private void mnuColumnFilterProfile_Click(object sender, RoutedEventArgs e)
      {
      ShowFilterProfileColumnWindow();
      }

    private void mnuColumnInsert_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionInsertColumns(SelectedColumnNames);
      }

    private void mnuColumnSelect_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionSelectColumns(SelectedColumnNames);
      }

    private void mnuColumnRename_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionRenameColumns(SelectedColumnNames);
      }

    private void mnuColumnAggregateSum_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Sum);
      }

    private void mnuColumnAggregateCount_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Count);
      }

    private void mnuColumnAggregateCountDistinct_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.CountDistinct);
      }

    private void mnuColumnAggregateAverage_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Average);
      }

    private void mnuColumnAggregateMin_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Min);
      }

    private void mnuColumnAggregateMax_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Max);
      }

    private void mnuColumnAggregateAny_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Any);
      }

    private void mnuColumnAggregateConcatenate_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionAggregateColumns(SelectedColumnNames, Morph.CSContracts.Aggregation.Concatenate);
      }

    private void mnuColumnConvertTextToDate_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionConvertColumns(SelectedColumnNames, DataTypeConversion.TextToDate, ColumnFormat.DontCare);
      }

    private void mnuColumnConvertTextToNumber_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionConvertColumns(SelectedColumnNames, DataTypeConversion.TextToNumber, ColumnFormat.DontCare);
      }

    private void mnuColumnConvertEverythingToText_Click(object sender, RoutedEventArgs e)
      {
      // Converting to text passes the active column's format; the other conversions pass DontCare.
      WorkArea.ApplyActionConvertColumns(SelectedColumnNames, DataTypeConversion.EverythingToText, ActiveColumnFormat);
      }

    private void mnuColumnModifyUppercase_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifyUppercase);
      }

    private void mnuColumnModifyLowercase_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifyLowercase);
      }

    private void mnuColumnModifyProperCase_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifyProperCase);
      }

    private void mnuColumnModifyTrim_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifyTrim);
      }

    private void mnuColumnModifyCompact_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifyCompact);
      }

    private void mnuColumnModifySanitize_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifySanitize);
      }

    private void mnuColumnModifyRemoveLineBreaks_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, Constants.MnuColumnsModifyRemoveLineBreaks);
      }

    private void mnuColumnModifyExpression_Click(object sender, RoutedEventArgs e)
      {
      // Passes null where the other modify items pass a named constant.
      WorkArea.ApplyActionModifyColumns(SelectedColumnNames, null);
      }

    private void mnuColumnModifyRule_Click(object sender, RoutedEventArgs e)
      {
      // Works on a single column, the first selected one.
      WorkArea.ApplyActionModifyColumnRuleColumn(SelectedColumnName);
      }

    private void mnuColumnSortAsc_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionSortColumns(SelectedColumnNames, SortOrder.Ascending);
      }

    private void mnuColumnSortDesc_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionSortColumns(SelectedColumnNames, SortOrder.Descending);
      }

    private void mnuColumnKeep_Click(object sender, RoutedEventArgs e)
      {
      // The clicked item's header text selects the kind of keep; `as string` yields null when the
      // header is not a plain string.
      WorkArea.ApplyActionKeepRowsWithColumns(SelectedColumnNames, (sender as MenuItem).Header as string);
      }

    private void mnuColumnRemove_Click(object sender, RoutedEventArgs e)
      {
      // Same as keep: the header text of the clicked item is passed along as the removal kind.
      WorkArea.ApplyActionRemoveRowsWithColumns(SelectedColumnNames, (sender as MenuItem).Header as string);
      }

    private void mnuColumnRemoveColumn_Click(object sender, RoutedEventArgs e)
      {
      WorkArea.ApplyActionRemoveColumns(SelectedColumnNames);
      }
    #endregion Column menu events

    #region Export OutputModes

    private void SendToTextFile()
      {
      // Each export checks CanSendDataset again, since it may run without the menu's enabled state
      // being current.
      if (CanSendDataset)
        {
        ExportService.SendToTextFile(ActiveAction.FirstOutput.Dataset, Table);
        }
      }

    private void SendToExcelSpreadsheet()
      {
      if (CanSendDataset)
        {
        ExportService.SendToXlsx(ActiveAction.FirstOutput.Dataset, Table);
        }
      }

    private void SendToTableau()
      {
      if (CanSendDataset)
        {
        ExportService.SendToTableau(ActiveAction.FirstOutput.Dataset, Table);
        }
      }

    private void SendToQlik()
      {
      if (CanSendDataset)
        {
        ExportService.SendToQlik(ActiveAction.FirstOutput.Dataset, Table);
        }
      }

    private void SendToDatasetFile()
      {
      if (CanSendDataset)
        {
        ExportService.SendToDataset(ActiveAction.FirstOutput.Dataset, Table);
        }
      }

    #endregion Export OutputModes

    #region Private methods

    /// <summary>
    /// Gets a value indicating whether the output dataset can be sent.
    /// </summary>
    public bool CanSendDataset =>
        ActiveAction != null && ActiveAction.IsOutputValid
          && ActiveAction.FirstOutput.Dataset.FieldNames.Any();

    #endregion Private methods

    /// <summary>
    /// Resolves the three cell brushes and freezes them, making them immutable so WPF can share
    /// them without change tracking each time a cell is drawn.
    /// </summary>
    private void InitializeBrushes()
      {
      _nullCellBrush = (Brush) FindResource("NullCellBrush");
      _nullCellBrush.Freeze();

      _errorTextBrush = (Brush) FindResource("ErrorCellBrush");
      _errorTextBrush.Freeze();

      _errorTextBrushInput = (Brush) FindResource("ErrorCellInputBrush");
      _errorTextBrushInput.Freeze();
      }
    }
}
