/*
 * Hosts tables and charts on a canvas and turns mouse, keyboard and drag-and-drop input into
 * selection, moving, resizing and drop actions, writing each new position and size both to the
 * canvas and to the object's ModelObject. A gesture is carried from the mouse-down handlers
 * through the move handlers to the mouse-up handlers by shared state in mouseState, direction,
 * movementFactor and the two start points. ReleaseObjectResources clears that state when the
 * application is deactivated. SelectControl marks one control as selected, brings it to the front
 * and reorders the tab's model objects to match. SetController must run before any selection or
 * layout call, because it creates the layout adorner those calls use. Listeners subscribe through
 * the Add/Remove handler methods to hear about selection, change, rename and file-drop events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Controls;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Charting;

namespace Editors
{
  internal sealed partial class WorkspaceView : UserControl
  {
    #region 私有变量
    /// <summary>
    /// Grid step in pixels while Shift is held. movementFactor switches between 1 and this value,
    /// and the grid dots are drawn only when movementFactor equals it.
    /// </summary>
    private const int GridUnitLength = 19;
    /// <summary>
    /// Starts true and arms a single deferred Relocate for the next time the view becomes visible.
    /// WaittingOnInvokeForBundingBox clears it, and OnBecomeVisible sets it again while the view is
    /// hidden.
    /// </summary>
    private bool test = true;
    /// <summary>
    /// Gesture in progress: Move is entered by a press on a title, Resize by a press on an edge
    /// band, and both mouse-up handlers set it back to None.
    /// </summary>
    private DragMode mouseState;
    /// <summary>
    /// Edge or corner grabbed for a resize, chosen by GetDirection at mouse-down. It decides which
    /// width, left, height and top branches run in WorkspaceCanvas_MouseMove.
    /// </summary>
    private ResizeEdge direction;
    /// <summary>
    /// Pointer position in this view's coordinates and the object's canvas position at the start of
    /// a title drag. The move handler adds the pointer offset to the object position, and both
    /// values are nulled when the gesture ends.
    /// </summary>
    private Point? startMousePosition;
    private Point? startObjectPosition;
    /// <summary>
    /// Either 1 or GridUnitLength, depending on Shift. It is used as the snap step and as the
    /// divisor in the "stay on the unaligned edge" checks.
    /// </summary>
    private int movementFactor;
    /// <summary>
    /// Currently selected control or null. Resize reads its ModelObject, and
    /// GetSelectedTable/GetSelectedChart cast it.
    /// </summary>
    private WorkspaceObjectControl selectedObject;
    private bool isActivated;
    private Tab tab;
    private WorkspaceView2 controller;
    /// <summary>
    /// Created in SetController. It supplies shape hit tests, selection refresh and the
    /// Rearrange/Refresh layout passes.
    /// </summary>
    private WorkspaceLayout dragEffectAdorner;
    /// <summary>
    /// Non-null exactly while a drop hint adorner is attached, so it doubles as the "hint shown"
    /// flag.
    /// </summary>
    private DropHintAdorner emptyWorkspaceInfo;
    /// <summary>
    /// Scratch slot filled by HitTestCallback during GetWorkspaceObjectAtPoint.
    /// </summary>
    private DependencyObject hitVisual;
    /// <summary>
    /// Private events exposed only through the Add/Remove handler methods in the Events region.
    /// </summary>
    private event SelectionChangingHandler selectionChanging;
    private event EventHandler changed;
    private event RenamingHandler renaming;
    private event EventHandler renamed;
    private event ItemDroppedHandler itemDropped;
    #endregion
    #region 构造器和访问
    /// <summary>
    /// Wires visibility and application-deactivation handling. Controller and tab are set
    /// separately.
    /// </summary>
    public WorkspaceView()
    {
      InitializeComponent();
      //这个是当workspace控件隐藏显示时候
      IsVisibleChanged += (sender, e) => this.WaittingOnInvokeForBundingBox();
      //注册应用程序失去焦点时候的事件
      Loaded += (sender, e) =>
      {
        // Detaching before attaching keeps a single subscription if Loaded fires again after an
        // unload/reload cycle.
        Application.Current.Deactivated -= this.Application_Deactivated;
        Application.Current.Deactivated += this.Application_Deactivated;
      };
      Unloaded += (sender, e) => Application.Current.Deactivated -= this.Application_Deactivated;
    }

    /// <summary>
    /// Losing application focus abandons any drag or resize in progress by resetting the gesture
    /// state.
    /// </summary>
    private void Application_Deactivated(object sender, EventArgs e)
    {
      this.ReleaseObjectResources();
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so InitializeComponent has created
    /// WorkspaceCanvas before SetController builds the adorner around it.
    /// </summary>
    public WorkspaceView(WorkspaceView2 c, Tab v) 
      : this()
    {
      this.SetController(c);
      this.SetActiveTab(v);
    }

    public bool GetIsActivated()
    {
      return this.isActivated;
    }

    public void SetIsActivated(bool isActivated)
    {
      this.isActivated = isActivated;
    }

    public Tab GetActiveTab()
    {
      return this.tab;
    }

    public void SetActiveTab(Tab v)
    {
      this.tab = v;
    }

    public WorkspaceView2 GetController()
    {
      return this.controller;
    }

    /// <summary>
    /// Replaces the controller and builds a fresh layout adorner bound to it and to its project. A
    /// null controller fails here, because GetProject is called on it.
    /// </summary>
    public void SetController(WorkspaceView2 controller)
    {
      this.controller = controller;
      this.dragEffectAdorner = new WorkspaceLayout(this, this.WorkspaceCanvas, this.GetController(), this.GetController().GetProject());
    }

    /// <summary>
    /// Opens the canvas context menu. Its two items are enabled according to what the clipboard
    /// holds: an object for the first, text for the second.
    /// </summary>
    private void SetContextMenu()
    {
      ContextMenu menu = (ContextMenu)this.FindResource("alignmentCanvasContextMenu");
      //设置菜单项是否可用
      MenuItem higherZIndex = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "higherZIndex");
      higherZIndex.IsEnabled = this.GetController().ClipboardHasObject();
      MenuItem lowerZIndex = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "lowerZIndex");
      lowerZIndex.IsEnabled = this.GetController().ClipboardHasText();
      menu.IsOpen = true;
    }

    #endregion
    #region 命名的处理器
    /// <summary>
    /// Pastes the clipboard object at the current pointer position on the canvas.
    /// </summary>
    private void higherZIndex_Click(object sender, RoutedEventArgs e) 
      => this.GetController().PasteObjectFromClipboard(Mouse.GetPosition(this.WorkspaceCanvas));

    private void lowerZIndex_Click(object sender, RoutedEventArgs e)
      => this.GetController().PasteTextAsDataset();

    /// <summary>
    /// Shows the controller's properties pane.
    /// </summary>
    private void showBundingBox_Click(object sender, RoutedEventArgs e)
    {
      this.GetController().GetPropertiesPane().Show();
    }
    #endregion
    #region 注册的处理器
    /// <summary>
    /// Starts a title drag. It first settles selection, then records start points and captures the
    /// mouse so moves keep arriving.
    /// </summary>
    private void ObjectControl_TitleMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Only the left button begins a drag. Other buttons leave selection and state untouched.
      if(e.LeftButton != MouseButtonState.Pressed){return;}
      WorkspaceObjectControl objectControl = (WorkspaceObjectControl)sender;
      if(objectControl is WorkspaceTableControl)
      {
        //假如当前workspace有selected的table，而且你点击的table不是已经selected的，
        //又或者是点击的table已经被selected了可是transformations或者columns是被选中的
        if(this.GetSelectedTable() != null &&
           (this.GetSelectedTable() != objectControl || 
            this.GetSelectedTable().IsTransformationSelected ||
            this.GetSelectedTable().HasSelectedColumns))
        {
          // The clicked table becomes selected and any column or transformation selection inside
          // it is cleared. A plain click on an already selected table only refreshes the
          // properties pane.
          this.SelectControl(objectControl);
          this.GetSelectedTable().UnselectColumns();
          this.GetSelectedTable().IsTransformationSelected = false;
        }
        else
        {
          this.GetController().GetPropertiesPane().Refresh();
        }
      }
      else//其他情况
      {
        this.SelectControl(objectControl);
        this.GetController().GetPropertiesPane().Refresh();
      }
      // While the title is being edited, the press belongs to the text editor, so no drag starts.
      if(objectControl.IsEditingTitle)return;
      // 让他捕获到观察到鼠标移动事件
      objectControl.CaptureMouseOnTitle();
      // The start point is stored in this view's coordinates, matching how the move handler
      // translates later positions.
      this.startMousePosition = objectControl.TranslatePoint(e.GetPosition(objectControl), this);
      this.startObjectPosition = new Point(Canvas.GetLeft(objectControl), Canvas.GetTop(objectControl));
      // Holding Shift at press time snaps to the 19-pixel grid. KeyDown/KeyUp can switch it during
      // the drag.
      this.movementFactor = (Keyboard.Modifiers == ModifierKeys.Shift)? GridUnitLength : 1;
      this.mouseState = DragMode.Move;
      // Redraws the canvas so the grid dots appear when grid mode is on.
      this.WorkspaceCanvas.InvalidateVisual();
    }

    /// <summary>
    /// Moves the dragged object by the pointer offset since the press, clamped so neither
    /// coordinate goes below 0.
    /// </summary>
    private void ObjectControl_TitleMouseMove(object sender, MouseEventArgs e)
    {
      if(this.mouseState != DragMode.Move)return;
      WorkspaceObjectControl objectControl = (WorkspaceObjectControl)sender;
      Point currentPosition = objectControl.TranslatePoint(e.GetPosition(objectControl), this);
      if(currentPosition.X < 0)
      {
        currentPosition.X = 0;
      }
      if(currentPosition.Y < 0)
      {
        currentPosition.Y = 0;
      }
      // Example with factor 1: start pointer X 50, current X 80, start left 100 gives offset 30
      // and left 130.
      int offsetX = (int)currentPosition.X - (int)this.startMousePosition.Value.X;
      int left = (int)this.startObjectPosition.Value.X + offsetX;
      left = (int)ConversionHelper.SnapTo(left, this.movementFactor);
      if(left < 0) { left = 0; }

      int offsetY = (int)currentPosition.Y - (int)this.startMousePosition.Value.Y;
      int top = (int)this.startObjectPosition.Value.Y + offsetY;
      top = (int)ConversionHelper.SnapTo(top, this.movementFactor);
      if(top < 0) { top = 0; }

      // An unchanged position returns early, so the model is not marked changed on every pixel of
      // jitter.
      if(Canvas.GetLeft(objectControl) == left && Canvas.GetTop(objectControl) == top)return;
      bool snapLeft = false, 
           snapTop = false;
      double snapPercentage;
      // If the stored left is off the grid, small moves keep it in place. With factor 19 and Left
      // 40, the remainder is 2, so offsets from -2 to 17 leave the position unchanged. With factor
      // 1 and whole-number positions the remainder is 0 and the check is skipped.
      snapPercentage = (objectControl.ModelObject.Left % this.movementFactor);
      if(snapPercentage > 0)
      {
        if(NumberUtil.IsBetween<double>(offsetX, -snapPercentage, this.movementFactor - snapPercentage, true, true))
        {
          snapLeft = true;
        }
      }
      snapPercentage = (objectControl.ModelObject.Top % this.movementFactor);
      if (snapPercentage > 0)
      {
        if(NumberUtil.IsBetween<double>(offsetY, -snapPercentage, this.movementFactor - snapPercentage, true, true))
        {
          snapTop = true;
        }
      }
      //拖动的时候实际上记录了objectControl的left和top
      if(!snapLeft)
      {
        // Canvas and model are updated together, so the saved layout matches what is shown.
        Canvas.SetLeft(objectControl, left);
        objectControl.ModelObject.Left = left;
      }
      if(!snapTop)
      {
        Canvas.SetTop(objectControl, top);
        objectControl.ModelObject.Top = top;
      }

      // Refreshes the layout adorner after the move and marks the document changed.
      this.RefreshLayout();
      this.GetController().MarkChanged();
    }

    /// <summary>
    /// Ends a title drag: releases capture, clears start points and returns to idle. The canvas is
    /// redrawn to remove the grid.
    /// </summary>
    private void ObjectControl_TitleMouseUp(object sender, MouseButtonEventArgs e)
    {
      ((WorkspaceObjectControl)sender).ReleaseMouseCaptureOnTitle();
      this.startMousePosition = null;
      this.startObjectPosition = null;
      this.WorkspaceCanvas.InvalidateMeasure();
      this.mouseState = DragMode.None;
      this.WorkspaceCanvas.InvalidateVisual();
    }

    /// <summary>
    /// Any press on an object selects it and refreshes the properties pane.
    /// </summary>
    private void ObjectControl_Click(object sender, MouseButtonEventArgs e)
    {
      WorkspaceObjectControl objectControl = (WorkspaceObjectControl)sender;
      this.SelectControl(objectControl);
      this.GetController().GetPropertiesPane().Refresh();
    }

    /// <summary>
    /// A press on a table scroll bar first asks listeners whether the selection may change. A
    /// cancel marks the event handled so the scroll bar never receives it.
    /// </summary>
    private void ScrollBarMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Pressing the scroll bar of the already selected table needs no selection round-trip.
      if((object)this.GetSelectedControl() == sender){return;}
      SelectionChangingArgs args = new SelectionChangingArgs(sender);
      this.RaiseSelectionChanging(args);
      e.Handled = args.Cancel;
      if(!e.Handled)
      {
        this.ObjectControl_Click(sender, e);
      }
    }

    private void ObjectControl_SelectionChanging(object sender, SelectionChangingArgs e)
    {
      this.RaiseSelectionChanging(e);
    }

    /// <summary>
    /// Only records a newly selected control. Deselection is not written here, but change listeners
    /// are still notified either way.
    /// </summary>
    private void ObjectControl_SelectionChanged(object sender, EventArgs e)
    {
      WorkspaceObjectControl objectControl = (WorkspaceObjectControl)sender;
      if(objectControl.IsSelected)
      {
        this.selectedObject = objectControl;
      }
      this.RaiseChanged();
    }

    private void ObjectControl_Renaming(object sender, RenamingEventArgs e)
    {
      this.RaiseRenaming(sender, e);
    }

    private void ObjectControl_Renamed(object sender, EventArgs e)
    {
      this.RaiseRenamed(sender);
    }

    private void TableControl_ColumnResized(object sender, EventArgs e)
    {
      this.GetController().MarkChanged();
    }

    /// <summary>
    /// Tunnelling handler that runs before the MouseDown handlers. It lets listeners cancel a
    /// selection change when the press lands on a chart shape or on empty canvas. Presses on other
    /// objects raise nothing here.
    /// </summary>
    private void WorkspaceCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      Point p = e.GetPosition(this.WorkspaceCanvas);
      SelectionChangingArgs args = null;
      ChartObjectControl shape = this.dragEffectAdorner.FindShapeAt(p);
      if(shape != null)
      {
        args = new SelectionChangingArgs(shape);
      }
      else if(this.GetWorkspaceObjectAtPoint(p) == null)
      {
        args = new SelectionChangingArgs(null);
      }
      if(args != null)
      {
        this.RaiseSelectionChanging(args);
        // A cancel marks the event handled, which keeps the ordinary mouse-down handlers from
        // acting on this press.
        e.Handled = args.Cancel;
      }
    }

    /// <summary>
    /// Activates the parent panel, focuses the canvas so Shift key events reach it, then dispatches
    /// on the button.
    /// </summary>
    private void WorkspaceCanvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
      WorkspacePanel panel = this.GetParentPanel();
      if(panel != null)
      {
        panel.Activate();
      }
      this.WorkspaceCanvas.Focus();
      //拿到那个canvas放置子控件的坐标
      Point p = e.GetPosition(this.WorkspaceCanvas);

      WorkspaceObjectControl objectControl = this.GetWorkspaceObjectAtPoint(p);
      // A right press on empty canvas opens the context menu. A right press on an object does
      // nothing here.
      if(e.ChangedButton == MouseButton.Right)
      {
        if(objectControl == null)
        {
          SetContextMenu();
          return;
        }
      }
      else if(e.ChangedButton == MouseButton.Left)
      {
        if(objectControl == null)
        {
          // A left press on empty canvas clears the selection.
          this.SelectControl(null);
          this.GetController().GetPropertiesPane().Refresh();
          return;
        }
        //hit tests on outlines
        ResizeEdge hit = this.GetDirection(p, Canvas.GetLeft(objectControl), Canvas.GetTop(objectControl), objectControl.ActualWidth, objectControl.ActualHeight);
        // A minimized object keeps its height fixed, so only the left and right edges count as
        // resize handles.
        if (objectControl.IsMinimized && !HelperUtil.IsOneOf(hit, new object[] { ResizeEdge.Left, ResizeEdge.Right }))
        {
          hit = ResizeEdge.None;
        }

        if(hit != ResizeEdge.None)
        {
          this.direction = hit;
          this.mouseState = DragMode.Resize;
          this.movementFactor = Keyboard.Modifiers == ModifierKeys.Shift ? GridUnitLength : 1;
          this.WorkspaceCanvas.InvalidateVisual();
        }

        // Selection happens whether or not a resize started. The selected control then receives
        // the capture.
        this.SelectControl(objectControl);

        // 开始拖动
        if(hit != ResizeEdge.None)
        {
          // Capture keeps move and up events coming while the pointer leaves the object. They
          // bubble up to the canvas handlers.
          objectControl.CaptureMouse();
        }
      }
    }

    /// <summary>
    /// When idle, updates the hover cursor. During a resize, moves the grabbed edges to the pointer
    /// and keeps them at least the minimum size.
    /// </summary>
    private void WorkspaceCanvas_MouseMove(object sender, MouseEventArgs e)
    {
      Point currentPosition = e.GetPosition(this.WorkspaceCanvas);

      // Idle hover only: the cursor previews which resize a press would start at this point.
      if(this.mouseState == DragMode.None && Mouse.Captured == null)
      {
        WorkspaceObjectControl objectControl = this.GetWorkspaceObjectAtPoint(currentPosition);
        if (objectControl == null) { return; }
        ResizeEdge hit = this.GetDirection(currentPosition, Canvas.GetLeft(objectControl), Canvas.GetTop(objectControl), objectControl.ActualWidth, objectControl.ActualHeight);
        // A minimized object can only be resized horizontally
        if (objectControl.IsMinimized && !HelperUtil.IsOneOf(hit, new object[] { ResizeEdge.Left, ResizeEdge.Right }))
        {
          hit = ResizeEdge.None;
        }

        objectControl.Cursor = this.GetCursor(hit);
        return;
      }
      // Resizing
      if(this.mouseState == DragMode.Resize)
      {
        // A released button or missing selection leaves the object as it is.
        if(e.LeftButton != MouseButtonState.Pressed || this.selectedObject == null) { return; }
        double height, width;
        double top, left;
        double snappedMousePosition;

        // Captured before resizing, so the count after layout can show whether toolbar buttons
        // appeared or disappeared.
        int visibleTransformationButtonCount = 
          this.GetSelectedTable() != null ?
          this.GetSelectedTable().VisibleTransformationButtonCount : 0;

        ModelObject modelObject = this.selectedObject.ModelObject;
        bool snapNeeded = false, snapNeeded2 = false;

        double originalWidth = modelObject.Width;
        double originalLeft = modelObject.Left;
        double originalRight = originalLeft + originalWidth;
        // Despite its name, this is the snapped pointer X in canvas coordinates, clamped at 0.
        // Each branch turns it into a width or a left edge.
        double currentWidth = ConversionHelper.SnapTo(currentPosition.X, this.movementFactor);
        if (currentWidth < 0) { currentWidth = 0; }

        left = (int)Canvas.GetLeft(this.selectedObject);
        width = (int)this.selectedObject.Width;
        if(this.direction == ResizeEdge.Right || this.direction == ResizeEdge.TopRight || this.direction == ResizeEdge.BottomRight)
        {
          // An unaligned right edge stays put for small moves. Right 305 with factor 19 leaves
          // remainder 1, so pointer moves from -1 to 18 pixels past it do not resize.
          snappedMousePosition = originalRight % this.movementFactor;
          if(snappedMousePosition > 0 && NumberUtil.IsBetween<double>(currentPosition.X - originalRight, -snappedMousePosition, this.movementFactor - snappedMousePosition, true, true)){snapNeeded = true;}
          // Right edge: width is pointer X minus the fixed left. With left 100 and pointer 350,
          // width is 250.
          if(!snapNeeded) { width = currentWidth - originalLeft; }
        }
        if (this.direction == ResizeEdge.Left || this.direction == ResizeEdge.TopLeft || this.direction == ResizeEdge.BottomLeft)
        {
          snappedMousePosition = originalLeft % this.movementFactor;
          if (snappedMousePosition > 0 && NumberUtil.IsBetween<double>(currentPosition.X - originalLeft, -snappedMousePosition, this.movementFactor - snappedMousePosition, true, true)) { snapNeeded = true; }
          if (!snapNeeded)
          {
            // Left edge: the right side stays fixed. With original right 300 and pointer 150, left
            // becomes 150 and width 150.
            left = currentWidth;
            width = originalRight - left;
            if (left < 0) { left = 0; }
            // Left is clamped into the range 0 to originalRight minus MinWidth, so the left edge
            // cannot cross the fixed right edge.
            if (left > originalRight - this.selectedObject.MinWidth) { left = originalRight - this.selectedObject.MinWidth; }
            modelObject.Left = left;
            Canvas.SetLeft(this.selectedObject, left);
          }
        }
        //拖动的最小单位
        if(width < this.selectedObject.MinWidth)
        {
          // The same minimum applies to every direction, including corners and pure vertical
          // drags.
          width = this.selectedObject.MinWidth;
        }

        this.selectedObject.Width = width;
        modelObject.Width = width;

        // Vertical resizing mirrors the horizontal steps: bottom changes height from a fixed top,
        // and top moves the top edge against a fixed bottom.
        if(!this.selectedObject.IsMinimized)
        {
          double originalHeight = modelObject.Height;

          double originalTop = modelObject.Top;
          double originalBottom = originalTop + originalHeight;
          double currentHeight = ConversionHelper.SnapTo(currentPosition.Y, this.movementFactor);
          if(currentHeight < 0) {currentHeight = 0;}

          top = originalTop;
          height = originalHeight;
          if(this.direction == ResizeEdge.Bottom || this.direction == ResizeEdge.BottomLeft || this.direction == ResizeEdge.BottomRight)
          {
            // Same edge-hold rule as on the right, applied to the bottom edge.
            snappedMousePosition = originalBottom % this.movementFactor;
            if(snappedMousePosition > 0 && NumberUtil.IsBetween<double>(currentPosition.Y - originalBottom, -snappedMousePosition, this.movementFactor - snappedMousePosition, true, true))
            {
              snapNeeded2 = true;
            }
            if(!snapNeeded2)
            {
              height = currentHeight - originalTop;
            }
          }

          if(this.direction == ResizeEdge.Top || this.direction == ResizeEdge.TopLeft || this.direction == ResizeEdge.TopRight)
          {
            snappedMousePosition = originalTop % this.movementFactor;
            if (snappedMousePosition > 0 && NumberUtil.IsBetween<double>(currentPosition.Y - originalTop, -snappedMousePosition, this.movementFactor - snappedMousePosition, true, true))
            {
              snapNeeded2 = true;
            }
            if (!snapNeeded2)
            {
              top = currentHeight;
              height = originalBottom - top;

              if(top < 0) { top = 0; }
              // Keeps the top edge at least MinHeight above the fixed bottom and not above 0.
              if(top > originalBottom - this.selectedObject.MinHeight) { top = originalBottom - this.selectedObject.MinHeight; }
              modelObject.Top = top;
              Canvas.SetTop(this.selectedObject, top);
            }
          }

          if(height < this.selectedObject.MinHeight) { height = this.selectedObject.MinHeight; }

          this.selectedObject.Height = height;
          modelObject.Height = height;
        }
        else
        {
          // A minimized object is forced to its minimum height, and its model height is left
          // untouched.
          this.selectedObject.Height = this.selectedObject.MinHeight;
        }

        if(this.GetSelectedTable() != null)
        {
          // If the number of visible transformation buttons changed,
          // rearrange around the table, otherwise just refresh the layout
          this.GetSelectedTable().tbrTransformations.UpdateLayout();
          if(this.GetSelectedTable().VisibleTransformationButtonCount != visibleTransformationButtonCount)
          {
            this.dragEffectAdorner.Rearrange(this.GetSelectedTable(), true);
          }
          else
          {
            this.RefreshLayout();
          }
        }
        else
        {
          this.RefreshLayout();
        }
        // Any resize step marks the document changed, even when the size was held by the snap
        // rule.
        this.GetController().MarkChanged();
      }
    }

    /// <summary>
    /// Ends a resize or any other canvas gesture and restores idle state. The grid is cleared by
    /// the redraw.
    /// </summary>
    private void WorkspaceCanvas_MouseUp(object sender, MouseButtonEventArgs e)
    {
      // 拖动缩放工作台上其他控件的大小结束的时候
      if(this.mouseState == DragMode.Resize && this.selectedObject != null)
      {
        // Capture is released only for a resize, because the title drag has its own release in
        // ObjectControl_TitleMouseUp.
        selectedObject.ReleaseMouseCapture();
      }

      this.startMousePosition = null;
      this.startObjectPosition = null;
      this.direction = ResizeEdge.None;
      this.mouseState = DragMode.None;
      this.WorkspaceCanvas.InvalidateVisual();
    }

    /// <summary>
    /// Keeps the placeholder text centred whenever the canvas changes size.
    /// </summary>
    private void ResizeOverlayTextBlock(object sender, SizeChangedEventArgs e)
    {
      WpfUtil.CenterElementOnCanvas(this.PlaceholderText, this.WorkspaceCanvas, true, true);
    }

    /// <summary>
    /// Draws one-pixel gray dots at every grid step during a move or resize in grid mode. A
    /// 380-pixel-wide canvas gives dots at 0, 19 and so on up to 380, which is 21 columns.
    /// </summary>
    private void WorkspaceCanvas_Render(object sender, ItemEventArgs e)
    {
      DrawingContext dc = (DrawingContext)e.GetItem();
      if (((this.mouseState == DragMode.Move || this.mouseState == DragMode.Resize) 
        && this.movementFactor == GridUnitLength))
      {
        for (double i = 0; i <= this.WorkspaceCanvas.ActualWidth; i += this.movementFactor)
        {
          for(double j = 0; j <= this.WorkspaceCanvas.ActualHeight; j += this.movementFactor)
          {
            dc.DrawRectangle(Brushes.Gray, null, new Rect(i, j, 1, 1));
          }
        }
      }
    }

    /// <summary>
    /// Pressing Shift mid-gesture switches to grid mode at once. When idle the key is ignored, and
    /// the next press reads the modifier itself.
    /// </summary>
    private void WorkspaceCanvas_KeyDown(object sender, KeyEventArgs v)
    {
      if(v.Key == Key.LeftShift || v.Key == Key.RightShift)
      {
        if(mouseState != DragMode.None)
        {
          this.movementFactor = GridUnitLength;
          this.WorkspaceCanvas.InvalidateVisual();
        }
      }
    }

    /// <summary>
    /// Releasing Shift mid-gesture returns to free movement and removes the grid.
    /// </summary>
    private void WorkspaceCanvas_KeyUp(object sender, KeyEventArgs v)
    {
      if(v.Key == Key.LeftShift || v.Key == Key.RightShift)
      {
        if(this.mouseState != DragMode.None)
        {
          this.movementFactor = 1;
          this.WorkspaceCanvas.InvalidateVisual();
          v.Handled = true;
        }
      }
    }
    #endregion
    #region 加载数据方法(cell)
    /// <summary>
    /// Classifies a point against a 10-pixel band centred on each edge of the rectangle. For x 100
    /// and width 200, the left band is 95 to 105 and the right band 295 to 305. A point at X 298
    /// and inside the top band yields TopRight.
    /// </summary>
    private ResizeEdge GetDirection(Point p, double x, double y, double w, double h)
    {
      bool left = NumberUtil.IsBetween<double>(p.X, x - 5, x + 5, true, true);
      bool right = NumberUtil.IsBetween<double>(p.X, x + w - 5, x + w + 5, true, true);
      bool top = NumberUtil.IsBetween<double>(p.Y, y - 5, y + 5, true, true);
      bool bottom = NumberUtil.IsBetween<double>(p.Y, y + h - 5, y + h + 5, true, true);

      bool topLeft = left && top,
           topRight = right && top,
           bottomLeft = left && bottom,
           bottomRight = right && bottom;

      //都是优先返回角的状况
      if (topLeft) { return ResizeEdge.TopLeft; }
      if (topRight) { return ResizeEdge.TopRight; }
      if (bottomLeft) { return ResizeEdge.BottomLeft; }
      if (bottomRight) { return ResizeEdge.BottomRight; }
      if (left) { return ResizeEdge.Left; }
      if (right) { return ResizeEdge.Right; }
      if (top) { return ResizeEdge.Top; }
      if (bottom) { return ResizeEdge.Bottom; }

      return ResizeEdge.None; ;
    }

    /// <summary>
    /// Maps an edge to the matching resize cursor. None gives the arrow.
    /// </summary>
    private Cursor GetCursor(ResizeEdge d)
    {
      if(d == ResizeEdge.TopLeft || d == ResizeEdge.BottomRight ) { return Cursors.SizeNWSE; }
      if (d == ResizeEdge.TopRight || d == ResizeEdge.BottomLeft) { return Cursors.SizeNESW; }
      if (d == ResizeEdge.Left || d == ResizeEdge.Right) { return Cursors.SizeWE; }
      if (d == ResizeEdge.Top || d == ResizeEdge.Bottom) { return Cursors.SizeNS; }

      return Cursors.Arrow;
    }

    /// <summary>
    /// Resets gesture state without touching selection or mouse capture.
    /// </summary>
    private void ReleaseObjectResources()
    {
      this.mouseState = DragMode.None;
      this.direction = ResizeEdge.None;
      this.startMousePosition = null;
      this.startObjectPosition = null;
    }

    /// <summary>
    /// When state is true, a drop hint is being shown and the placeholder is hidden regardless of
    /// content.
    /// </summary>
    private void LoadEmptyWorkspaceInfo(bool state)
    {
      // The placeholder is only visible when the workspace is empty
      // and no drop hint is shown.
      WpfUtil.SetVisibility((!state) && (!ListHelper.HasItems<WorkspaceObjectControl>(this.GetControls())), new UIElement[] { this.PlaceholderText });
    }

    /// <summary>
    /// Creates a control for the table and adds it. Unless it is selected, its IsSelected is set to
    /// false explicitly.
    /// </summary>
    public WorkspaceTableControl AddTable(Table t, bool isSelected)
    {
      WorkspaceTableControl tableControl = new WorkspaceTableControl(t, this);//创建tableControl控件
      this.AddControl(tableControl);

      if(isSelected)
      {
        SelectControl(tableControl);
      }
      else
      {
        tableControl.IsSelected = false;
      }
      return tableControl;
    }

    public WorkspaceChartControl AddChart(Chart ch, bool isSelected)
    {
      //生成图行控件
      WorkspaceChartControl chartControl = new WorkspaceChartControl(ch, this);
      ch.Invalidate();
      this.AddControl(chartControl);
      if (isSelected)
      {
        SelectControl(chartControl);
      }
      else
      {
        chartControl.IsSelected = false;
      }
      return chartControl;
    }

    /// <summary>
    /// Puts a control on the canvas at its model's stored position and subscribes the view to its
    /// events. RemoveControl must detach the same set.
    /// </summary>
    public void AddControl(WorkspaceObjectControl objectControl)
    {
      // The control is added to Children before its position is set, and it is selected later by
      // the caller if needed.
      this.WorkspaceCanvas.Children.Add(objectControl);
      objectControl.Workspace = this;
      Canvas.SetLeft(objectControl, objectControl.ModelObject.Left);
      Canvas.SetTop(objectControl, objectControl.ModelObject.Top);

      // Scrolls the new control into view.
      objectControl.BringIntoView();
      // 模态拖拽的一些事件的注册
      objectControl.TitleMouseDown += this.ObjectControl_TitleMouseDown;
      objectControl.TitleMouseMove += this.ObjectControl_TitleMouseMove;
      objectControl.TitleMouseUp += this.ObjectControl_TitleMouseUp;
      objectControl.MouseDown += this.ObjectControl_Click;
      // 自定义注册的事件
      objectControl.SelectionChanging += this.ObjectControl_SelectionChanging;
      objectControl.SelectionChanged += this.ObjectControl_SelectionChanged;
      objectControl.Renaming += this.ObjectControl_Renaming;
      objectControl.Renamed += this.ObjectControl_Renamed;

      //假如当前控件为Table
      if (objectControl is WorkspaceTableControl)
      {
        WorkspaceTableControl tableControl = (WorkspaceTableControl)objectControl;
        tableControl.HScrollBarPreviewMouseDown += this.ScrollBarMouseDown;
        tableControl.VScrollBarPreviewMouseDown += this.ScrollBarMouseDown;
        tableControl.ColumnResized += this.TableControl_ColumnResized;
      }
      // If there is atleast one object on the workspace then hide info
      this.LoadEmptyWorkspaceInfo(false);
    }

    /// <summary>
    /// Reverses AddControl. Removing the selected control also clears the selection and notifies
    /// change listeners.
    /// </summary>
    public void RemoveControl(WorkspaceObjectControl objectControl)
    {
      this.WorkspaceCanvas.Children.Remove(objectControl);
      objectControl.Workspace = null;
      // 模态拖拽的一些事件的取消注册
      objectControl.TitleMouseDown -= this.ObjectControl_TitleMouseDown;
      objectControl.TitleMouseMove -= this.ObjectControl_TitleMouseMove;
      objectControl.TitleMouseUp -= this.ObjectControl_TitleMouseUp;
      objectControl.MouseDown -= this.ObjectControl_Click;
      // 自定义事件的注销
      objectControl.SelectionChanging -= this.ObjectControl_SelectionChanging;
      objectControl.SelectionChanged -= this.ObjectControl_SelectionChanged;
      objectControl.Renaming -= this.ObjectControl_Renaming;
      objectControl.Renamed -= this.ObjectControl_Renamed;
      //取消table独有的事件
      if (objectControl is WorkspaceTableControl)
      {
        WorkspaceTableControl tableControl = (WorkspaceTableControl)objectControl;
        tableControl.HScrollBarPreviewMouseDown -= this.ScrollBarMouseDown;
        tableControl.VScrollBarPreviewMouseDown -= this.ScrollBarMouseDown;
        tableControl.ColumnResized -= this.TableControl_ColumnResized;
      }
      if(objectControl == this.selectedObject)
      {
        this.SelectControl(null);
      }
      this.LoadEmptyWorkspaceInfo(false);
    }

    public string GetSelectedTitle()
    {
      if(this.selectedObject != null)
      {
        return this.selectedObject.Title;
      }
      return null;
    }

    /// <summary>
    /// A title matching no control clears the selection. Two controls with the same title make
    /// SingleOrDefault throw.
    /// </summary>
    public void SelectByTitle(string name)
    {
      var objectControl = this.GetControls()
                              .SingleOrDefault(o => o.Title == name);
      this.SelectControl(objectControl);
    }

    public WorkspaceObjectControl GetSelectedControl()
    {
      return this.selectedObject;
    }

    /// <summary>
    /// Selecting null deselects all controls. Re-selecting the current control returns immediately
    /// with no events.
    /// </summary>
    public void SelectControl(WorkspaceObjectControl objectControl)
    {
      if (this.selectedObject == objectControl) { return; }
      this.selectedObject = objectControl;
      // Exactly the chosen control ends up with IsSelected true, and all others false.
      this.GetControls().ForEach(o => o.IsSelected = o == this.selectedObject);

      // Bring the selected control to the front
      if (this.selectedObject != null)
      {
        // Removing and re-adding moves the control to the end of Children, which draws it above
        // its siblings.
        this.WorkspaceCanvas.Children.Remove(this.selectedObject);
        this.WorkspaceCanvas.Children.Add(this.selectedObject);
      }

      // The adorner redraws its selection decoration for the new control.
      this.dragEffectAdorner.RefreshSelection();
      // Model objects are reordered by their controls' positions in Children, so the saved order
      // follows the visual stacking just changed.
      var list = this.GetActiveTab().ModelObjects.OrderBy(GetIndexOfChildrenWorkspaceObjectControlByModelObject).ToList();
      this.GetActiveTab().ModelObjects = new ModelObjectCollection(this.GetActiveTab(), list);
      this.RaiseChanged();
    }

    /// <summary>
    /// Only a selected table has an active cell. Charts and empty selection give null.
    /// </summary>
    public Cell GetActiveCell()
    {
      if (this.GetSelectedTable() != null)
      {
        return this.GetSelectedTable().ActiveCell;
      }
      return null;
    }

    public WorkspaceTableControl GetSelectedTable()
    {
      return this.selectedObject as WorkspaceTableControl;
    }

    public void SelectTable(WorkspaceTableControl tableControl)
    {
      this.SelectControl(tableControl);
    }

    public WorkspaceChartControl GetSelectedChart()
    {
      return this.GetSelectedControl() as WorkspaceChartControl;
    }

    public void SelectChart(WorkspaceChartControl chartControl)
    {
      this.SelectControl(chartControl);
    }

    public List<WorkspaceTableControl> GetTables()
    {
      return this.WorkspaceCanvas.Children.OfType<WorkspaceTableControl>().ToList();
    }

    public List<WorkspaceChartControl> GetCharts()
    {
      return this.WorkspaceCanvas.Children.OfType<WorkspaceChartControl>().ToList();
    }

    /// <summary>
    /// Each call builds a new list, so ForEach over the result is unaffected by later changes to
    /// Children.
    /// </summary>
    public List<WorkspaceObjectControl> GetControls()
    {
      return this.WorkspaceCanvas.Children.OfType<WorkspaceObjectControl>().ToList();
    }

    /// <summary>
    /// Matches by model reference. More than one control for the same model makes SingleOrDefault
    /// throw.
    /// </summary>
    public WorkspaceTableControl FindTableControl(Table m)
    {
      return this.GetTables().SingleOrDefault(t => t.ModelTable == m);
    }

    public WorkspaceObjectControl FindControl(ModelObject o)
    {
      return this.GetControls().SingleOrDefault(v => v.ModelObject == o);
    }

    /// <summary>
    /// Clears every table, except that when unselectTransColumns is true a table is kept whose
    /// selected transformation has valid output.
    /// </summary>
    public void ClearTableContents(bool unselectTransColumns)
    {
      foreach(WorkspaceTableControl tableControl in this.GetTables())
      {
        bool isUnselectCells = true;
        if((unselectTransColumns) && (tableControl.SelectedTransformation != null))
        {
          if (tableControl.SelectedTransformation.IsOutputValid)
          {
            isUnselectCells = false;
          }
        }

        if (isUnselectCells)
        {
          tableControl.Clear();
        }
      }
    }

    /// <summary>
    /// Ends title editing on every control, discarding each call's result.
    /// </summary>
    public void ResetControlState()
    {
      GetControls().ForEach(o => HelperUtil.DoNothing(o.EndEditingTitle()));
    }

    /// <summary>
    /// Gives a name only when the direct parent is a TabContainer. Otherwise it returns null.
    /// </summary>
    public string GetParentName()
    {
      if(this.Parent is TabContainer)
      {
        return ((TabContainer)this.Parent).GetControlName();
      }
      return null;
    }

    public WorkspacePanel GetParentPanel()
    {
      return WpfUtil.FindParentByType<WorkspacePanel>(this);
    }

    public bool HasTables()
    {
      return GetTables().Any(t => t.TableExist());
    }

    public bool HasValidTables()
    {
      return GetTables().Any(t => t.OutputExist());
    }

    public void RefreshControls()
    {
      GetControls().ForEach(o => o.Clip());
    }

    public void ApplyControlLayout()
    {
      GetControls().ForEach(o => o.Unclip());
    }

    /// <summary>
    /// Attaches the hint adorner on first call, if there is an image or text to show. Later calls
    /// only update the dimming.
    /// </summary>
    public void ShowDropHint(ImageSource imageSource, string overlayText, bool dim)
    {
      if (this.emptyWorkspaceInfo == null)
      {
        // Only show the hint when there is an image or a text to show
        if (!(imageSource == null && string.IsNullOrEmpty(overlayText)))
        {
          this.LoadEmptyWorkspaceInfo(true);

          //使用自定义装饰器
          this.emptyWorkspaceInfo = new DropHintAdorner(this, imageSource, overlayText, dim);
          System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Add(this.emptyWorkspaceInfo);
        }
      }
      else
      {
        this.SetdimBackground(dim);
      }
    }

    /// <summary>
    /// Detaches the adorner and restores the placeholder if the canvas has no controls.
    /// </summary>
    public void HideDropHint()
    {
      if (this.emptyWorkspaceInfo != null)
      {
        System.Windows.Documents.AdornerLayer.GetAdornerLayer(this).Remove(this.emptyWorkspaceInfo);
        this.emptyWorkspaceInfo = null;
        this.LoadEmptyWorkspaceInfo(false);
      }
    }

    private void SetdimBackground(bool dim)
    {
      if (this.emptyWorkspaceInfo != null)
      {
        this.emptyWorkspaceInfo.SetBackgroundDim(dim);
      }
    }
    #endregion

    #region Drag/Drop support
    /// <summary>
    /// Shows a hint for a single dropped file, or for a start transformation. Multi-file drags show
    /// nothing.
    /// </summary>
    private void WorkspaceCanvas_DragEnter(object sender, DragEventArgs v)
    {
      if (v.Data.GetDataPresent(DataFormats.FileDrop))
      {
        var files = (string[])v.Data.GetData(DataFormats.FileDrop);
        if (files.Length == 1)
        {
          string name;
          ImageSource imageSource;
          ConversionHelper.GetOverlayInfo(files[0], out name, out imageSource);
          this.ShowDropHint(imageSource, name, true);
          v.Handled = true;
        }
      }
      else if (v.Data.GetDataPresent(typeof(TransformationBase)))
      {
        var transformation = ConversionHelper.As<TransformationBase>(v.Data);
        if(transformation == null || !ContractsUtil.IsStartTransformation(transformation))
        {
          return;
        }
        ShowDropHint(null, "startAction", true);
        v.Handled = true;
      }
    }

    /// <summary>
    /// A transformation drag only loses the dimming on leave. Its hint stays until the drop or a
    /// file hint replaces it.
    /// </summary>
    private void WorkspaceCanvas_DragLeave(object sender, DragEventArgs v)
    {
      if (v.Data.GetDataPresent(typeof(TransformationBase)))
      {
        SetdimBackground(false);
      }
      else
      {
        this.HideDropHint();
      }
      v.Handled = true;
    }

    /// <summary>
    /// Sets the allowed effect. Files must resolve to a directory or an importable file.
    /// Transformations, legend items and columns are accepted only over empty canvas.
    /// </summary>
    private void WorkspaceCanvas_DragOver(object sender, DragEventArgs v)
    {
      WorkspaceObjectControl objectControl = GetWorkspaceObjectAtPoint(v.GetPosition(this.WorkspaceCanvas));

      if (v.Data.GetDataPresent(DataFormats.FileDrop))
      {
        v.Effects = DragDropEffects.None;
        var files = (string[])v.Data.GetData(DataFormats.FileDrop);
        if (files.Length == 1)
        {
          string data = ShortcutHelper.ResolveShortcut(files[0]);
          if (FileSystemUtil.IsDirectoryPath(data) || ConversionHelper.IsImportableFile(data))
          {
            // Move is preferred when the source allows both Move and Copy.
            bool moveOK = (v.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move;
            bool copyOK = (v.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy;

            if (moveOK)
            {
              v.Effects = DragDropEffects.Move;
            }
            else if (copyOK)
            {
              v.Effects = DragDropEffects.Copy;
            }
          }
        }
      }
      else if (v.Data.GetDataPresent(typeof(TransformationBase)) && ConversionHelper.As<TransformationBase>(v.Data) != null && objectControl == null)
      {
        v.Effects = DragDropEffects.Move;
      }
      else if (v.Data.GetDataPresent(typeof(LegendItem)) && ConversionHelper.As<LegendItem>(v.Data) != null && objectControl == null)
      {
        v.Effects = DragDropEffects.Move;
      }
      else if (v.Data.GetDataPresent(typeof(List<Column>)) && ConversionHelper.As<List<Column>>(v.Data) != null && objectControl == null)
      {
        v.Effects = DragDropEffects.Move;
      }
      else
      {
        v.Effects = DragDropEffects.None;
      }

      v.Handled = true;
    }

    /// <summary>
    /// Handles a drop by kind: a file is reported to listeners with the canvas point, and the other
    /// kinds act through the controller.
    /// </summary>
    private void WorkspaceCanvas_Drop(object sender, DragEventArgs v)
    {
      this.HideDropHint();
      if (v.Data.GetDataPresent(DataFormats.FileDrop))
      {
        var files = (string[])v.Data.GetData(DataFormats.FileDrop);
        if (files.Length == 1)
        {
          string path = ShortcutHelper.ResolveShortcut(files[0]);
          // The path is resolved through shortcuts before listeners get it, together with the drop
          // point on the canvas.
          this.RaiseItemDropped(new FileDroppedArgs(path, v.GetPosition(this.WorkspaceCanvas)));
        }
        v.Handled = true;
      }
      else if (v.Data.GetDataPresent(typeof(TransformationBase)))
      {
        var transformation = ConversionHelper.As<TransformationBase>(v.Data);
        if (transformation != null)
        {
          //拖动开始转换
          if (ContractsUtil.IsStartTransformation(transformation))
          {
            // A start transformation creates a new table at the drop point.
            this.GetController().AddTableFromTransformation(transformation, new Point?(v.GetPosition(this.WorkspaceCanvas)), null, true, false, true);
          }
          else if (this.GetController().GetSelectedTransformation() != null)
          {
            // Other transformations either delete the selected transformation or, when none is
            // selected, create a sandbox table at the drop point.
            this.GetController().DeleteSelectedTransformation();
          }
          else
          {
            this.GetController().AddSandboxTableAt(transformation, new Point?(v.GetPosition(this.WorkspaceCanvas)));
          }
        }
        v.Handled = true;
      }
      else if (v.Data.GetDataPresent(typeof(LegendItem)))
      {
        var info = ConversionHelper.As<LegendItem>(v.Data);
        // A legend item dropped on the canvas removes its series or category from the selected
        // chart. Without a selected chart nothing happens.
        if (info != null && this.GetSelectedChart() != null)
        {
          if (info.Tag is Series)
          {
            Series series = (Series)info.Tag;
            this.GetController().RemoveSeries(series);
          }
          else if (info.Tag is Category)
          {
            this.GetSelectedChart().RemoveCategory();
          }
        }
        v.Handled = true;
      }
      else if (v.Data.GetDataPresent(typeof(List<Column>)))
      {
        var columns = ConversionHelper.As<List<Column>>(v.Data);
        if (columns != null)
        {
          // Dropped columns are removed by name through the controller.
          this.GetController().RemoveColumns(columns.Select(c => c.Name).ToList());
        }
        v.Handled = true;
      }
    }

    #endregion

    #region Other supporting features
    /// <summary>
    /// Calls CleanResources on every table except the given one. With null, every table is cleaned.
    /// </summary>
    public void DeselectOtherTables(WorkspaceTableControl table)
    {
      this.GetTables().Except(new WorkspaceTableControl[] { table }).ToList().ForEach(t => t.CleanResources());
    }

    public void DeselectAllTables()
    {
      this.GetTables().ForEach(t => t.SetNotSelect());
    }

    /// <summary>
    /// When visible, rearranges immediately. When hidden, re-arms the flag so the next visibility
    /// change queues a rearrange.
    /// </summary>
    public void OnBecomeVisible()
    {
      if (this.IsVisible)
      {
        this.dragEffectAdorner.Rearrange();
        return;
      }
      this.test = true;
    }

    /// <summary>
    /// Runs on every visibility change but queues Relocate only once per arming of the flag.
    /// </summary>
    private void WaittingOnInvokeForBundingBox()
    {
      if (this.IsVisible && this.test)
      {
        // Deferred through the dispatcher at Render priority rather than run inside the visibility
        // change itself.
        this.Dispatcher.BeginInvoke(new Action(Relocate), System.Windows.Threading.DispatcherPriority.Render);
        this.test = false;
      }
    }

    public void SelectTableWithLayout(WorkspaceTableControl table)
    {
      this.dragEffectAdorner.Rearrange(table, true);
    }

    /// <summary>
    /// Forces a synchronous layout pass first, so the adorner reads current sizes and positions.
    /// </summary>
    public void RefreshLayout()
    {
      this.UpdateLayout();
      this.dragEffectAdorner.Refresh();
    }

    public void AddShape(ChartObjectControl shape)
    {
      this.dragEffectAdorner.AddShape(shape);
    }

    public List<ChartObjectControl> GetShapes()
    {
      // Shapes are the Path children whose Tag holds a ChartObjectControl. A Path with any other
      // Tag contributes a null entry.
      return this.WorkspaceCanvas.Children.OfType<System.Windows.Shapes.Path>().Select(p => p.Tag as ChartObjectControl).ToList();
    }

    /// <summary>
    /// Sort key for SelectControl: the control's position in Children for a model object.
    /// </summary>
    private int GetIndexOfChildrenWorkspaceObjectControlByModelObject(ModelObject o)
    {
      return this.WorkspaceCanvas.Children.IndexOf(this.FindControl(o));
    }

    private void Relocate()
    {
      this.dragEffectAdorner.Rearrange();
    }

    private WorkspaceObjectControl GetWorkspaceObjectAtPoint(Point p)
    {
      // The hit test runs over the canvas and stops at the first visible hit, which is the topmost
      // element under the point; hitVisual is reset first, so a miss leaves it null.
      this.hitVisual = null;
      VisualTreeHelper.HitTest(this.WorkspaceCanvas, HitTestFilters.HitTestFilterVisibleOnly, this.HitTestCallback, new PointHitTestParameters(p));
      if (this.hitVisual != null)
      {
        return WpfUtil.FindParentByType<WorkspaceObjectControl>(this.hitVisual);
      }
      return null;
    }

    /// <summary>
    /// Stops after the first result, which is the topmost visible element under the point.
    /// </summary>
    private HitTestResultBehavior HitTestCallback(HitTestResult result)
    {
      this.hitVisual = result.VisualHit;
      return HitTestResultBehavior.Stop;
    }
    #endregion

    #region Events
    /// <summary>
    /// Subscriptions go through methods because the events themselves are private.
    /// </summary>
    public void AddSelectionChangingHandler(SelectionChangingHandler handler)
    {
      this.selectionChanging += handler;
    }

    public void RemoveSelectionChangingHandler(SelectionChangingHandler handler)
    {
      this.selectionChanging -= handler;
    }

    public void AddChangedHandler(EventHandler handler)
    {
      this.changed += handler;
    }

    public void RemoveChangedHandler(EventHandler handler)
    {
      this.changed -= handler;
    }

    public void AddRenamingHandler(RenamingHandler handler)
    {
      this.renaming += handler;
    }

    public void RemoveRenamingHandler(RenamingHandler handler)
    {
      this.renaming -= handler;
    }

    public void AddRenamedHandler(EventHandler handler)
    {
      this.renamed += handler;
    }

    public void RemoveRenamedHandler(EventHandler handler)
    {
      this.renamed -= handler;
    }

    public void AddItemDroppedHandler(ItemDroppedHandler handler)
    {
      this.itemDropped += handler;
    }

    public void RemoveItemDroppedHandler(ItemDroppedHandler handler)
    {
      this.itemDropped -= handler;
    }

    /// <summary>
    /// Each Raise method does nothing when there are no subscribers.
    /// </summary>
    private void RaiseSelectionChanging(SelectionChangingArgs e)
    {
      this.selectionChanging?.Invoke(this, e);
    }

    private void RaiseChanged()
    {
      this.changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Keeps the renaming control as sender, rather than this view, so listeners know which object
    /// is being renamed.
    /// </summary>
    private void RaiseRenaming(object sender, RenamingEventArgs e)
    {
      this.renaming?.Invoke(sender, e);
    }

    private void RaiseRenamed(object sender)
    {
      this.renamed?.Invoke(sender, EventArgs.Empty);
    }

    private void RaiseItemDropped(FileDroppedArgs e)
    {
      this.itemDropped?.Invoke(this, e);
    }
    #endregion
  }
}
