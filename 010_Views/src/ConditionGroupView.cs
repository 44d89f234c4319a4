/*
 * Draws a four-sided coloured frame for a ConditionGroup from Rectangle elements in a 3-column,
 * 5-row Grid, whose border rows and columns are GetThickness() pixels thick. The colour follows
 * the group's And/Or type and brightens while the view is selected or hovered. A note on the group
 * opens two extra rows, and the right line's visibility is tied to it. Pressing a side selects the
 * view, which rebuilds the whole grid, and then captures the mouse so that a move past a small
 * threshold raises DragStarted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph;
using Morph.CSContracts.Conditions;
using Morph.Wpf.Common.Utils;
using WpfSize = System.Windows.Size;

// Renders the frame around a condition group or condition.
internal sealed class ConditionGroupView: UserControl
{
    private bool _isSelected = false;
    private bool _isMouseOver = false;

    private Grid _grid;
    private Rectangle _side1;
    private Rectangle _side2;
    private Rectangle _side3;
    private Rectangle _side4;

    private ConditionGroup _conditionGroup;
    private RowDefinition _topPanelRow;
    private RowDefinition _annotationRow;

    /// <summary>
    /// Border thickness in pixels: 4 normally and 5 while selected. It is read through
    /// GetThickness() only when the grid is built, so a change shows only after InitializeContent
    /// runs again.
    /// </summary>
    private int _arrowSize = 4;
    /// <summary>
    /// Press position relative to the pressed side. It is null when no left-button press is
    /// pending, and it is cleared once a drag has started.
    /// </summary>
    private Point? _mouseDownPosition;

    private event MouseEventHandler DragStarted;

    private event EventHandler SelectionChanged;

    public int GetThickness()
    {
        return _arrowSize;
    }

    public ConditionGroupView(ConditionGroup data)
    {
        // This runs before InitializeContent, so UpdateNoteRow does nothing here because of its
        // _side4 null check; InitializeContent calls it again once the rows exist.
        SetConditionGroup(data);

        _arrowSize = 4;
        InitializeContent();
    }

    private void InitializeContent()
    {
        // Each call builds a new grid with new side rectangles and handlers. The IsSelected setter
        // calls it again, which replaces every element created before.
        _grid = new Grid
        {
            AllowDrop = true,
            UseLayoutRounding = true,
            SnapsToDevicePixels = true,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Focusable = true,
            FocusVisualStyle = null
        };

        // Row layout: 0 is the top panel, 1 the top border, 2 the annotation, 3 the content and 4
        // the bottom border. Rows 0 and 2 get their heights from UpdateNoteRow.
        _topPanelRow = new RowDefinition();
        _annotationRow = new RowDefinition();

        _grid.RowDefinitions.Add(_topPanelRow);
        _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(GetThickness()) });
        _grid.RowDefinitions.Add(_annotationRow);
        _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(GetThickness()) });

        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GetThickness()) });
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GetThickness()) });

        // Top and bottom span the left and middle columns, the left side spans rows 2–3, and the
        // right side spans rows 0–2 in the right column.
        _side1 = CreateLine(0, 1, 2, 1); // Top
        _side2 = CreateLine(0, 4, 2, 1); // Bottom
        _side3 = CreateLine(0, 2, 1, 2); // Left
        _side4 = CreateLine(2, 0, 1, 3); // Right

        UpdateNoteRow();
        UpdateBarFill();

        Content = _grid;
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        // Any press inside the view focuses the grid before the children see it; FocusVisualStyle
        // is null, so no focus rectangle is drawn.
        _grid.Focus();

        base.OnPreviewMouseDown(e);
    }

    private Rectangle CreateLine(int column, int row, int colspan, int rowspan)
    {
        Rectangle line = new Rectangle();
        line.HorizontalAlignment = HorizontalAlignment.Stretch;
        line.VerticalAlignment = VerticalAlignment.Stretch;

        line.AddToGrid(_grid, 
            column, row,
            colspan, rowspan);

        line.MouseDown += _line_MouseDown;
        line.MouseMove += _line_MouseMove;
        line.MouseUp += _line_MouseUp;

        line.MouseEnter += (s, e) =>
        {
            _isMouseOver = true;
            UpdateBarFill();
        };

        line.MouseLeave += (s, e) =>
        {
            _isMouseOver = false;
            UpdateBarFill();
        };

        // Drag events over a side are passed to this control's own OnDragOver, OnDragLeave and
        // OnDrop, so the frame takes part in the control's drop handling.
        line.DragOver += (sender, e) =>
        {
            this.OnDragOver(e);
        };

        line.DragLeave += Line_DragLeave;

        line.Drop += Line_Drop;

        return line;
    }

    public ConditionGroup GetConditionGroup()
    {
        return _conditionGroup;
    }

    public void SetConditionGroup(ConditionGroup conditionGroup)
    {
        this._conditionGroup = conditionGroup;

        UpdateNoteRow();
    }

    public void UpdateNoteRow()
    {
        // Until InitializeContent has created the sides, there are no rows to size.
        if (GetConditionGroup() != null && this._side4 != null)
        {
            WpfUtil.SetVisibility(HasNote(), _side4);

            // Example: a note "x" makes rows 0 and 2 each 6 px tall, while an empty or null note
            // collapses both to 0.
            this._topPanelRow.Height = HasNote() 
                ? new GridLength(6)
                : new GridLength(0);
            
            this._annotationRow.Height = this._topPanelRow.Height;                    
        }
    }

    public bool HasNote()
    {
        return GetConditionGroup() != null &&
            !string.IsNullOrEmpty(this.GetConditionGroup().Note);
    }

    public bool IsSelected
    {
        get { return this._isSelected; }
        set
        {
            this._isSelected = value;

            if (this._conditionGroup != null)
            {
                this._conditionGroup.IsSelected = value;
            }

            // A selected frame is one pixel thicker. Rebuilding the content is what applies the
            // new thickness and refreshes the fill and note rows.
            _arrowSize = _isSelected ? 5 : 4;
            InitializeContent();
        }
    }

    /// <summary>
    /// And groups use the red brushes and Or groups the purple ones; the full brushes apply
    /// while selected or hovered. Requires a non-null group.
    /// </summary>
    public void UpdateBarFill()
    {
        Brush brush;

        if (this._isSelected || _isMouseOver)
        {
            brush = _conditionGroup.Type == ConditionGroupType.And 
                ? (Brush)this.FindResource(BaseColorKeys.RedFullBrushKey) : (Brush)this.FindResource(BaseColorKeys.PurpleFullBrushKey);
        }
        else
        {
            brush = _conditionGroup.Type == ConditionGroupType.And
                ? (Brush)this.FindResource(BaseColorKeys.RedBrushKey) : (Brush)this.FindResource(BaseColorKeys.PurpleBrushKey);
        }

        this._side1.Fill = brush;
        this._side2.Fill = brush;
        this._side3.Fill = brush;
        this._side4.Fill = brush;
    }

    private void _side_DragOver(object sender, DragEventArgs e)
    {
        this.OnDragOver(e);
    }

    private void Line_DragLeave(object sender, DragEventArgs e)
    {
        this.OnDragLeave(e);
    }

    private void Line_Drop(object sender, DragEventArgs e)
    {
        this.OnDrop(e);
    }

    private void _line_MouseEnter(object sender, MouseEventArgs e)
    {
        this._isMouseOver = true;
        this.UpdateBarFill();
    }

    private void _line_MouseLeave(object sender, MouseEventArgs e)
    {
        this._isMouseOver = false;
        this.UpdateBarFill();
    }

    private void _line_MouseDown(object sender, MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);

        Rectangle overlayElement = (Rectangle)sender;

        // Only a press on an unselected view selects it. Setting IsSelected rebuilds the grid, so
        // the pressed rectangle is no longer shown. The side index is therefore kept and mapped to
        // the new rectangle for that side, and UpdateLayout lays it out before the mouse is
        // captured and positions are read.
        if (!IsSelected)
        {
            int side = overlayElement == _side1 ? 1 : overlayElement == _side2 ? 2 : overlayElement == _side3 ? 3 : 4;
            IsSelected = true;
            overlayElement = side == 1 ? _side1 : side == 2 ? _side2 : side == 3 ? _side3 : _side4;
            UpdateLayout();
            OnSelectionChanged(EventArgs.Empty);
        }            

        overlayElement.CaptureMouse();

        // Only a left-button press arms a drag; any other button clears the pending position.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            this._mouseDownPosition = e.GetPosition(overlayElement);
        }
        else
        {
            this._mouseDownPosition = null;
        }

        // Marking the press as handled stops it from bubbling further up the tree.
        e.Handled = true;
    }

    private void _line_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this._mouseDownPosition = null;

        ((Rectangle)sender).ReleaseMouseCapture();
    }

    private void _line_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed &&
            this._mouseDownPosition.HasValue)
        {
            Rectangle captureElement = (Rectangle)sender;

            Point movePoint = e.GetPosition(captureElement);

            if (this._mouseDownPosition.HasValue)
            {
                // A recorded position of exactly (0,0) counts as not yet known and is replaced by
                // the first move point, so the threshold is measured from there.
                if (this._mouseDownPosition.Value.X == 0 && this._mouseDownPosition.Value.Y == 0)
                {
                    this._mouseDownPosition = movePoint;
                    return;
                }
            }

            // A drag starts once the pointer moves beyond the helper's threshold, given as 2 by 2.
            // The position is cleared so that one press raises DragStarted only once.
            if (WpfHelpers.IsDragBeyondThreshold(movePoint, this._mouseDownPosition.Value, 2, 2))
            {
                captureElement.ReleaseMouseCapture();

                this._mouseDownPosition = null;

                OnDragStarted(e);
            }
        }
    }

    public void AddDragStarted(MouseEventHandler handler)
    {
        DragStarted += handler;
    }

    public void RemoveDragStarted(MouseEventHandler handler)
    {
        DragStarted -= handler;
    }

    protected void OnDragStarted(MouseEventArgs e)
    {
        DragStarted?.Invoke(this, e);
    }

    public void AddSelectionChanged(EventHandler handler)
    {
        SelectionChanged += handler;
    }

    public void RemoveSelectionChanged(EventHandler handler)
    {
        SelectionChanged -= handler;
    }

    protected void OnSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }
}
