/*
 * A WPF user control that shows one group of a module diagram as a canvas holding one
 * ModelObjectView per model object of the group. BuildView adds those views and Refit sizes the
 * control around them, while the grid metrics from ApplyGridSettings convert model values to
 * pixels and supply the header offsets. A left press on a child view starts a drag: MouseDown
 * records the press point and the child's start position, MouseMove moves the child once the
 * pointer passes a small threshold and writes the new position back to the model, and MouseUp
 * clears that state. Presses on the background or border are passed on through the control's own
 * MouseDown, Move and MouseUp events, and selecting a child reorders both the canvas and the
 * group's model object list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for GroupView.xaml
    /// </summary>
    internal sealed partial class GroupView : UserControl
    {
        /// <summary>
        /// Owning diagram view, set by the constructor; every call to the controller, surface,
        /// editor or module goes through it, so it must be set before BuildView or Add run.
        /// </summary>
        private ModuleDiagramView _objectDesignPane;
        /// <summary>
        /// Press point in this control's coordinates; it is non-null only between a left press on a
        /// child and the following release, and MouseMove ignores input while it is null.
        /// </summary>
        private Point? _mouseDownPoint;
        /// <summary>
        /// Canvas position of the pressed child at press time; MouseMove adds the pointer offset to
        /// this start position rather than to the current one, so rounding does not build up over
        /// many moves.
        /// </summary>
        private Point? _originalPoint;
        /// <summary>
        /// Stays None until the pointer passes the drag threshold, then Move until release; the
        /// dashed frame is drawn only in Move.
        /// </summary>
        private DragMode _dragMode;
        /// <summary>
        /// Starts as default metrics and is replaced in ApplyGridSettings; GetInt turns model
        /// values into pixels and GetRealValue turns pixels back into model values.
        /// </summary>
        private GridMetrics _textFormat = GridMetrics.Default();
        /// <summary>
        /// Minimum width and height that Refit starts from, so an empty group is still 70 high and
        /// 100 plus the header left offset plus 3 wide.
        /// </summary>
        private int _objectDiagramX = 100;
        private int _objectDiagramY = 70;
        /// <summary>
        /// Header height added below each child in Refit; it stays zero until ApplyGridSettings
        /// sets it.
        /// </summary>
        private int _headerHeightY;

        public GroupView(Group s, ModuleDiagramView objectDesignPane)
        {
            // InitializeComponent must run first because the ModelObject setter writes to
            // HeaderText, and that setter also reads the name of the group passed in.
            InitializeComponent();
            ModelObject = s;
            RootView(objectDesignPane);
        }

        public ModuleDiagramView RootView()
        {
            return _objectDesignPane;
        }

        private void RootView(ModuleDiagramView s)
        {
            _objectDesignPane = s;
        }

        private int HeaderLeft()
        {
            return _textFormat.HeaderX();
        }

        private int HeaderTop()
        {
            return _textFormat.HeaderY();
        }

        private int HeaderWidth()
        {
            return HeaderLeft();
        }

        /// <summary>
        /// Returns the header top offset; MouseMove uses it as the smallest Y a dragged child may
        /// take.
        /// </summary>
        private int HeaderHeight()
        {
            return HeaderTop();
        }

        private int HeaderOffsetHeight()
        {
            return _headerHeightY;
        }
        /// <summary>
        /// Adds a view for each model object of the group and fits the size to them.
        /// </summary>
        public void BuildView()
        {
            if (ModelObject != null)
            {
                foreach (var modelObject in ModelObject.ModelObjects)
                {
                    Add(modelObject);
                }
            }

            // Refit has to run after all children are added, because it derives the control size
            // from their positions and sizes.
            Refit();
            foreach (var p in StickyNotes())
            {
                // Every child gets the same maximum z-index, so children draw above other canvas
                // content and keep their child order among themselves.
                Panel.SetZIndex(p, int.MaxValue);
            }
        }

        /// <summary>
        /// Adds a view for the model object to the canvas.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public ModelObjectView Add(ModelObject s)
        {
            var obj = new ModelObjectView(s, this);
            GroupCanvas.Children.Add(obj);
            obj.ApplyGridSettings(RootView().GetGridSettings());

            // Model positions are scaled by the metrics and then shifted by the header offsets, so
            // model position 0,0 sits at the header corner; MouseMove subtracts the same offsets
            // when it writes a position back.
            obj.Left = _textFormat.GetInt(s.Left) + HeaderLeft();
            obj.Top = _textFormat.GetInt(s.Top) + HeaderTop();
            var width = _textFormat.GetInt(s.Width);
            var minWidthObjectName = obj.MinWidthObjectName();
            // The width is never less than what the object's name needs: a model width of 40
            // pixels with a name needing 60 gives 60. The model's own width is left unchanged
            // here.
            obj.Width = width < minWidthObjectName
                ? minWidthObjectName
                : width;
            obj.MouseDown += obj_MouseDown;
            obj.MouseMove += obj_MouseMove;
            obj.MouseUp += obj_MouseUp;


            return obj;
        }

        public double ContentWidth()
        {
            // Returns the furthest right edge of the arrows the controller lists for this group,
            // or ActualWidth if that is larger. With ActualWidth 300 and an arrow at left 250 that
            // is 80 wide, the result is 330. Without arrows it returns ActualWidth.
            var list = RootView().GetController().Arrows(this);
            double max = 0;
            if (CollectionChecks.IsNotEmpty(list))
            {
                max = list.Max(z => Canvas.GetLeft(z.RedesignedArrow()) + z.RedesignedArrow().ActualWidth);
            }
            return ActualWidth < max ? max : ActualWidth;
        }

        public double ContentHeight()
        {
            // Same rule as ContentWidth, using the arrows' bottom edges and ActualHeight.
            var list = RootView().GetController().Arrows(this);
            double max = 0;
            if (CollectionChecks.IsNotEmpty(list))
            {
                max = list.Max(z => Canvas.GetTop(z.RedesignedArrow()) + z.RedesignedArrow().ActualHeight);
            }
            return ActualHeight < max ? max : ActualHeight;
        }

        private void obj_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var stickyNote = (ModelObjectView) sender;
            // Any button selects the pressed child; only the left button goes further.
            RootView().SelectModelObjectItem(stickyNote);
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    RootView().ShowModelObject(stickyNote.ModelObject);
                }
                else
                {
                    // Capturing the mouse keeps MouseMove and MouseUp arriving at this child even
                    // when the pointer leaves it during a drag.
                    stickyNote.CaptureMouse();
                    // The press point and later move points are both translated into this
                    // control's coordinates, so their difference does not change as the child
                    // moves under the pointer.
                    _mouseDownPoint = stickyNote.TranslatePoint(e.GetPosition(stickyNote), this);
                    _originalPoint = new Point(Canvas.GetLeft(stickyNote), Canvas.GetTop(stickyNote));
                    GroupCanvas.InvalidateVisual();
                }
            }
        }

        private void obj_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_mouseDownPoint.HasValue)
            {
                return;
            }

            var stickyNote = (ModelObjectView)sender;
            var x = stickyNote.TranslatePoint(e.GetPosition(stickyNote), this);

            if (_dragMode != DragMode.Move)
            {
                // Moves stay ignored until the pointer has gone past the 3 by 3 drag distance from
                // the press point, so a plain click does not shift the object.
                if (!ControlFinder.IsDragDistanceExceeded(_mouseDownPoint.Value, x, 3d, 3d))
                {
                    return;
                }

                _dragMode = DragMode.Move;
                GroupCanvas.InvalidateVisual();
            }

            //--------------------------------------------
            //X.
            //--------------------------------------------
            if (x.X < HeaderLeft())
            {
                // The pointer is clamped before the offset is taken, so moving it into the header
                // area does not carry the object past the header edge.
                x.X = HeaderLeft();
            }
            //--------------------------------------------
            //Y.
            //--------------------------------------------
            if (x.Y < HeaderHeight())
            {
                x.Y = HeaderHeight();
            }
            //--------------------------------------------
            //Temp X and Y.
            //--------------------------------------------
            var tempPosX = (int)x.X - (int)_mouseDownPoint.Value.X;
            var tempPosY = (int)x.Y - (int)_mouseDownPoint.Value.Y;
            //--------------------------------------------
            //New X.
            //--------------------------------------------
            var myTopPos = (int)_originalPoint.Value.X + tempPosX;
            // myTopPos is the new X and myLeftPos the new Y; each is the start position plus the
            // pointer offset, floored at the header offset. Example: start X 120, pressed at X
            // 130, pointer now at 160 gives 150.
            if (myTopPos < HeaderLeft())
            {
                myTopPos = HeaderLeft();
            }
            //--------------------------------------------
            //New Y.
            //--------------------------------------------
            var myLeftPos = (int)_originalPoint.Value.Y + tempPosY;
            if (myLeftPos < HeaderHeight())
            {
                myLeftPos = HeaderHeight();
            }
            //--------------------------------------------
            //If X and Y didn't change.
            //--------------------------------------------
            if (stickyNote.Left == myTopPos && stickyNote.Top == myLeftPos)
            {
                // When the position is unchanged, the method returns before the refit, the
                // connector update and the changed flag, so small pointer moves that round to the
                // same pixel do no work.
                return;
            }
            Canvas.SetLeft(stickyNote, myTopPos);
            Canvas.SetTop(stickyNote, myLeftPos);

            // Reverses the mapping in Add: the header offsets are removed and the pixels are
            // converted back to model units before they are stored.
            stickyNote.ModelObject.Left = _textFormat.GetRealValue(myTopPos - HeaderLeft());
            stickyNote.ModelObject.Top = _textFormat.GetRealValue(myLeftPos - HeaderTop());

            // The group is refitted first so that it grows with the moved object; then the surface
            // extent and the connectors are updated, and the active document is flagged as
            // changed.
            Refit();

            RootView().GetSurface().UpdateExtent();
            RootView().GetController().UpdateConnectors();
            Editor().ActiveContent().IsChanged = true;
        }

        private void Refit()
        {
            // Width becomes the largest child right edge and height the largest child bottom plus
            // the header offset height, each at least the minimum. Example: one child at Left 20,
            // 150 wide, Top 30, 50 high, with header offset 25, gives width 170 and height 105.
            // The width then gets the header left offset plus 3 added.
            double width = _objectDiagramX;
            double height = _objectDiagramY;
            foreach (var stickyNote in StickyNotes())
            {
                var x = stickyNote.Left;
                var y = stickyNote.Top;

                if (width < x + stickyNote.Width)
                {
                    width = x + stickyNote.Width;
                }
                if (height < y + stickyNote.Height + HeaderOffsetHeight())
                {
                    height = y + stickyNote.Height + HeaderOffsetHeight();
                }
            }

            //X and Y.
            Width = width + HeaderLeft() + 3;
            Height = height;

            // The fitted size is also written to the group model.
            ModelObject.Width = Width;
            ModelObject.Height = Height;
        }

        private void obj_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ((ModelObjectView)sender).ReleaseMouseCapture();
            // Clearing both points makes the next MouseMove return at once until a new press;
            // resetting the drag mode and invalidating removes the dashed frame.
            _mouseDownPoint = null;
            _originalPoint = null;
            GroupCanvas.InvalidateMeasure();
            _dragMode = DragMode.None;
            GroupCanvas.InvalidateVisual();
        }

        //* Draws a dashed frame around the group's area while an object is dragged.
        private void GroupCanvas_OnDraw(object sender, ObjectEventArgs<DrawingContext> e)
        {
            // The frame is drawn only while a child is actually being dragged, not just pressed.
            if (_dragMode != DragMode.Move)
            {
                return;
            }

            var drawingContext = e.Object;
            var pen = new Pen(Brushes.LightGray, 1)
            {
                DashCap = PenLineCap.Square,
                DashStyle = new DashStyle(new DoubleCollection { 4, 4 }, 0)
            };
            // Half-pixel offsets put the 1-pixel line on pixel centres so it draws sharp; the
            // right edge is inset by the same header left offset as the left edge.
            var left = HeaderLeft() - 0.5;
            var top = HeaderTop() - 0.5;
            var right = GroupCanvas.ActualWidth - HeaderLeft() - 0.5;
            var bottom = GroupCanvas.ActualHeight - 0.5;
            drawingContext.DrawLine(pen, new Point(left, top), new Point(left, bottom));
            drawingContext.DrawLine(pen, new Point(left, top), new Point(right, top));
            drawingContext.DrawLine(pen, new Point(right, top), new Point(right, bottom));
            drawingContext.DrawLine(pen, new Point(left, bottom), new Point(right, bottom));
        }

        private void GroupCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    // A double click opens the group. A single press is handled only when it lands
                    // on the canvas background itself, since presses on child views bubble up to
                    // this handler too.
                    RootView().ShowGroup(ModelObject);
                }
                else if (Mouse.DirectlyOver == GroupCanvas)
                {
                    // Passing null clears every child's selection before the press is forwarded to
                    // subscribers.
                    Selected(null);
                    RaiseMouseDown(e);
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right press marks this group as the selected group in the diagram.
                RootView().SetSelectedGroupItem(this);
            }
        }

        private void GroupCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // The DirectlyOver check keeps moves bubbling up from child views from being forwarded
            // as background moves.
            if (Mouse.DirectlyOver == GroupCanvas)
            {
                RaiseMouseMove(e);
            }
        }

        private void GroupCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.DirectlyOver == GroupCanvas)
            {
                RaiseMouseUp(e);
            }
        }

        private void Border_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Border events are forwarded with no DirectlyOver check.
            RaiseMouseDown(e);
        }

        private void Border_OnMouseMove(object sender, MouseEventArgs e)
        {
            RaiseMouseMove(e);
        }

        private void Border_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            RaiseMouseUp(e);
        }

        //* Sets the enabled state in the context menu.
        private void MenuItem_GroupView_Opened(object sender, RoutedEventArgs e)
        {
            // The delete item is looked up by name in the menu's logical tree and enabled only
            // when CanDelete allows it.
            var menuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)sender, "MenuItem_Delete");
            WpfUtil.EnableControls(CanDelete(), menuItem);
        }

        private void MenuItem_Edit_OnClick(object sender, RoutedEventArgs e)
        {
            RootView().ShowGroup(ModelObject);
        }

        private void MenuItem_Rename_OnClick(object sender, RoutedEventArgs e)
        {
            ShowInputDialog();
        }

        private void MenuItem_Delete_OnClick(object sender, RoutedEventArgs e)
        {
            DeleteGroup();
        }

        //* A group can only be deleted while the module has more than one.
        private bool CanDelete()
        {
            // A group can be deleted only while the module has more than one group.
            return RootView().GetModule().Groups.Count > 1;
        }

        private void DeleteGroup()
        {
            if (!CanDelete())
            {
                return;
            }
            // Change tracking is suspended only around the delete call; the model tree and the
            // diagram are refreshed after it resumes.
            Editor().ChangeTracker.SetSuspended(true);
            Editor().DeleteGroup(ModelObject);
            Editor().ChangeTracker.SetSuspended(false);

            Editor().ModelTree().Refresh();
            RootView().RefreshDiagram();
        }
        //* Dialog for changing the group's name.
        private void ShowInputDialog()
        {
            try
            {
                var oldName = ModelObject.Name;
                var name = oldName;

                // The dialog edits name in place and returns true when confirmed; the rename, log
                // entry, rename event and refresh happen only if the confirmed name differs from
                // the current one.
                if (InputDialog.ShowInputBoxEx(ref name, "Enter new name for Group", 0, true, false, null,
                                               null, Window.GetWindow(this)))
                {
                    if (name != ModelObject.Name)
                    {
                        Editor().RenameGroup(ModelObject, name);
                        ErrorLogger.LogRename(oldName, name, Editor().ActiveDocument().DisplayName);
                        EventBus.Publish(new RenameArgs(ModelObject, oldName, name));
                        RootView().RefreshDiagram();
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception from the dialog or the rename is logged and shown to the user
                // instead of being rethrown.
                ErrorLogger.LogError(x, null);
                MessageDialogs.DisplayErrorMessageBox(x.Message, this);
            }
        }

        /// <summary>
        /// Returns the view of the given model object.
        /// </summary>
        /// <param name="modelObject"></param>
        /// <returns></returns>
        public ModelObjectView GetStickyNote(ModelObject modelObject)
        {
            // Returns null when no child view belongs to the given model object.
            return (from control in StickyNotes()
                    where control.ModelObject == modelObject
                    select control).FirstOrDefault();
        }

        /// <summary>
        /// Returns all model object views on the canvas.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ModelObjectView> StickyNotes()
        {
            // Only ModelObjectView children count; any other canvas content is skipped.
            return GroupCanvas.Children.OfType<ModelObjectView>();
        }

        public void Capture()
        {
            GroupCanvas.CaptureMouse();
        }

        public void Release()
        {
            GroupCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Returns the editor of the diagram view.
        /// </summary>
        /// <returns></returns>
        public ProjectModel Editor()
        {
            return RootView().GetEditor();
        }

        public double Left
        {
            // Left and Top are the attached Canvas properties of this control, which hold its
            // position on the parent canvas.
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }
        public double Top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        public double Bottom()
        {
            // Uses Height, which Refit sets.
            return Top + Height;
        }

        
        public void ApplyGridSettings(GridSettings settings)
        {
            // The metrics are replaced, then the header font, header height and row heights follow
            // them. With a header height of 30 and a title height of 20, the top row gets 10 and
            // the bottom row 20. Children receive the same settings, but their positions are not
            // recomputed here.
            _textFormat = GridMetrics.Create(settings);
            HeaderText.FontSize = _textFormat.FontSize();
            _headerHeightY = _textFormat.HeaderHeight();
            //* X and Y.
            BottomRow.Height = new GridLength(_textFormat.TitleHeight());
            TopRow.Height = new GridLength(_textFormat.HeaderHeight() - _textFormat.TitleHeight());

            foreach (var stickyNote in StickyNotes())
            {
                stickyNote.ApplyGridSettings(settings);
            }
        }


        /// <summary>
        /// This Group.
        /// </summary>
        public Morph.CSContracts.Group ModelObject
        {
            get { return _group; }
            set
            {
                _group = value;
                // Setting the group also updates the header text from its name.
                HeaderText.Text = _group.Name;
            }
        }

        private bool _isSelected;
        private Group _group;
        private ModelObjectView _stickyNoteSelected;


        /// <summary>
        /// Shows the selection border of the control.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // The RedLineBox is shown or hidden to match the flag.
                WpfUtil.SetVisibility(_isSelected, RedLineBox);
            }
        }


        /// <summary>
        /// Returns the selected model object view.
        /// </summary>
        /// <returns></returns>
        public ModelObjectView Selected()
        {
            return _stickyNoteSelected;
        }

        /// <summary>
        /// Selects the given view; when set, brings it to the front, into view and focus.
        /// </summary>
        /// <param name="s"></param>
        public void Selected(ModelObjectView s)
        {
            // Each child's IsSelected is set from this view; passing null deselects all of them.
            _stickyNoteSelected = s;
            foreach (var stickyNote in StickyNotes())
            {
                stickyNote.IsSelected = stickyNote == _stickyNoteSelected;
            }

            if (_stickyNoteSelected != null)
            {
                // Removing and re-adding the view moves it to the end of Children, so it draws
                // over the other children that share its z-index.
                GroupCanvas.Children.Remove(_stickyNoteSelected);
                GroupCanvas.Children.Add(_stickyNoteSelected);
                _stickyNoteSelected.BringIntoView();
                _stickyNoteSelected.Focus();
                RootView().GetSurface().ToolBarSaveEnable();
                RootView().GetController().ControlLayerHandlerEnable();
                // The group's model object list is rebuilt in canvas order, so the selected object
                // ends up last. Example: children A, B, C with A selected become B, C, A on the
                // canvas and in the model.
                var modelObjectsInCorrectOrder =
                    from modelObject in ModelObject.ModelObjects
                    orderby GroupCanvas.Children.IndexOf(GetStickyNote(modelObject))
                    select modelObject;
                ModelObject.ModelObjects =
                    new ModelObjectCollection(ModelObject, modelObjectsInCorrectOrder);
            }
            // The change tracker is notified of every selection change, including clearing it.
            Editor().ChangeTracker.NotifySelectionChanged();
        }

        /// <summary>
        /// The new keyword hides the inherited MouseDown and MouseUp events, so subscribers that go
        /// through GroupView get only the presses this control forwards.
        /// </summary>
        public new event MouseButtonEventHandler MouseDown;

        public event MouseEventHandler Move;

        public new event MouseButtonEventHandler MouseUp;

        public event ContentChangedHandler Header;

        public event EventHandler SingleClick;

        public event CancelObjectEventHandler EditSelected;

        public event EventHandler DeleteSelected;

        protected void RaiseMouseDown(MouseButtonEventArgs e)
        {
            // Each Raise method does nothing when no handler is attached.
            if (MouseDown != null)
                MouseDown(this, e);
        }

        protected void RaiseMouseMove(MouseEventArgs e)
        {
            if (Move != null)
                Move(this, e);
        }

        protected void RaiseMouseUp(MouseButtonEventArgs e)
        {
            if (MouseUp != null)
                MouseUp(this, e);
        }

        protected void RaiseHeader(ChangeEventArgs e)
        {
            // The handler is copied to a local before the null check, so it cannot become null
            // between the check and the call.
            var x = Header;
            if (x != null)
                x(this, e);
        }

        protected void OnClick()
        {
            if (SingleClick != null)
                SingleClick(this, EventArgs.Empty);
        }

        protected void RaiseEditSelected(CancelObjectEventArgs e)
        {
            if (EditSelected != null)
                EditSelected(this, e);
        }

        protected void RaiseDeleteSelected()
        {
            if (DeleteSelected != null)
                DeleteSelected(this, EventArgs.Empty);
        }
    }
}
