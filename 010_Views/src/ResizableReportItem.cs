using Morph.CSContracts.PdfReporting;
using static Morph.DataServices.Merging;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;


/// <summary>  Base class for report items that can be selected, moved and resized with thumbs. </summary>
internal abstract class ResizableReportItem : UserControl
{
    /// <summary>  PDF area model which holds the area info. </summary>
    private ReportObject _reportObj;

    /// <summary>  An outer border holds inner grid. </summary>
    private Border _outerBorder;

    /// <summary>  Inner border. </summary>
    private Border _innerBorder;

    /// <summary>  Inner grid that provides the thumb resize and drag move feature. </summary>
    private readonly Grid _grid;

    /// <summary>  Backing field for the IsSelected property so that when the object is repainted its selection status is kept. </summary>
    private bool _isSelected;

    /// <summary>
    /// Each of these six fields holds a combined delegate list for one custom event. The Add and
    /// Remove methods below change them.
    /// </summary>
    private MouseButtonEventHandler _mouseDownEvent;

    private MouseEventHandler _mouseMoveEvent;

    private MouseButtonEventHandler _mouseUpEvent;

    private MouseButtonEventHandler _thumbMouseDownEvent;

    private MouseEventHandler _thumbMouseMoveEvent;

    private MouseButtonEventHandler _thumbMouseUpEvent;

    /// <summary>
    /// Concrete items supply their own refresh, their PDF drawing and the test for whether they
    /// have anything to draw.
    /// </summary>
    public abstract Task RefreshAsync();

    public abstract void Draw(XGraphics graphics);

    public abstract bool HasContent();

    /// <summary>The item's refresh and its PDF drawing under the names the report designer calls.</summary>
    public Task Refresh() => RefreshAsync();

    public void ExportToPdf(XGraphics graphics) => Draw(graphics);

    /// <summary>  Container to hold Thumbs, this helps to manage all thumbs properties in single container. </summary>
    private readonly List<Rectangle> _thumbList = new List<Rectangle>();

    /// <summary>  Initializes a new instance of the <see cref="ResizableReportItem" /> class. </summary>
    /// <param name="obj">  The object. </param>
    public ResizableReportItem(ReportObject obj)
    {
        // The report object is stored first, so the PageSetup and inner-bounds accessors can rely
        // on it once construction finishes.
        SetReportObject(obj);

        // The item must be focusable to take keyboard focus. The default focus rectangle is
        // switched off because the selection border shows the state instead.
        Focusable = true;
        FocusVisualStyle = null;

        // A transparent background makes the whole border area respond to hit testing even where
        // nothing is drawn.
        _outerBorder = new Border {BorderThickness = new Thickness(1), Background = Brushes.Transparent};
        // The negative margin pushes the grid 4 units past the border on every side, so the edge
        // thumbs sit over the item's outline instead of inside it.
        _grid = new Grid {Margin = new Thickness(-4)};
        // This builds a 5x5 layout. The Auto rows and columns at 0, 2 and 4 take the resize
        // thumbs, and the star-sized ones at 1 and 3 split the remaining space.
        WpfUtil.AddGridRows(_grid, new[] {GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto,
            new GridLength(1, GridUnitType.Star), GridLength.Auto});
        WpfUtil.AddGridColumns(_grid, new[] {GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto,
            new GridLength(1, GridUnitType.Star), GridLength.Auto});

        _innerBorder = new Border {Background = Brushes.Transparent};

        // The selection border has to be the control's content before the grid is placed inside
        // it.
        Content = GetSelectionBorder();
        GetSelectionBorder().Child = _grid;
        // The move area covers columns 1 to 3 and rows 1 to 3, which is the whole interior between
        // the thumb rows and columns.
        WpfUtil.AddToGrid(GetMoveArea(), _grid, 1, 1, 3, 3);

        ////Top - Left
        AddResizeThumb(Cursors.SizeNWSE, 0, 0, ResizeAnchor.TopLeft);

        ////Top - Center
        AddResizeThumb(Cursors.SizeNS, 2, 0, ResizeAnchor.Top);

        ////Top - Right
        AddResizeThumb(Cursors.SizeNESW, 4, 0, ResizeAnchor.TopRight);

        ////Bottom - Left
        AddResizeThumb(Cursors.SizeNESW, 0, 4, ResizeAnchor.BottomLeft);

        ////Bottom - Center
        AddResizeThumb(Cursors.SizeNS, 2, 4, ResizeAnchor.Bottom);

        ////Bottom - Right
        AddResizeThumb(Cursors.SizeNWSE, 4, 4, ResizeAnchor.BottomRight);

        ////Left - Center
        AddResizeThumb(Cursors.SizeWE, 0, 2, ResizeAnchor.Left);

        ////Right - Center
        AddResizeThumb(Cursors.SizeWE, 4, 2, ResizeAnchor.Right);

        ////Now draw the inner area to move tab
        ////Left - Center
        AddMoveThumb(0, 1);

        ////Left - Bottom
        AddMoveThumb(0, 3);

        ////Right - Center
        AddMoveThumb(5, 1);

        ////Right - Bottom
        AddMoveThumb(5, 3);

        ////Top - Left
        AddMoveThumb(1, 0);

        ////Top - Right
        AddMoveThumb(3, 0);

        ////Bottom - Left
        AddMoveThumb(1, 4);

        ////Bottom - Right
        AddMoveThumb(3, 4);

        ////initialise selected to false as the objects initialised don't appear selected
        IsSelected = false;
    }

    /// <summary>  Gets the report obj. </summary>
    /// <returns>  The report obj. </returns>
    public ReportObject GetReportObject()
    {
        return this._reportObj;
    }

    /// <summary>  Sets the report obj. </summary>
    /// <param name="value">  The value. </param>
    private void SetReportObject(ReportObject value)
    {
        this._reportObj = value;
    }

    /// <summary>  Gets the outer border. </summary>
    /// <returns>  The outer border. </returns>
    public Border GetSelectionBorder()
    {
        return this._outerBorder;
    }

    /// <summary>  Sets the outer border. </summary>
    /// <param name="value">  The value. </param>
    private void SetSelectionBorder(Border value)
    {
        this._outerBorder = value;
    }

    /// <summary>  Gets the inner border. </summary>
    /// <returns>  The inner border. </returns>
    public Border GetMoveArea()
    {
        return this._innerBorder;
    }

    /// <summary>  Sets the inner border. </summary>
    /// <param name="value">  The value. </param>
    private void SetMoveArea(Border value)
    {
        this._innerBorder = value;
    }


    /// <summary>  Gets the object type of this item. </summary>
    /// <returns>  The object type. </returns>
    public virtual int GetObjectType()
    {
        // The default object type for this item. Subclasses override it to report their own type.
        return 19;
    }

    #region Mouse Event Handlers

    /// <summary>
    /// Capturing the mouse keeps move and up events flowing to this thumb while the pointer is
    /// dragged outside it. Without capture, a resize would stop as soon as the pointer left the 7x7
    /// rectangle.
    /// </summary>
    private void OnThumbMouseDown(object sender, MouseButtonEventArgs e)
    {
        //This makes sure the mouse buttons for everything else aren't turned off
        ((Rectangle)sender).CaptureMouse();
        // The thumb's Tag always holds the ResizeAnchor set in AddResizeThumb, and that anchor is
        // passed along so handlers know which edge or corner is moving.
        OnResizeStarted(e, (ResizeAnchor)((Rectangle)sender).Tag);
    }

    private void OnThumbMouseMove(object sender, MouseEventArgs e)
    {
        OnResizeDragged(e, (ResizeAnchor)((Rectangle)sender).Tag);
    }

    /// <summary>
    /// Capture is released before the ended event is raised, so handlers see the mouse back in its
    /// normal state.
    /// </summary>
    private void OnThumbMouseUp(object sender, MouseButtonEventArgs e)
    {
        ((Rectangle)sender).ReleaseMouseCapture();
        OnResizeEnded(e, (ResizeAnchor)((Rectangle)sender).Tag);
    }

    #endregion

    #region Control Mouse Event Handlers

    /// <summary>
    /// The sender is cast to Rectangle, so this handler should only be attached to the move thumbs
    /// made by AddMoveThumb.
    /// </summary>
    private void OnMoveAreaMouseDown(object sender, MouseButtonEventArgs e)
    {
        //This makes sure the mouse buttons for everything else aren't turned off
        ((Rectangle)sender).CaptureMouse();
        OnMoveStarted(e);
    }

    private void OnMoveAreaMouseUp(object sender, MouseButtonEventArgs e)
    {
        ((Rectangle)sender).ReleaseMouseCapture();
        OnMoveEnded(e);
    }

    #endregion

    /// <summary>  Draw a thumb to enable resizing. </summary>
    /// <param name="mouseCursor">  The mouse cursor. </param>
    /// <param name="col">          The column. </param>
    /// <param name="row">          The row. </param>
    /// <param name="thumbType">    Type of the thumb. </param>
    /// <returns>  A Rectangle. </returns>
    private Rectangle AddResizeThumb(Cursor mouseCursor, int col, int row, ResizeAnchor thumbType)
    {
        // A 7x7 square with the selection brush as its outline. It is also added to the thumb list
        // so that IsSelected can show and hide it with the border.
        Rectangle thumb = new Rectangle
        {
            Width = 7,
            Height = 7,
            StrokeThickness = 1,
            Stroke = (Brush)FindResource(ResourceStrings.ResolveString(548523476)),
            Fill = (Brush)FindResource(ResourceStrings.ResolveString(548523508)),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Cursor = mouseCursor,
            Tag = thumbType
        };
        // WpfUtil.AddToGrid is called with column first, then row, then spans. The thumb's column
        // and row come from the constructor.
        WpfUtil.AddToGrid(thumb, _grid, col, row, 1, 1);
        this._thumbList.Add(thumb);
        thumb.MouseDown += this.OnThumbMouseDown;
        thumb.MouseMove += this.OnThumbMouseMove;
        thumb.MouseUp += this.OnThumbMouseUp;
        return thumb;
    }

    /// <summary>  Draw a thumb to enable moving inside the cell. </summary>
    /// <param name="col"> The column. </param>
    /// <param name="row"> The row. </param>
    /// <returns>  A Rectangle. </returns>
    private Rectangle AddMoveThumb(int col, int row)
    {
        // A transparent fill is still hit-testable, so this band catches drags without drawing
        // anything. These bands are not in the thumb list, so they stay active even when the item
        // is not selected.
        Rectangle thumb = new Rectangle
        {
            Margin = new Thickness(1),
            Fill = Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Cursor = Cursors.SizeAll,
        };
        thumb.MouseDown += this.OnMoveAreaMouseDown;
        // Move drag is raised without capture handling here. Capture taken on mouse down is what
        // keeps these events arriving during a drag.
        thumb.MouseMove += (sender, e) => { this.OnMoveDragged(e); };
        thumb.MouseUp += this.OnMoveAreaMouseUp;
        WpfUtil.AddToGrid(thumb, _grid, col, row, 1, 1);
        return thumb;
    }

    /// <summary>  Gets the page setup. </summary>
    /// <returns>  The page setup. </returns>
    public PageSetupBase GetPageSetup()
    {
        // Returns null when no report object is set.
        return this.GetReportObject()?.PageSetup;
    }

    #region Adorner Property

    /// <summary>
    /// Gets or sets whether this item is selected; a selected item shows its border and resize thumbs.
    /// </summary>
    public bool IsSelected
    {
        get { return _isSelected; }
        set
        {
            // The field is updated first, because the lambda below reads it for each thumb.
            _isSelected = value;

            // A deselected item keeps a transparent border of the same thickness, so selecting it
            // does not shift the layout.
            this.GetSelectionBorder().BorderBrush = !_isSelected
                ? Brushes.Transparent
                : (Brush)FindResource(ResourceStrings.ResolveString(548523476));
            // Hidden rather than Collapsed keeps the Auto rows and columns at thumb size, so the
            // inner area does not jump when selection changes.
            this._thumbList.ForEach(i => i.Visibility = _isSelected ? Visibility.Visible : Visibility.Hidden);
        }
    }

    #endregion Adorner Property

    #region Inner Bounds

    /// <summary>
    /// The inner bounds sit 5 units inside the report object on each side. For example, Left 100
    /// and Width 200 give an inner left of 105 and an inner width of 190. A width or height under
    /// 10 gives a negative inner size.
    /// </summary>
    public double GetInnerLeft()
    {
        return this.GetReportObject().Left + 5;
    }

    public double GetInnerWidth()
    {
        return this.GetReportObject().Width - 10;
    }

    public double GetInnerTop()
    {
        return this.GetReportObject().Top + 5;
    }

    public double GetInnerHeight()
    {
        return this.GetReportObject().Height - 10;
    }

    #endregion Inner Bounds

    #region Mouse Events

    /// <summary>  Adds a handler called when a user presses on the inner move area. </summary>
    public void AddMoveStarted(MouseButtonEventHandler handler)
    {
        // This is a lock-free add. The updated list is stored only if the field still holds the
        // snapshot the combine started from, and otherwise the loop retries with the newer value.
        // The other Add and Remove methods follow the same pattern.
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler mouseDownEvent = this._mouseDownEvent;
        do
        {
            handler2 = mouseDownEvent;
            MouseButtonEventHandler combined = (MouseButtonEventHandler)System.Delegate.Combine(handler2, handler);
            mouseDownEvent = System.Threading.Interlocked.CompareExchange(ref this._mouseDownEvent, combined, handler2);
        } while (mouseDownEvent != handler2);
    }

    /// <summary>  Removes a handler called when a user presses on the inner move area. </summary>
    public void RemoveMoveStarted(MouseButtonEventHandler handler)
    {
        // Removing a handler that was never added leaves the list unchanged. Removing the last one
        // sets the field to null, which the null-conditional invoke handles.
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler mouseDownEvent = this._mouseDownEvent;
        do
        {
            handler2 = mouseDownEvent;
            MouseButtonEventHandler removed = (MouseButtonEventHandler)System.Delegate.Remove(handler2, handler);
            mouseDownEvent = System.Threading.Interlocked.CompareExchange(ref this._mouseDownEvent, removed, handler2);
        } while (mouseDownEvent != handler2);
    }

    /// <summary>  Adds a handler called when the mouse moves over the inner move area. </summary>
    public void AddMoveDragged(MouseEventHandler handler)
    {
        MouseEventHandler handler2;
        MouseEventHandler mouseMoveEvent = this._mouseMoveEvent;
        do
        {
            handler2 = mouseMoveEvent;
            MouseEventHandler combined = (MouseEventHandler)System.Delegate.Combine(handler2, handler);
            mouseMoveEvent = System.Threading.Interlocked.CompareExchange(ref this._mouseMoveEvent, combined, handler2);
        } while (mouseMoveEvent != handler2);
    }

    /// <summary>  Removes a handler called when the mouse moves over the inner move area. </summary>
    public void RemoveMoveDragged(MouseEventHandler handler)
    {
        MouseEventHandler handler2;
        MouseEventHandler mouseMoveEvent = this._mouseMoveEvent;
        do
        {
            handler2 = mouseMoveEvent;
            MouseEventHandler removed = (MouseEventHandler)System.Delegate.Remove(handler2, handler);
            mouseMoveEvent = System.Threading.Interlocked.CompareExchange(ref this._mouseMoveEvent, removed, handler2);
        } while (mouseMoveEvent != handler2);
    }

    /// <summary>  Adds a handler called when a user releases the mouse on the inner move area. </summary>
    public void AddMoveEnded(MouseButtonEventHandler handler)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler mouseUpEvent = this._mouseUpEvent;
        do
        {
            handler2 = mouseUpEvent;
            MouseButtonEventHandler combined = (MouseButtonEventHandler)System.Delegate.Combine(handler2, handler);
            mouseUpEvent = System.Threading.Interlocked.CompareExchange(ref this._mouseUpEvent, combined, handler2);
        } while (mouseUpEvent != handler2);
    }

    /// <summary>  Removes a handler called when a user releases the mouse on the inner move area. </summary>
    public void RemoveMoveEnded(MouseButtonEventHandler handler)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler mouseUpEvent = this._mouseUpEvent;
        do
        {
            handler2 = mouseUpEvent;
            MouseButtonEventHandler removed = (MouseButtonEventHandler)System.Delegate.Remove(handler2, handler);
            mouseUpEvent = System.Threading.Interlocked.CompareExchange(ref this._mouseUpEvent, removed, handler2);
        } while (mouseUpEvent != handler2);
    }

    /// <summary>  Adds a handler called when a user clicks on a Thumb. </summary>
    public void AddResizeStarted(MouseButtonEventHandler handler)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler thumbMouseDownEvent = this._thumbMouseDownEvent;
        do
        {
            handler2 = thumbMouseDownEvent;
            MouseButtonEventHandler combined = (MouseButtonEventHandler)System.Delegate.Combine(handler2, handler);
            thumbMouseDownEvent = System.Threading.Interlocked.CompareExchange(ref this._thumbMouseDownEvent, combined, handler2);
        } while (thumbMouseDownEvent != handler2);
    }

    /// <summary>  Removes a handler called when a user clicks on a Thumb. </summary>
    public void RemoveResizeStarted(MouseButtonEventHandler handler)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler thumbMouseDownEvent = this._thumbMouseDownEvent;
        do
        {
            handler2 = thumbMouseDownEvent;
            MouseButtonEventHandler removed = (MouseButtonEventHandler)System.Delegate.Remove(handler2, handler);
            thumbMouseDownEvent = System.Threading.Interlocked.CompareExchange(ref this._thumbMouseDownEvent, removed, handler2);
        } while (thumbMouseDownEvent != handler2);
    }

    /// <summary>  Adds a handler called when the mouse moves over a Thumb. </summary>
    public void AddResizeDragged(MouseEventHandler handler)
    {
        MouseEventHandler handler2;
        MouseEventHandler thumbMouseMoveEvent = this._thumbMouseMoveEvent;
        do
        {
            handler2 = thumbMouseMoveEvent;
            MouseEventHandler combined = (MouseEventHandler)System.Delegate.Combine(handler2, handler);
            thumbMouseMoveEvent = System.Threading.Interlocked.CompareExchange(ref this._thumbMouseMoveEvent, combined, handler2);
        } while (thumbMouseMoveEvent != handler2);
    }

    /// <summary>  Removes a handler called when the mouse moves over a Thumb. </summary>
    public void RemoveResizeDragged(MouseEventHandler handler)
    {
        MouseEventHandler handler2;
        MouseEventHandler thumbMouseMoveEvent = this._thumbMouseMoveEvent;
        do
        {
            handler2 = thumbMouseMoveEvent;
            MouseEventHandler removed = (MouseEventHandler)System.Delegate.Remove(handler2, handler);
            thumbMouseMoveEvent = System.Threading.Interlocked.CompareExchange(ref this._thumbMouseMoveEvent, removed, handler2);
        } while (thumbMouseMoveEvent != handler2);
    }

    /// <summary>  Adds a handler called when a user releases the mouse on a Thumb. </summary>
    public void AddResizeEnded(MouseButtonEventHandler handler)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler thumbMouseUpEvent = this._thumbMouseUpEvent;
        do
        {
            handler2 = thumbMouseUpEvent;
            MouseButtonEventHandler combined = (MouseButtonEventHandler)System.Delegate.Combine(handler2, handler);
            thumbMouseUpEvent = System.Threading.Interlocked.CompareExchange(ref this._thumbMouseUpEvent, combined, handler2);
        } while (thumbMouseUpEvent != handler2);
    }

    /// <summary>  Removes a handler called when a user releases the mouse on a Thumb. </summary>
    public void RemoveResizeEnded(MouseButtonEventHandler handler)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler thumbMouseUpEvent = this._thumbMouseUpEvent;
        do
        {
            handler2 = thumbMouseUpEvent;
            MouseButtonEventHandler removed = (MouseButtonEventHandler)System.Delegate.Remove(handler2, handler);
            thumbMouseUpEvent = System.Threading.Interlocked.CompareExchange(ref this._thumbMouseUpEvent, removed, handler2);
        } while (thumbMouseUpEvent != handler2);
    }

    #endregion

    /// <summary>  Notifies the move-started handlers. </summary>
    /// <param name="e">  Method arguments. </param>
    protected virtual void OnMoveStarted(MouseButtonEventArgs e)
    {
        // Move events are raised with this item as the sender.
        this._mouseDownEvent?.Invoke(this, e);
    }

    /// <summary>  Notifies the move-dragged handlers. </summary>
    /// <param name="e">  Method arguments. </param>
    protected virtual void OnMoveDragged(MouseEventArgs e)
    {
        this._mouseMoveEvent?.Invoke(this, e);
    }

    /// <summary>  Notifies the move-ended handlers. </summary>
    /// <param name="e">  Method arguments. </param>
    protected virtual void OnMoveEnded(MouseButtonEventArgs e)
    {
        this._mouseUpEvent?.Invoke(this, e);
    }

    /// <summary>  Notifies the resize-started handlers. </summary>
    /// <param name="e">         Method arguments. </param>
    /// <param name="thumbType"> Type of the thumb. </param>
    protected virtual void OnResizeStarted(MouseButtonEventArgs e, ResizeAnchor thumbType)
    {
        // Resize events send a tuple of the item and the anchor as the sender, not the item
        // itself. Handlers must cast the sender to this tuple type to learn which thumb is being
        // dragged.
        this._thumbMouseDownEvent?.Invoke(new Tuple<ResizableReportItem, ResizeAnchor>(this, thumbType), e);
    }

    /// <summary>  Notifies the resize-dragged handlers. </summary>
    /// <param name="e">         Method arguments. </param>
    /// <param name="thumbType"> Type of the thumb. </param>
    protected virtual void OnResizeDragged(MouseEventArgs e, ResizeAnchor thumbType)
    {
        this._thumbMouseMoveEvent?.Invoke(new Tuple<ResizableReportItem, ResizeAnchor>(this, thumbType), e);
    }

    /// <summary>  Notifies the resize-ended handlers. </summary>
    /// <param name="e">         Method arguments. </param>
    /// <param name="thumbType"> Type of the thumb. </param>
    protected virtual void OnResizeEnded(MouseButtonEventArgs e, ResizeAnchor thumbType)
    {
        this._thumbMouseUpEvent?.Invoke(new Tuple<ResizableReportItem, ResizeAnchor>(this, thumbType), e);
    }
}
