/*
 * Shows a tab's tables and charts as draggable blocks on a canvas and lets other code subscribe to
 * mouse and object events on it. AddBlock places each block at half its model coordinates, grows
 * the view to fit it and routes the block's mouse events to the drag handlers here. A drag runs as
 * mouse down, move and up in that order, sharing dragStart, blockStart and dragMode between them.
 * Each move writes the new position back to the model at double scale, moves the matching
 * workspace control and marks the project changed. Mouse events whose target is the surface itself
 * are passed on to canvas event subscribers.
 */
namespace App { using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Morph.CSContracts;
internal sealed class TabCanvasView : UserControl, IComponentConnector
{
    /// <summary>
    /// Pointer position at mouse down, in this view's coordinates; it stays null while no drag is
    /// in progress.
    /// </summary>
    private Point? dragStart;
    /// <summary>
    /// Canvas position of the dragged block at mouse down. Together with dragStart it turns the
    /// pointer's movement into the block's new position.
    /// </summary>
    private Point? blockStart;
    private DragMode dragMode;
    private Tab tab;
    /// <summary>
    /// Subscriber lists for the public Add/Remove methods below. Each is null while nothing is
    /// subscribed.
    /// </summary>
    private MouseButtonEventHandler canvasMouseDown;
    private MouseEventHandler canvasMouseMove;
    private MouseButtonEventHandler canvasMouseUp;
    private ActionEventHandler objectActivated;
    private EventHandler changed;
    private CancelObjectEventHandler objectClosing;
    private EventHandler refreshed;
    internal DesignCanvas Surface;
    internal TitleBlock TitleText;
    internal Border Frame;
    private bool contentLoaded;
    /// <summary>
    /// InitializeComponent has to run first, because it loads the markup and assigns TitleText,
    /// which SetTab writes to. The tab must not be null, since SetTab reads its Name.
    /// </summary>
    public TabCanvasView (Tab e)
    {
        InitializeComponent();
        SetTab(e);
    }
    public Tab GetTab ()
    {
        return tab;
    }
    /// <summary>
    /// Updates only the title text. Blocks that are already on the surface are not rebuilt for the
    /// new tab.
    /// </summary>
    public void SetTab (Tab e)
    {
        tab = e;
        TitleText.Text = tab.Name;
    }
    /// <summary>
    /// Adds tables first and then charts. With equal z-index, later canvas children are drawn on
    /// top, so charts cover tables where they overlap. Does nothing when no tab is set.
    /// </summary>
    public void AddAllBlocks ()
    {
        if (GetTab() != null)
        {
        foreach (Table tableData in GetTab().Tables)
        {
        AddBlock(tableData);
        }
        foreach (Chart chartData in GetTab().Charts)
        {
        AddBlock(chartData);
        }
        }
    }
    /// <summary>
    /// Model coordinates are twice the canvas coordinates. For example, a model object at Left 300
    /// and Top 400 is placed at canvas (150, 200). The view only grows, never shrinks: it keeps 25
    /// extra units below the lowest block, so that block needs a height of 200 + 70 + 25 = 295. The
    /// resulting size is copied to the tab.
    /// </summary>
    public ActionListView AddBlock (ModelObject e)
    {
        ActionListView s = new ActionListView(e, this);
        Surface.Children.Add(s);
        double v = e.Left / 2;
        Canvas.SetLeft(s, v);
        double w = e.Top / 2;
        Canvas.SetTop(s, w);
        s.Width = GetBlockWidth(e);
        s.Height = 70;
        if (Width <  v + s.Width)
        {
            Width =  v + s.Width;
        }
        if (Height <  w + s.Height + 25)
        {
            Height =  w + s.Height + 25;
        }
        GetTab().Width = Width;
        GetTab().Height = Height;
        // Block mouse events drive the drag handlers below, which is how every block added here
        // becomes movable.
        s.SubscribeMouseDown(OnBlockMouseDown);
        s.SubscribeMouseMove(OnBlockMouseMove);
        s.SubscribeMouseUp(OnBlockMouseUp);
        return s;
    }
    /// <summary>
    /// Gives 43 units per action plus 30, capped by the model's own width, so the result is the
    /// smaller of the two. With 3 actions the limit is 159: a model width of 200 gives 159, and a
    /// model width of 120 gives 120.
    /// </summary>
    private double GetBlockWidth (ModelObject e)
    {
        double s =  e.Actions.Count * 43 + 30;
        if (e.Width > s)
        {
            return s;
        }
        return e.Width;
    }
    private void OnBlockMouseDown (object e, MouseButtonEventArgs s)
    {
        // The sender is the block, because AddBlock subscribes these handlers only on
        // ActionListView instances. Capturing the header keeps move and up events coming while the
        // pointer leaves the block.
        ActionListView v = (ActionListView)e;
        v.CaptureHeaderMouse();
        dragStart = new Point?( v.TranslatePoint(s.GetPosition(v), this) );
        blockStart = new Point?( new Point( Canvas.GetLeft(v), Canvas.GetTop(v) ) );
        dragMode = DragMode.Move;
        Surface.InvalidateVisual();
    }
    /// <summary>
    /// Runs only during a drag. Pointer and start positions are truncated to whole units and the
    /// result is clamped at 0. For example, with dragStart (100,50), blockStart (40,20) and the
    /// pointer at (130,45), the block moves to (70,15) and the model gets Left 140 and Top 30.
    /// </summary>
    private void OnBlockMouseMove (object e, MouseEventArgs s)
    {
        if (dragMode != DragMode.Move)
        {
        return;
        }
        ActionListView v = (ActionListView)e;
        Point location = v.TranslatePoint(s.GetPosition(v), this);
        if (location.X < 0)
        {
            location.X = 0;
        }
        if (location.Y < 0)
        {
            location.Y = 0;
        }
        int locationX = (int)location.X;
        Point? startLocation = dragStart;
        int xTranslation = locationX - (int)startLocation.Value.X;
        startLocation =  blockStart;
        int newX = (int)startLocation.Value.X + xTranslation;
        if (newX < 0)
        {
            newX = 0;
        }
        int locationY = (int)location.Y;
        startLocation =  dragStart;
        int yTranslation = locationY - (int)startLocation.Value.Y;
        startLocation =  blockStart;
        int newY = (int)startLocation.Value.Y + yTranslation;
        if (newY < 0)
        {
            newY = 0;
        }
        // Returns early when truncation leaves the block where it is, so small pointer moves
        // neither refresh the workspace nor flag the project as changed.
        if (Canvas.GetLeft(v) == newX && Canvas.GetTop(v) == newY)
        {
        return;
        }
        Canvas.SetLeft(v, newX);
        Canvas.SetTop(v, newY);
        v.ModelObject.Left = newX * 2;
        v.ModelObject.Top = newY * 2;
        // The workspace control is positioned in unscaled model coordinates, unlike the block
        // here, which uses half of them.
        Morph.Controls.Workspace.WorkspaceObjectControl workspaceControl = ModuleContext.GetWorkspaceView().FindObjectControl(v.ModelObject);
        Canvas.SetLeft(workspaceControl, v.ModelObject.Left);
        Canvas.SetTop(workspaceControl, v.ModelObject.Top);
        workspaceControl.Workspace.Refresh();
        ModuleContext.GetProject().IsChanged = true;
    }
    /// <summary>
    /// Ends the drag unconditionally, clearing both start points and the mode so later moves are
    /// ignored until the next mouse down.
    /// </summary>
    private void OnBlockMouseUp (object e, MouseButtonEventArgs s)
    {
        ActionListView v = (ActionListView)e;
        v.ReleaseHeaderMouse();
        dragStart = new Point?();
        blockStart = new Point?();
        Surface.InvalidateMeasure();
        dragMode = DragMode.None;
        Surface.InvalidateVisual();
    }
    /// <summary>
    /// Lock-free subscribe: combines the new handler with the current list and stores the result
    /// only if the field still holds the list that was read. Otherwise it retries with the newer
    /// list, so concurrent adds and removes are not lost. The same pattern repeats for every
    /// Add/Remove pair below.
    /// </summary>
    public void AddCanvasMouseDownHandler (MouseButtonEventHandler value)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler handler = canvasMouseDown;
        do
        {
            handler2 = handler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<MouseButtonEventHandler>(ref canvasMouseDown, value2, handler2);
        }
        while (handler != handler2);
    }
    /// <summary>
    /// Delegate.Remove returns the list unchanged when the handler is not in it, so removing an
    /// unknown handler does nothing.
    /// </summary>
    public void RemoveCanvasMouseDownHandler (MouseButtonEventHandler value)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler handler = canvasMouseDown;
        do
        {
            handler2 = handler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<MouseButtonEventHandler>(ref canvasMouseDown, value2, handler2);
        }
        while (handler != handler2);
    }
    public void AddCanvasMouseMoveHandler (MouseEventHandler value)
    {
        MouseEventHandler handler2;
        MouseEventHandler handler = canvasMouseMove;
        do
        {
            handler2 = handler;
            MouseEventHandler value2 = (MouseEventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<MouseEventHandler>(ref canvasMouseMove, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveCanvasMouseMoveHandler (MouseEventHandler value)
    {
        MouseEventHandler handler2;
        MouseEventHandler handler = canvasMouseMove;
        do
        {
            handler2 = handler;
            MouseEventHandler value2 = (MouseEventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<MouseEventHandler>(ref canvasMouseMove, value2, handler2);
        }
        while (handler != handler2);
    }
    public void AddCanvasMouseUpHandler (MouseButtonEventHandler value)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler handler = canvasMouseUp;
        do
        {
            handler2 = handler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<MouseButtonEventHandler>(ref canvasMouseUp, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveCanvasMouseUpHandler (MouseButtonEventHandler value)
    {
        MouseButtonEventHandler handler2;
        MouseButtonEventHandler handler = canvasMouseUp;
        do
        {
            handler2 = handler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<MouseButtonEventHandler>(ref canvasMouseUp, value2, handler2);
        }
        while (handler != handler2);
    }
    public void AddObjectActivatedHandler (ActionEventHandler value)
    {
        ActionEventHandler handler2;
        ActionEventHandler handler = objectActivated;
        do
        {
            handler2 = handler;
            ActionEventHandler value2 = (ActionEventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<ActionEventHandler>(ref objectActivated, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveObjectActivatedHandler (ActionEventHandler value)
    {
        ActionEventHandler handler2;
        ActionEventHandler handler = objectActivated;
        do
        {
            handler2 = handler;
            ActionEventHandler value2 = (ActionEventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<ActionEventHandler>(ref objectActivated, value2, handler2);
        }
        while (handler != handler2);
    }
    public void AddChangedHandler (EventHandler value)
    {
        EventHandler handler2;
        EventHandler handler = changed;
        do
        {
            handler2 = handler;
            EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<EventHandler>(ref changed, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveChangedHandler (EventHandler value)
    {
        EventHandler handler2;
        EventHandler handler = changed;
        do
        {
            handler2 = handler;
            EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<EventHandler>(ref changed, value2, handler2);
        }
        while (handler != handler2);
    }
    public void AddObjectClosingHandler (CancelObjectEventHandler value)
    {
        CancelObjectEventHandler handler2;
        CancelObjectEventHandler handler = objectClosing;
        do
        {
            handler2 = handler;
            CancelObjectEventHandler value2 = (CancelObjectEventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<CancelObjectEventHandler>(ref objectClosing, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveObjectClosingHandler (CancelObjectEventHandler value)
    {
        CancelObjectEventHandler handler2;
        CancelObjectEventHandler handler = objectClosing;
        do
        {
            handler2 = handler;
            CancelObjectEventHandler value2 = (CancelObjectEventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<CancelObjectEventHandler>(ref objectClosing, value2, handler2);
        }
        while (handler != handler2);
    }
    public void AddRefreshedHandler (EventHandler value)
    {
        EventHandler handler2;
        EventHandler handler = refreshed;
        do
        {
            handler2 = handler;
            EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
            handler = Interlocked.CompareExchange<EventHandler>(ref refreshed, value2, handler2);
        }
        while (handler != handler2);
    }
    public void RemoveRefreshedHandler (EventHandler value)
    {
        EventHandler handler2;
        EventHandler handler = refreshed;
        do
        {
            handler2 = handler;
            EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
            handler = Interlocked.CompareExchange<EventHandler>(ref refreshed, value2, handler2);
        }
        while (handler != handler2);
    }
    /// <summary>
    /// The ?. operator reads the field once, so a subscriber removed during the call cannot cause a
    /// null invocation. With no subscribers nothing runs.
    /// </summary>
    protected void OnCanvasMouseDown (MouseButtonEventArgs e)
    {
        canvasMouseDown?.Invoke(this, e);
    }
    protected void OnCanvasMouseMove (MouseEventArgs e)
    {
        canvasMouseMove?.Invoke(this, e);
    }
    protected void OnCanvasMouseUp (MouseButtonEventArgs e)
    {
        canvasMouseUp?.Invoke(this, e);
    }
    protected void OnObjectActivated (ActionEventArgs e)
    {
        objectActivated?.Invoke(this, e);
    }
    protected void OnChanged ()
    {
        changed?.Invoke(this, EventArgs.Empty);
    }
    protected void OnObjectClosing (CancelObjectEventArgs e)
    {
        objectClosing?.Invoke(this, e);
    }
    protected void OnRefreshed ()
    {
        refreshed?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// While the surface holds the capture, it keeps receiving mouse events outside its bounds,
    /// which its handlers below pass on to canvas subscribers.
    /// </summary>
    public void CaptureCanvasMouse ()
    {
        Surface.CaptureMouse();
    }
    public void ReleaseCanvasMouse ()
    {
        Surface.ReleaseMouseCapture();
    }
    /// <summary>
    /// Passes events on only when the pointer is directly over the surface and not over a block or
    /// other child, so clicks on blocks do not also raise canvas mouse events.
    /// </summary>
    private void dje_zSMUAQ3WUCKWGAYH7UMA45_ejd (object e, System.Windows.Input.MouseButtonEventArgs s)
    {
        if (Mouse.DirectlyOver == Surface)
        {
        OnCanvasMouseDown(s);
        }
    }
    private void dje_z7X92TFZJ8D554AZB33UEC_ejd (object e, System.Windows.Input.MouseEventArgs s)
    {
        if (Mouse.DirectlyOver == Surface)
        {
        OnCanvasMouseMove(s);
        }
    }
    private void dje_z7CHDCHSUMG4RXYDMFV34S_ejd (object e, System.Windows.Input.MouseButtonEventArgs s)
    {
        if (Mouse.DirectlyOver == Surface)
        {
        OnCanvasMouseUp(s);
        }
    }
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
        if (contentLoaded)
        {
        return;
        }
        contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(ComponentUris.Get(-495874135), System.UriKind.Relative);

        global::System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    /// <summary>
    /// Builds a delegate of the requested type bound to this instance from the handler method's
    /// name.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal global::System.Delegate CreateEventDelegate(global::System.Type delegateType, string handler)
    {
        return global::System.Delegate.CreateDelegate(delegateType, this, handler);
    }

    /// <summary>
    /// Stores each named element as the markup load reports it. Ids 1 to 3 map to Surface,
    /// TitleText and Frame, and any other id only sets contentLoaded.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode()]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
        case 1:
        this.Surface = ((DesignCanvas)(target));
        return;
        case 2:
        this.TitleText = ((TitleBlock)(target));
        return;
        case 3:
        this.Frame = ((System.Windows.Controls.Border)(target));
        return;
        }
        this.contentLoaded = true;
    }
}
}
