/*
 * Abstract wrap panel that shows items as chips and lets them be selected, dragged out and dropped
 * onto. Chips come in through AddItem, which wires six mouse and drag handlers that ResetItems
 * later unwires. Selection is kept to a single chip. A drag starts from the selected chip once the
 * pointer passes a threshold. While something is dragged over a chip or the panel, one adorner
 * marks the insertion point. On drop, the chip index and marker state are handed to OnItemDropped,
 * which subclasses override together with GetDropEffects and AcceptsDragItems. A placeholder label
 * fills the panel while it has no chips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

/// <summary>
/// GetItems filters Children by type, so the placeholder label is never counted as an item or given
/// an index.
/// </summary>
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
internal abstract class ObjectWrapPanel : WrapPanel
{
    #region Private Fields

    /// <summary>
    /// Set by SetDropTarget and handed to each chip as it is added; chips added before a later
    /// SetDropTarget keep the old control.
    /// </summary>
    private Control _maximizedControl;
    /// <summary>
    /// Removed by the first AddItem and put back by ResetItems; its text is cleared during a drag
    /// over an empty panel and restored on leave.
    /// </summary>
    private readonly Label _label = new Label
    {
        Content = "<Drag an object here>",
        VerticalContentAlignment = VerticalAlignment.Center,
        Height = 28
    };
    /// <summary>
    /// Armed by a single left press on a chip and cleared once a drag starts; null means no drag is
    /// pending.
    /// </summary>
    private Point? _startPoint;
    /// <summary>
    /// At most one indicator exists at a time: ShowDropIndicator does nothing while this is set, so
    /// callers hide the old one first.
    /// </summary>
    private OffsetMarkerAdorner _dragAdorner;
    private Func<List<DataGridColumn>, bool> _canDropColumns;
    private Action<List<DataGridColumn>> _dropColumns;

    #endregion
    #region Constructors

    public ObjectWrapPanel()
    {
        // Needed so the panel's own OnDragOver and OnDrop run when the pointer is over the
        // background rather than over a chip.
        AllowDrop = true;
        Children.Add(_label);
    }

    #endregion
    #region Public Methods

    public Control GetDropTarget()
    {
        return this._maximizedControl;
    }

    public void SetDropTarget(Control maximizedControl)
    {
        this._maximizedControl = maximizedControl;
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Receives the dragged data (the "Format" entry, or else the file list), not a control.
    /// Returning None makes both the drag-over and drop paths stop at once.
    /// </summary>
    protected virtual DragDropEffects GetDropEffects(object sender)
    {
        return DragDropEffects.Move;
    }

    /// <summary>
    /// The base does nothing. Index and isTargetBlank come from DataGridPane_DropSomething, and
    /// this class always passes true for copyDataIfNeeded.
    /// </summary>
    protected virtual void OnItemDropped(object sender, int index, bool isTargetBlank, bool copyDataIfNeeded)
    {
    }

    protected virtual bool OnCanMove()
    {
        return true;
    }

    /// <summary>OnCanMove under the name the cross table drop targets override (whether a drop may reorder items).</summary>
    protected virtual bool CanReorder => OnCanMove();

    /// <summary>Whether the panel's own chips may be dragged out of it (the chart category panel keeps them in).</summary>
    protected virtual bool AcceptsDragItems => true;

    #endregion
    #region Dragging

    /// <summary>
    /// Runs before MouseDown. A handler of ItemSelecting can veto the click on an unselected chip
    /// by setting Cancel, which marks the event handled so the chip is not selected.
    /// </summary>
    private void DataGridPane_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        ItemChipControl dataGridPane = (ItemChipControl)sender;
        if (dataGridPane != GetSelectedItem())
        {
            CancelObjectEventArgs args = new CancelObjectEventArgs(dataGridPane.Tag);
            OnItemSelecting(args);
            e.Handled = args.Cancel;
        }
    }

    private void DataGridPane_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ItemChipControl dataGridPane = (ItemChipControl)sender;
        // SelectItem raises SelectionChanged even when this chip was already selected.
        SelectItem(dataGridPane);
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // A double click activates the chip and does not arm a drag.
            if (e.ClickCount == 2)
            {
                OnItemActivated(new ObjectEventArgs<ItemChipControl>(dataGridPane));
            }
            else
            {
                this._startPoint = e.GetPosition(this);
            }
        }
    }

    private void DataGridPane_MouseMove(object sender, MouseEventArgs e)
    {
        DispatcherUtils.DoEvents();
        ItemChipControl dataGridPane = (ItemChipControl)sender;
        // Only the selected chip can start a drag, and only while AcceptsDragItems is true.
        if (this.GetSelectedItem() != dataGridPane || !AcceptsDragItems)
        {
            return;
        }
        if (e.LeftButton == MouseButtonState.Pressed &&
            this._startPoint.HasValue)
        {
            Point position = e.GetPosition(this);
            if (WpfHelpers.IsDragBeyondThreshold(position, this._startPoint.Value, null, null))
            {
                // Initialize the drag & drop operation
                DragDrop.DoDragDrop(this, dataGridPane, DragDropEffects.Copy | DragDropEffects.Move);
                // DoDragDrop returns after the drop or cancel, so clearing here means a further
                // move needs a new press before dragging again.
                _startPoint = null;
            }
        }
    }

    #endregion

    /// <summary>
    /// With a chip, the indicator adorns that chip and isTargetBlank sets its markers; without one,
    /// it adorns the panel itself.
    /// </summary>
    public void ShowDropIndicator(ItemChipControl dataGridPane, bool isTargetBlank)
    {
        if (this._dragAdorner == null)
        {
            if (dataGridPane != null)
            {
                this._dragAdorner = new OffsetMarkerAdorner(dataGridPane, isTargetBlank, -1, null);
                dataGridPane.BringIntoView();
            }
            else
            {
                this._dragAdorner = new OffsetMarkerAdorner(this, false, 2, null);
            }
            AdornerLayer.GetAdornerLayer(this).Add(this._dragAdorner);
        }
    }

    public void HideDropIndicator()
    {
        if (this._dragAdorner != null)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(this._dragAdorner);
            _dragAdorner = null;
        }
    }

    private void DataGridPane_DragLeave(object sender, DragEventArgs e)
    {
        HideDropIndicator();
    }

    private void DataGridPane_DragOver(object sender, DragEventArgs e)
    {
        DataGridPane_DragSomething((ItemChipControl)sender, e, false);
    }

    private void DataGridPane_Drop(object sender, DragEventArgs e)
    {
        DataGridPane_DropSomething((ItemChipControl)sender, e, false);
    }

    /// <summary>
    /// Over the background, the last chip is the target with isContainer true, so the marker falls
    /// after the final item; an empty panel uses itself as target.
    /// </summary>
    protected override void OnDragOver(DragEventArgs e)
    {
        if (CollectionUtil.IsListNullOrEmpty(GetItems()))
        {
            DataGridPane_DragSomething(null, e, true);
        }
        else
        {
            DataGridPane_DragSomething(GetItems().LastOrDefault(), e, true);
        }
    }

    protected override void OnDrop(DragEventArgs e)
    {
        if (CollectionUtil.IsListNullOrEmpty(GetItems()))
        {
            DataGridPane_DropSomething(null, e, true);
        }
        else
        {
            DataGridPane_DropSomething(GetItems().LastOrDefault(), e, true);
        }
    }

    /// <summary>
    /// Acts only while the placeholder is shown and no chip exists; the label text is cleared only
    /// if the drop would be accepted.
    /// </summary>
    protected override void OnDragEnter(DragEventArgs e)
    {
        if (this.Children.Contains(this._label))
        {
            if (CollectionUtil.IsListNullOrEmpty(GetItems()))
            {
                DataGridPane_DragSomething(null, e, true);
                if (e.Effects != DragDropEffects.None)
                {
                    this._label.Content = string.Empty;
                }
            }
        }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
        HideDropIndicator();
        if (CollectionUtil.IsListNullOrEmpty(GetItems()))
        {
            this._label.Content = "<Drag an object here>";
        }
    }

    public Func<List<DataGridColumn>, bool> GetColumnFilter()
    {
        return this._canDropColumns;
    }

    public void SetColumnFilter(Func<List<DataGridColumn>, bool> canDropColumns)
    {
        this._canDropColumns = canDropColumns;
    }

    public Action<List<DataGridColumn>> GetColumnAction()
    {
        return this._dropColumns;
    }

    public void SetColumnAction(Action<List<DataGridColumn>> dropColumns)
    {
        this._dropColumns = dropColumns;
    }

    /// <summary>
    /// A custom filter replaces the default check entirely: when one is set, HasValidColumns is
    /// never consulted.
    /// </summary>
    protected bool ValidateColumns(List<DataGridColumn> dataGridColumns)
    {
        if (GetColumnFilter() != null)
        {
            if (!GetColumnFilter().Invoke(dataGridColumns))
            {
                return false;
            }
        }
        else
        {
            if (!HasValidColumns(dataGridColumns))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Columns pass when AnalysisWorkspace finds an owner for them.
    /// </summary>
    public static bool HasValidColumns(List<DataGridColumn> dataGridColumns)
    {
        return AnalysisWorkspace.FindOwner(dataGridColumns) != null;
    }

    #region Private Methods

    /// <summary>
    /// The right half of a chip means "after it": for a chip 120 wide, a pointer at X 70 exceeds
    /// 60, so isContainer becomes true. The adorner is rebuilt only when the target or that state
    /// changes, not on every DragOver.
    /// </summary>
    private void DataGridPane_DragSomething(ItemChipControl target, DragEventArgs e, bool isContainer)
    {
        e.Effects = GetDropEffects(e.Data.GetData("Format") ?? e.Data.GetData(DataFormats.FileDrop));
        if (e.Effects == DragDropEffects.None)
        {
            return;
        }
        if (target != null)
        {
            Point position = e.GetPosition(target);
            isContainer = isContainer || position.X > target.ActualWidth / 2;
            if (_dragAdorner == null || _dragAdorner.AdornedElement != target || _dragAdorner.AreMarkersShown() != isContainer)
            {
                HideDropIndicator();
                ShowDropIndicator(target, isContainer);
            }
        }
        else
        {
            if (this._dragAdorner == null || this._dragAdorner.AdornedElement != this)
            {
                HideDropIndicator();
                ShowDropIndicator(null, isContainer);
            }
        }
        // Any effect other than None from GetDropEffects, Copy included, is reported to the source
        // as Move.
        e.Effects = DragDropEffects.Move;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Unhooks the six handlers AddItem attached before the chips are dropped from Children, then
    /// restores the placeholder.
    /// </summary>
    public void ResetItems()
    {
        foreach (ItemChipControl dataGridPane in GetItems())
        {
            UIElement dataGridPaneUIElement = dataGridPane;
            dataGridPaneUIElement.PreviewMouseDown -= this.DataGridPane_PreviewMouseDown;
            dataGridPaneUIElement.MouseDown -= this.DataGridPane_MouseDown;
            dataGridPaneUIElement.MouseMove -= this.DataGridPane_MouseMove;

            dataGridPaneUIElement.DragLeave -= this.DataGridPane_DragLeave;
            dataGridPaneUIElement.DragOver -= this.DataGridPane_DragOver;
            dataGridPaneUIElement.Drop -= this.DataGridPane_Drop;
        }
        Children.Clear();
        _label.Content = "<Drag an object here>";
        Children.Add(_label);
    }

    public void DeselectAll()
    {
        // Does not raise SelectionChanged; SelectItem raises it after calling this.
        GetItems().ForEach(p => p.IsSelected = false);
    }

    public List<ItemChipControl> GetItems()
    {
        return Children.OfType<ItemChipControl>().ToList();
    }

    public ItemChipControl GetSelectedItem()
    {
        // SingleOrDefault throws if more than one chip is selected; SelectItem keeps it to at most
        // one.
        return GetItems().SingleOrDefault(p => p.IsSelected);
    }

    public void SelectItem(ItemChipControl dataGridPane)
    {
        DeselectAll();
        if (dataGridPane != null)
        {
            dataGridPane.IsSelected = true;
        }
        OnSelectionChanged();
    }

    public object GetSelectedTag()
    {
        return GetSelectedItem()?.Tag;
    }

    /// <summary>
    /// Only one item can have Tag == value.
    /// </summary>
    public void SelectByTag(object value)
    {
        // Tags are compared by reference. No match clears the selection, and a duplicate tag makes
        // SingleOrDefault throw.
        SelectItem(GetItems().SingleOrDefault(p => p.Tag == value));
    }

    /// <summary>
    /// The public overloads' boolean arrives here as isMissing and sets IsMissing; selection is not
    /// changed by adding.
    /// </summary>
    private void AddItem(ItemChipControl dataGridPane, bool isMissing, ContextMenu contextMenu)
    {
        // Remove is a no-op when the label is already gone, so later additions pass through here
        // unchanged.
        Children.Remove(_label);
        dataGridPane.IsMissing = isMissing;
        dataGridPane.ContextMenu = contextMenu;
        dataGridPane.HorizontalAlignment = HorizontalAlignment.Left;
        dataGridPane.VerticalAlignment = VerticalAlignment.Center;
        dataGridPane.SetLinkedControl(GetDropTarget());
        dataGridPane.PreviewMouseDown += this.DataGridPane_PreviewMouseDown;
        dataGridPane.MouseDown += this.DataGridPane_MouseDown;
        dataGridPane.MouseMove += this.DataGridPane_MouseMove;
        dataGridPane.DragLeave += this.DataGridPane_DragLeave;
        dataGridPane.DragOver += this.DataGridPane_DragOver;
        dataGridPane.Drop += this.DataGridPane_Drop;
        Children.Add(dataGridPane);
    }

    public ItemChipControl AddItem(string text, string subText, Color? color, object tag, bool isSelected, ContextMenu contextMenu, IEnumerable<string> columnNames, IEnumerable<string> fileNames)
    {
        ItemChipControl dataGridPane = new ItemChipControl(text, subText, color, tag, columnNames, fileNames);
        AddItem(dataGridPane, isSelected, contextMenu);
        return dataGridPane;
    }

    public ItemChipControl AddItem(string text, string subText, Color? color, object tag, bool isSelected, ContextMenu contextMenu, IEnumerable<object> renameables, Func<object, bool> hasItem)
    {
        ItemChipControl dataGridPane = new ItemChipControl(text, subText, color, tag, renameables, hasItem);
        AddItem(dataGridPane, isSelected, contextMenu);
        return dataGridPane;
    }
    #endregion

    #region Events

    public event CancelObjectEventHandler ItemSelecting;
    public event EventHandler SelectionChanged;
    public event ObjectEventHandler<ItemChipControl> ItemActivated;

    protected virtual void OnItemSelecting(CancelObjectEventArgs e)
    {
        ItemSelecting?.Invoke(this, e);
    }

    protected virtual void OnSelectionChanged()
    {
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnItemActivated(ObjectEventArgs<ItemChipControl> e)
    {
        ItemActivated?.Invoke(this, e);
    }

    #endregion

    #region Drop

    /// <summary>
    /// Example with chips A, B, C and an adorner already on C: a drop on the background passes
    /// index 2 and the adorner's marker state. With no matching adorner, a drop on C's right half
    /// passes 3 and true.
    /// </summary>
    private void DataGridPane_DropSomething(ItemChipControl target, DragEventArgs e, bool isContainer)
    {
        e.Effects = GetDropEffects(e.Data.GetData("Format") ?? e.Data.GetData(DataFormats.FileDrop));
        if (e.Effects == DragDropEffects.None)
        {
            return;
        }
        object format = e.Data.GetData("Format");
        if (target != null)
        {
            Point position = e.GetPosition(target);
            isContainer = isContainer || position.X > target.ActualWidth / 2;
        }
        // If the visible indicator matches the drop target, the position of the chip it marks (0 on
        // the panel itself) and its marker state decide the position; otherwise the index is worked
        // out again from the target.
        if (this._dragAdorner != null && ((target != null && this._dragAdorner.AdornedElement == target) || (target == null && this._dragAdorner.AdornedElement == this)))
        {
            OnItemDropped(format, target == null ? 0 : GetItems().IndexOf(target), this._dragAdorner.AreMarkersShown(), true);
        }
        else
        {
            if (target == null)
            {
                OnItemDropped(format, 0, false, true);
            }
            else
            {
                OnItemDropped(format, GetItems().IndexOf(target) + 1, isContainer, true);
            }
        }
        // None tells the drag source that nothing was moved or copied, whatever effect was
        // reported during the drag.
        e.Effects = DragDropEffects.None;
    }

    #endregion
}
