/*
 * Shows one group as a box with a title row and a canvas holding one ModelObjectControl per model
 * object, each placed at its zoomed model position offset by the connector margins. A left press
 * on an object captures the mouse and records the start points. Movement past a small threshold
 * turns into a drag that moves the control, writes the unzoomed position back to the model,
 * resizes the group, refreshes the connectors and indicators, and marks the project changed;
 * release clears that state. While a drag is in progress the canvas draws a dashed outline along
 * the margins. Selecting an object moves its control to the end of the canvas children and copies
 * that order into Group.ModelObjects. Mouse events on empty canvas space or on the border are
 * forwarded through the Workspace events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Morph.Controls.WorkArea;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;

namespace Morph.ModuleDiagram
{
    internal partial class GroupControl : UserControl
    {
        // Minimum size for object container
        private int DefaultWidth = 100;
        private int DefaultHeight = 70;

        /// <summary>
        /// _ptStartMove is the press point in this control's coordinates and _ptStartPos is the
        /// object's canvas position at that moment. Both are set only between a single left press
        /// on an object and its release, and MouseMove does nothing while _ptStartMove is null.
        /// </summary>
        private Point? _ptStartMove = null;
        private Point? _ptStartPos = null;

        /// <summary>
        /// This becomes Move only after a drag passes BigMouseMoveDelta, and canvas_Render draws
        /// the margin outline only in that state.
        /// </summary>
        private MouseOperation _mouseOperation = MouseOperation.None;
        /// <summary>
        /// The threshold is passed to DragHelper.IsBeyondDistance for both axes, so smaller jitter
        /// after a press does not start a move.
        /// </summary>
        private const int BigMouseMoveDelta = 3;

        /// <summary>
        /// This starts as the default preset and is replaced in SetZoomLevel. All zooming,
        /// unzooming and margin values in this class read it.
        /// </summary>
        private ZoomPreset _zoomPreset = ZoomPreset.GetDefault();

        private Group _group;
        private bool _isSelected;
        /// <summary>
        /// The SelectedObjectControl setter keeps this in sync, and it is null when no object in
        /// this group is selected.
        /// </summary>
        private ModelObjectControl _selectedObjectControl;

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupControl(Group group, ModuleDiagramControl moduleDiagram)
        {
            InitializeComponent();

            // Group is assigned after InitializeComponent because its setter writes tbName.Text
            // and reads the group's Name, so the group passed in must not be null.
            Group = group;
            ModuleDiagram = moduleDiagram;
        }

        /// <summary>
        /// Reference back to parent module diagram control
        /// </summary>
        public ModuleDiagramControl ModuleDiagram { get; private set; }

        /// <summary>
        /// Margin on left and right side of ModelObjectControl.
        /// </summary>
        private int HorizontalConnectorMargin { get { return _zoomPreset.GetConnectorWidth(); } }

        /// <summary>
        /// Margin on top and bottom of ModelObjectControl.
        /// </summary>
        private int VerticalConnectorMargin { get { return _zoomPreset.GetConnectorMargin(); } }

        /// <summary>
        /// Starting X coordinate for a ModelObjectControl.
        /// </summary>
        private int MinX { get { return HorizontalConnectorMargin; } }

        /// <summary>
        /// Starting Y coordinate for a ModelObjectControl.
        /// </summary>
        private int MinY { get { return VerticalConnectorMargin; } }

        /// <summary>
        /// Height of title row of group
        /// </summary>
        private int TitleHeight { get; set; }

        /// <summary>
        /// Initialize the group
        /// </summary>
        public void Initialize()
        {
            // add ModelObjectControls
            if (Group != null)
            {
                foreach (var obj in Group.ModelObjects)
                {
                    AddObjectControl(obj);
                }
            }

            // Sizing runs after all controls are added because CalculateFitSize measures the
            // extents of the controls already on the canvas.
            CalculateFitSize();

            foreach (var objControl in ModelObjectControls)
            {
                // Every object control gets the maximum z-index, so objects draw above canvas
                // children with lower values. Among the objects themselves, child order then
                // decides which one is on top.
                Panel.SetZIndex(objControl, int.MaxValue);
            }
        }

        /// <summary>
        /// Add a single ModelObjectControl based on the given ModelObject. Return the newly created control.
        /// </summary>
        /// <param name="obj"></param>
        public ModelObjectControl AddObjectControl(ModelObject obj)
        {
            var objContainer = new ModelObjectControl(obj, this);
            canvas.Children.Add(objContainer);

            objContainer.SetZoomLevel(ModuleDiagram.ZoomLevel);
            // The screen position is the zoomed model position shifted right and down by the
            // connector margins. objectControl_MouseMove reverses this when it writes a dragged
            // position back to the model.
            objContainer.Left = _zoomPreset.Zoom(obj.Left) + HorizontalConnectorMargin;
            objContainer.Top = _zoomPreset.Zoom(obj.Top) + VerticalConnectorMargin;
            double zoomedWidth = _zoomPreset.Zoom(obj.Width);
            double fitWidth = objContainer.GetFitWidth();
            // The width never drops below what the control reports it needs; for example, a zoomed
            // width of 80 against a fit width of 120 gives 120.
            objContainer.Width = zoomedWidth < fitWidth ? fitWidth : zoomedWidth;

            // These handlers are attached to each object, and all of them share the single drag
            // state held in this class.
            objContainer.MouseDown += objectControl_MouseDown;
            objContainer.MouseMove += objectControl_MouseMove;
            objContainer.MouseUp += objectControl_MouseUp;

            return objContainer;
        }

        /// <summary>
        /// Get the actual width of content, including the dependency indicators of this group.
        /// </summary>
        public double FullExtentWidth
        {
            get
            {
                // The extent is the larger of the rendered width and the right edge of the
                // furthest dependency indicator for this group. With no indicators maxX stays 0,
                // so ActualWidth wins. For example, ActualWidth 200 and an indicator at left 180
                // with width 40 gives 220.
                var indicatorControls = ModuleDiagram.DependencyIndicatorManager.GetIndicatorsForGroup(this);

                var maxX = 0d;
                if (CollectionHelper.IsNotNullOrEmpty(indicatorControls))
                {
                     maxX = indicatorControls.Max(d => Canvas.GetLeft(d.GetContainer()) + d.GetContainer().ActualWidth);
                }

                return ActualWidth < maxX ? maxX : ActualWidth;
            }
        }

        /// <summary>
        /// Get the actual height of content, including the dependency indicators of this group.
        /// </summary>
        public double FullExtentHeight
        {
            get
            {
                var indicatorControls = ModuleDiagram.DependencyIndicatorManager.GetIndicatorsForGroup(this);

                var maxY = 0d;
                if (CollectionHelper.IsNotNullOrEmpty(indicatorControls))
                {
                    // This works the same way as FullExtentWidth, using the bottom edges of the
                    // indicators against ActualHeight.
                    maxY = indicatorControls.Max(d => Canvas.GetTop(d.GetContainer()) + d.GetContainer().ActualHeight);
                }

                return ActualHeight < maxY ? maxY : ActualHeight;
            }
        }

        #region Event Handlers

        private void objectControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var objControl = (ModelObjectControl)sender;

            // Set module level selected control
            ModuleDiagram.SelectedObjectControl = objControl;

            if (e.ChangedButton == MouseButton.Left)
            {
                // A double click navigates to the object instead of starting a drag, so no capture
                // or start point is recorded.
                if (e.ClickCount == 2)
                {
                    ModuleDiagram.NavigateToModelObject(objControl.ModelObject);
                }
                else
                {
                    // Capturing the mouse keeps MouseMove and MouseUp arriving at this object
                    // control even when the pointer leaves it during a drag.
                    objControl.CaptureMouse();
                    // The press point is translated into this GroupControl's coordinates, the same
                    // space MouseMove uses, so the difference between the two is the drag offset.
                    _ptStartMove = objControl.TranslatePoint(e.GetPosition(objControl), this);
                    _ptStartPos = new Point(Canvas.GetLeft(objControl), Canvas.GetTop(objControl));

                    // Need to re-render grid
                    canvas.InvalidateVisual();
                }
            }
        }

        private void objectControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_ptStartMove == null) return;

            var objControl = (ModelObjectControl)sender;
            var ptMove = objControl.TranslatePoint(e.GetPosition(objControl), this);

            // Until the threshold is crossed, moves are swallowed, so a click with slight jitter
            // never shifts the object. Once crossed, the operation stays Move until release, and
            // the canvas redraws to show the margin outline.
            if (_mouseOperation != MouseOperation.Move)
            {
                if (DragHelper.IsBeyondDistance(_ptStartMove.Value, ptMove, BigMouseMoveDelta, BigMouseMoveDelta))
                {
                    _mouseOperation = MouseOperation.Move;
                    canvas.InvalidateVisual();
                }
                else
                {
                    return;
                }
            }

            // The pointer is clamped before the offset is computed, and the resulting position is
            // clamped again, so the object never goes left of or above the connector margins.
            if (ptMove.X < MinX) ptMove.X = MinX;
            if (ptMove.Y < MinY) ptMove.Y = MinY;

            // For example, a start position of 50, a press at 60 and the pointer now at 85 give x
            // = 50 + (85 - 60) = 75. The int casts make the object move in whole units.
            var x = (int)_ptStartPos.Value.X + ((int)ptMove.X - (int)_ptStartMove.Value.X);
            if (x < MinX) x = MinX;
            var y = (int)_ptStartPos.Value.Y + ((int)ptMove.Y - (int)_ptStartMove.Value.Y);
            if (y < MinY) y = MinY;

            // When the position is unchanged, all of the model, size, connector and changed-flag
            // updates below are skipped.
            if (objControl.Left == x && objControl.Top == y)
            {
                return;
            }

            Canvas.SetLeft(objControl, x);
            Canvas.SetTop(objControl, y);

            // The model stores unzoomed coordinates without the margin offset, which is the
            // inverse of the placement in AddObjectControl.
            objControl.ModelObject.Left = _zoomPreset.UnZoom(x - HorizontalConnectorMargin);
            objControl.ModelObject.Top = _zoomPreset.UnZoom(y - VerticalConnectorMargin);

            // Recalculate CanvasSize
            CalculateFitSize();

            // Recalculate dependency connector lines
            ModuleDiagram.ConnectorManager.UpdateConnectorLines();

            // Recalculate dependency indicator lines
            ModuleDiagram.DependencyIndicatorManager.UpdateIndicators();

            // Every move that actually changes the position marks the project as modified.
            WorkArea.Project.IsChanged = true;
        }

        private void objectControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var objControl = (ModelObjectControl)sender;
            // Mouse capture is released and the start points are cleared, so later moves without a
            // new press are ignored.
            objControl.ReleaseMouseCapture();
            _ptStartMove = null;
            _ptStartPos = null;

            canvas.InvalidateMeasure();

            // Resetting the operation makes the next render skip the dashed outline.
            _mouseOperation = MouseOperation.None;

            // Need to re-render grid
            canvas.InvalidateVisual();
        }

        private void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            // The outline is drawn only while a drag is in progress.
            if (_mouseOperation != MouseOperation.Move) return;

            var dc = e.Object;

            // A light gray pen draws dashes of 4 units with gaps of 4 units.
            var pen = new Pen(Brushes.LightGray, 1);
            pen.DashCap = PenLineCap.Square;
            pen.DashStyle = new DashStyle(new DoubleCollection { 4, 4 }, 0);

            // Subtracting 0.5 centers the 1-unit pen on a pixel, so the line renders on a single
            // pixel row instead of being spread over two.
            var x1 = HorizontalConnectorMargin - 0.5;
            var y1 = VerticalConnectorMargin - 0.5;
            var x2 = canvas.ActualWidth - HorizontalConnectorMargin - 0.5;
            // The bottom edge uses the full canvas height, without a margin inset, shifted up by
            // the same half unit.
            var y2 = canvas.ActualHeight - 0.5;

            // Left margin
            dc.DrawLine(pen, new Point(x1, y1), new Point(x1, y2));

            // Top margin
            dc.DrawLine(pen, new Point(x1, y1), new Point(x2, y1));

            // Right margin
            dc.DrawLine(pen, new Point(x2, y1), new Point(x2, y2));

            // Bottom margin
            dc.DrawLine(pen, new Point(x1, y2), new Point(x2, y2));
        }

        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    // A double click on the group canvas navigates to the whole group.
                    ModuleDiagram.NavigateToGroup(Group);
                }
                else
                {
                    // Presses on object controls bubble up to the canvas, so the DirectlyOver
                    // check limits clearing the selection and forwarding the event to presses on
                    // empty space.
                    if (Mouse.DirectlyOver == canvas) // only when not clicked on an object control
                    {
                        SelectedObjectControl = null;
                        OnWorkspaceMouseDown(e);
                    }
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                // A right press marks this group as the module diagram's selected group.
                ModuleDiagram.SelectedGroupControl = this;
            }
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.DirectlyOver == canvas) // only when not clicked on an object control
            {
                OnWorkspaceMouseMove(e);
            }
        }

        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.DirectlyOver == canvas) // only when not clicked on an object control
            {
                OnWorkspaceMouseUp(e);
            }
        }

        private void bdr_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the border are forwarded without the DirectlyOver check used for the
            // canvas.
            OnWorkspaceMouseDown(e);
        }

        private void bdr_MouseMove(object sender, MouseEventArgs e)
        {
            OnWorkspaceMouseMove(e);
        }

        private void bdr_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OnWorkspaceMouseUp(e);
        }


        #region ContextMenu

        private void cmnuGroup_Opened(object sender, RoutedEventArgs e)
        {
            // The remove item is looked up by name in the menu's logical tree and is enabled only
            // when CanRemove holds.
            var mnuDel = (MenuItem)LogicalTreeHelper.FindLogicalNode((ContextMenu)sender, "mnuRemove");
            WpfUtil.EnableControls(CanRemove, mnuDel);
        }

        private void mnuGoTo_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.NavigateToGroup(Group);
        }

        private void mnuRename_Click(object sender, RoutedEventArgs e)
        {
            Rename();
        }

        private void mnuRemove_Click(object sender, RoutedEventArgs e)
        {
            Remove();
        }

        private bool CanRemove
        {
            // A module must keep at least one group, so removal needs more than one.
            get { return ModuleDiagram.Module.Groups.Count > 1; }
        }

        #endregion ContextMenu

        #endregion Event Handlers

        #region Methods

        private void Remove()
        {
            // This repeats the context menu check, so Remove does nothing on the last group even
            // if it is reached another way.
            if (!CanRemove)
                return;

            // Side bar updates are suspended while this group becomes the selected group. The
            // removal below acts on the selected tab, so the group must be selected first.
            WorkArea.SideBar.SuspendUpdates(true);

            // Select this Group
            WorkArea.SelectedGroup = Group;

            WorkArea.SideBar.SuspendUpdates(false);

            // Remove the selected group (this one) and its tab
            WorkArea.TabControl.RemoveSelectedTab();

            // Refresh the module diagram
            ModuleDiagram.Refresh();
        }

        private void Rename()
        {
            try
            {
                // oldName is kept for the log entry and the undo record.
                var oldName = Group.Name;
                var newName = oldName;

                var isRenamed = InputDialog.ShowDialog(ref newName, "Enter a new name for the Group:",
                    0, true, false, null, null, Window.GetWindow(this));
                
                // A cancelled dialog or an unchanged name returns before anything is renamed, so
                // no undo entry is pushed.
                if (!isRenamed || (newName == Group.Name)) return;

                WorkArea.RenameGroup(Group, newName);
                
                Loggers.Ui.Debug("Renamed group {oldGroupName} to {newGroupName} in module {moduleName}", oldName, newName, WorkArea.Module.DisplayName);
                
                // Add undo/redo action
                UndoService.Push(new GroupRenamedChange(Group, oldName, newName));

                ModuleDiagram.Refresh();
            }
            catch (Exception ex)
            {
                // Any failure during the rename is logged and shown to the user instead of being
                // propagated.
                Loggers.Ui.Error(ex, "Rename");
                MessageDisplay.ShowError(ex.Message, this);
            }
        }

        public ModelObjectControl FindObjectControl(ModelObject obj)
        {
            // This is a linear search over the canvas children using the == comparison, and it
            // returns null when no control shows obj.
            foreach (var item in ModelObjectControls)
            {
                if (item.ModelObject == obj)
                    return item;
            }
            return null;
        }

        #endregion Methods

        #region Properties

        public System.Collections.Generic.IEnumerable<ModelObjectControl> ModelObjectControls
        {
            // The sequence is computed from the canvas children on each call, so its order follows
            // the child order that SelectedObjectControl rearranges.
            get { return canvas.Children.OfType<ModelObjectControl>(); }
        }

        public void CaptureMouseOnCanvas()
        {
            canvas.CaptureMouse();
        }

        public void ReleaseMouseCaptureOnCanvas()
        {
            canvas.ReleaseMouseCapture();
        }

        public WorkAreaControl WorkArea
        {
            get { return ModuleDiagram.WorkArea; }
        }

        public double Left
        {
            // Left and Top read and write the Canvas attached properties, so they only affect
            // layout while this control is hosted in a Canvas.
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public double Top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        public double Bottom
        {
            // Bottom uses Height, the value set by CalculateFitSize, not the rendered
            // ActualHeight.
            get { return Top + Height; }
        }

        #endregion Properties

        /// <summary>
        /// Adjust the size of the Group to fit its contents.
        /// </summary>
        private void CalculateFitSize()
        {
            // The size starts at the default minimum and grows to cover each control's right edge
            // and each control's bottom edge plus the title row. For example, a control at left
            // 200 with width 150 gives width 350, so Width becomes 350 + margin + 3.
            double width = DefaultWidth;
            double height = DefaultHeight;

            foreach (var objControl in ModelObjectControls)
            {
                var left = objControl.Left;
                var top = objControl.Top;

                if (width < left + objControl.Width) width = left + objControl.Width;
                if (height < top + objControl.Height + TitleHeight) height = top + objControl.Height + TitleHeight;
            }

            Width = width + HorizontalConnectorMargin + 3;    // 3 = the width of the right border
            Height = height;

            // Make sure group size is correctly saved
            Group.Width = Width;
            Group.Height = Height;
        }

        public void SetZoomLevel(ZoomLevel zoomLevel)
        {
            // The preset is replaced first, because every size set below and the object controls'
            // zoom depend on it.
            _zoomPreset = ZoomPreset.GetZoomPreset(zoomLevel);

            // Adjust text size
            tbName.FontSize = _zoomPreset.GetRelationFontSize();
            // TitleHeight feeds CalculateFitSize. rowTitle gets the relation height minus the
            // selected strip, so the two rows together equal TitleHeight.
            TitleHeight = _zoomPreset.GetRelationHeight();
            rowSelected.Height = new GridLength(_zoomPreset.GetRelationSelectedHeight());
            rowTitle.Height = new GridLength(_zoomPreset.GetRelationHeight() - _zoomPreset.GetRelationSelectedHeight());

            // Object controls receive the new zoom level here but keep their current Left and Top.
            foreach (var objControl in ModelObjectControls)
            {
                objControl.SetZoomLevel(zoomLevel);
            }
        }

        public Group Group
        {
            get { return _group; }
            set
            {
                _group = value;
                tbName.Text = _group.Name;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Selection state is shown by making the bdrSelected border visible or hidden.
                WpfUtil.SetVisibility(_isSelected, bdrSelected);
            }
        }

        /// <summary>
        /// Set the given <see cref="ModelObjectControl"/> to "Selected" state, and deselect all others.
        /// Also sets the z-order, so the selected one always has the highest z-order.
        /// </summary>
        public ModelObjectControl SelectedObjectControl
        {
            get { return _selectedObjectControl; }
            set
            {
                // Assigning null deselects every object in this group but skips the reordering
                // below.
                _selectedObjectControl = value;
                foreach (var item in ModelObjectControls)
                {
                    item.IsSelected = item == _selectedObjectControl;
                }

                if (_selectedObjectControl != null)
                {
                    // Removing and re-adding the control moves it to the end of the children.
                    // Since all objects share the same z-index, this draws it above its siblings.
                    canvas.Children.Remove(_selectedObjectControl);
                    canvas.Children.Add(_selectedObjectControl);
                    _selectedObjectControl.BringIntoView();
                    _selectedObjectControl.Focus();

                    // Handle the selection and (de)highlighting of the connectors
                    ModuleDiagram.ConnectorManager.DeselectConnector();
                    // Selecting an object clears any connector or indicator selection in the
                    // module diagram.
                    ModuleDiagram.DependencyIndicatorManager.DeSelectIndicator();

                    // Update the order of ModelObjects in the Group
                    var modObjects = Group.ModelObjects.OrderBy(obj => canvas.Children.IndexOf(FindObjectControl(obj)));
                    Group.ModelObjects = new ModelObjectCollection(Group, modObjects);
                }

                // update is relevant on this Group, even if the selection has moved to different Group.
                WorkArea.SideBar.UpdateOnObjectSelectionChanged();
            }
        }

        #region Events

        public event MouseButtonEventHandler WorkspaceMouseDown;
        public event MouseEventHandler WorkspaceMouseMove;
        public event MouseButtonEventHandler WorkspaceMouseUp;

        public event ObjectRenamingEventHandler Renaming;
        public event EventHandler Renamed;

        public event CancelObjectEventHandler SelectionChanging;
        public event EventHandler SelectionChanged;

        protected virtual void OnWorkspaceMouseDown(MouseButtonEventArgs e)
        {
            // The Workspace events let the owner react to mouse activity on empty group space or
            // on the border.
            WorkspaceMouseDown?.Invoke(this, e);
        }

        protected virtual void OnWorkspaceMouseMove(MouseEventArgs e)
        {
            WorkspaceMouseMove?.Invoke(this, e);
        }

        protected virtual void OnWorkspaceMouseUp(MouseButtonEventArgs e)
        {
            WorkspaceMouseUp?.Invoke(this, e);
        }

        protected virtual void OnRenaming(ValueChangingEventArgs e)
        {
            Renaming?.Invoke(this, e);
        }

        protected virtual void OnRenamed()
        {
            Renamed?.Invoke(this, EventArgs.Empty);
        }
    
        protected virtual void OnSelectionChanging(CancelObjectEventArgs e)
        {
            SelectionChanging?.Invoke(this, e);
        }

        protected virtual void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Events
    }
}
