/*
 * Lays out a module's groups on a canvas as draggable group controls, keeps group and object
 * selection in step with the work area, and marks the table dependencies of the selected object.
 * It also passes commands, file drops, zoom and dependency-mode settings on to the work area and
 * helper services. Refresh rebuilds every group control from Module.Groups. Groups with a location
 * go to their scaled coordinates, and groups without one are packed in rows below them and given
 * model coordinates. Refresh then restores the selection and redraws connectors and indicators.
 * The group mouse handlers share _mouseOperation, _ptStartMove and _ptStartPos to drag a group,
 * and _zoomPreset converts between model and screen lengths for Refresh, dragging and AddGroup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Enum;
using Morph.CSContracts.DataTransfer;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using System.Windows.Input;
using System.Linq;
using Morph.Server.Sdk.Model.Repository;
using Morph.Controls;
using Morph.Painters.ModuleDiagram;
using Morph.Controls.WorkArea;
using Morph.Engine;

namespace Morph.ModuleDiagram
{
    /// <summary>
    /// Interaction logic for ModuleDiagramControl.xaml
    /// </summary>
    internal partial class ModuleDiagramControl: UserControl
    {
        /// <summary>
        /// Set to Move only by the group mouse-down handler and reset by mouse-up. The mouse-move
        /// handler returns at once unless it is Move, so it can rely on the two start points being
        /// set.
        /// </summary>
        private MouseOperation _mouseOperation;
        /// <summary>
        /// Pointer position at mouse down, in this control's coordinates. It is null outside a
        /// drag, and _ptStartPos holds the group's Left/Top from the same moment.
        /// </summary>
        private Point? _ptStartMove;
        private Point? _ptStartPos;
        /// <summary>
        /// Backing field of SelectedGroupControl. Refresh nulls it directly, without the setter,
        /// because the control it points to has just been removed from the canvas.
        /// </summary>
        private GroupControl _selectedGroupControl;
        private LocalizedEnumComboBox _cboDependencyMode;
        private DiagramZoomControl _ctlZoom;
        /// <summary>
        /// Converts model lengths to canvas lengths (GetScaledLength) and back (Unscale). The
        /// ZoomLevel setter replaces it and pushes it to both managers.
        /// </summary>
        private ZoomPreset _zoomPreset = ZoomPreset.IconsAndText;
        /// <summary>
        /// Non-null only while drag feedback is shown, so at most one adorner is added at a time.
        /// </summary>
        private DragDropAdorner _dragDropAdorner;

        ////////////////////////////////////////////////////////////////////
        #region Constructors

        public ModuleDiagramControl(WorkAreaControl workArea)
        {  
            // The XAML parts, such as canvas, must exist before the managers are built around this
            // control.
            InitializeComponent();

            // The managers are created here because the ZoomLevel setter, Refresh and the drag
            // handler all call them.
            ConnectorManager = new GroupConnectorManager(this);
            DependencyIndicatorManager = new DependencyIndicatorService(this);

            WorkArea = workArea;
        }

        #endregion

        /////////////////////////////////////////////////////////////////////
        #region Properties

        public WorkAreaControl WorkArea { get; private set; }
        /// <summary>
        /// Null until the first Refresh finds a module on the work area. SelectNextGroup,
        /// SelectPreviousGroup and AddGroup dereference it.
        /// </summary>
        public Module Module { get; private set; }

        public GroupConnectorManager ConnectorManager { get; private set; }
        public DependencyIndicatorService DependencyIndicatorManager { get; private set; }
        
        #endregion

        /////////////////////////////////////////////////////////////////////
        #region Public Methods

        public void Refresh()
        {  
            // we need a module!
            var module = WorkArea.Module;
            // Without a module, the canvas and current selection are left as they are.
            if (module is null)
                return;

            Module = module;

            // save selected objects so that we can restore the selection at the end
            var selectedGroup = _selectedGroupControl?.Group;
            // Captured before the canvas is cleared, because the old controls and their selection
            // are discarded below.
            var selectedObject = _selectedGroupControl?.SelectedObjectControl?.ModelObject;

            /////////////////////////////////////////////
            // Create group controls
            /////////////////////////////////////////////

            UpdateLayout();
            // UpdateLayout runs first so that ActualWidth, read by the grid wrapping below,
            // reflects the current layout.
            canvas.Children.Clear();

            var content = Module.Groups;

            // the groups that have coordinates
            var groups = Module.Groups.Where(d => d.HasLocation);

            // the groups that don't have coordinates
            var groupsNoLocation = Module.Groups.Where(d => !d.HasLocation);

            // groups and groupsNoLocation are deferred queries, re-evaluated at each use. Each
            // located group gets a new control at the current zoom, and its model Left/Top
            // (assumed non-null when HasLocation) are scaled to canvas pixels.
            foreach (var group in groups)
            {   
                var groupControl = new GroupControl(group, this);
                groupControl.SetZoomLevel(ZoomLevel);
                groupControl.Initialize();

                // Add group to canvas
                canvas.Children.Add(groupControl);
                groupControl.Left = _zoomPreset.GetScaledLength(group.Left.Value);
                groupControl.Top = _zoomPreset.GetScaledLength(group.Top.Value);

                // The controls are new on every Refresh, so each one is subscribed exactly once.
                groupControl.WorkspaceMouseDown += groupControl_WorkspaceMouseDown;
                groupControl.WorkspaceMouseMove += groupControl_WorkspaceMouseMove;
                groupControl.WorkspaceMouseUp += groupControl_WorkspaceMouseUp;
            }

            // add the groups that don't have coordinates
            double x = 20;
            {  
                // Top of the first row of unlocated groups: 20 below the lowest Bottom among
                // located groups, or 20 if there are none. For example, located bottoms of 300 and
                // 450 give a first row at 470.
                var maxBottom = 20.0;

                // get max y of content groups:
                if (groups.Any())
                {   
                    // This Max runs before the loop below gives any group a location, so it covers
                    // only groups that were located when Refresh began.
                    maxBottom = groups.Max(d =>
                    {
                        return d.Bottom.Value;
                    }) + 20;
                }

                // arrange groups in a grid:
                var maxHeight = 0.0;
                // Packs the remaining groups left to right. x is the next column and maxHeight is
                // the tallest group in the current row. For example, with ActualWidth 800 and
                // widths of 300 each, groups land at x=20 and x=340. The third needs 660+300=960 >
                // 770, so it wraps to x=10 and the row top moves down by maxHeight+20.
                foreach (var group in groupsNoLocation)
                {  
                    var groupControl = new GroupControl(group, this);
                    groupControl.SetZoomLevel(ZoomLevel);
                    groupControl.Initialize();

                    // A group wider than the available width wraps even when it is first in the
                    // loop. maxHeight is still 0 then, so the row top moves down by only 20.
                    if (x + group.Width > (this.ActualWidth - 30))
                    {
                        // go to next display row
                        x = 10;
                        // Advances past the finished row. The wrapped group's height starts the
                        // new row's maximum.
                        maxBottom += maxHeight + 20;
                        maxHeight = group.Height.Value;

                    }
                    else
                    {
                        if (group.Height.Value > maxHeight)
                            maxHeight = group.Height.Value;
                    }

                    // Writing Left/Top here gives the group a location, so the next Refresh places
                    // it through the located-groups path instead of the grid.
                    // The model takes them unscaled, as the located groups are read.
                    group.Left = _zoomPreset.Unscale(x);
                    group.Top = _zoomPreset.Unscale(maxBottom);

                    canvas.Children.Add(groupControl);
                    // The grid is computed in screen pixels, which the control takes as they are.
                    groupControl.Left = x;
                    groupControl.Top = maxBottom;

                    groupControl.WorkspaceMouseDown += groupControl_WorkspaceMouseDown;
                    groupControl.WorkspaceMouseMove += groupControl_WorkspaceMouseMove;
                    groupControl.WorkspaceMouseUp += groupControl_WorkspaceMouseUp;

                    // The next column begins 20 pixels to the right of this group.
                    x += group.Width.Value + 20;
                }

                /////////////////////////////////////////////////////////////////////////
                // Restore selection, we need to work from the innermost to the outermost elements
                /////////////////////////////////////////////////////////////////////////
                _selectedGroupControl = null;
                // Selection is restored from the innermost to the outermost candidate. The old
                // object is used only if a new control shows it, then the old group, then the work
                // area's object, then the work area's group. If none applies, nothing is selected.
                if(selectedObject != null && FindObjectControl(selectedObject) != null)
                {
                    SelectedObject = selectedObject;
                }
                else if(selectedGroup != null)
                {  
                    SelectedGroup = selectedGroup;   
                }
                else if(WorkArea.SelectedObject != null)
                {
                    SelectedObject = WorkArea.SelectedObject;
                }
                else if(WorkArea.SelectedGroup != null)
                {
                    SelectedGroup = WorkArea.SelectedGroup;
                }

                // draw connectors to indicate dependencies
                ConnectorManager.Refresh();
                DependencyIndicatorManager.Refresh();

                // tell the canvas that it needs to be measured in the next layout cycle
                canvas.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Only the canvas children are removed. Module and _selectedGroupControl keep their
        /// values.
        /// </summary>
        public void Clear()
        {
            canvas.Children.Clear();
        }
        #endregion


        /////////////////////////////////////////////////////////////////////
        #region Private Event Handlers

        // EVENT HANDLER: mouse down on a group
        private void groupControl_WorkspaceMouseDown(object sender, MouseButtonEventArgs e)
        {  
            // Selecting the group raises it to the top of the canvas. Capturing the mouse keeps
            // move and up events coming to this group while the pointer leaves it.
            var ctl = (GroupControl)sender;
            SelectedGroupControl = ctl;

            ctl.CaptureMouseOnCanvas();

            // The start point is kept in this control's coordinates, not the group's, so the
            // group's own movement does not shift later pointer readings.
            _ptStartMove = ctl.TranslatePoint(e.GetPosition(ctl), this);
            _ptStartPos = new Point(ctl.Left, ctl.Top);

            _mouseOperation = MouseOperation.Move;

            // make sure the canvas gets redrawn
            canvas.InvalidateVisual();
        }

        // EVENT HANDLER: mouse move in a group
        private void groupControl_WorkspaceMouseMove(object sender, MouseEventArgs e)
        {            
            if (!(_mouseOperation == MouseOperation.Move))
                return;

            var ctl = (GroupControl)sender;

            var currentpos = ctl.TranslatePoint(e.GetPosition(ctl), this);

            if (currentpos.X < 0)
                currentpos.X = 0;

            if (currentpos.Y < 0)
                currentpos.Y = 0;

            // The new position is the start position plus the pointer delta, truncated to int and
            // clamped at 0. For example, start (100,50), pointer down at (210,80) and now at
            // (230,75) give nleft 120 and ntop 45.
            var nleft = (int)(((int)currentpos.X) - (int)(_ptStartMove.Value.X)) + (int)_ptStartPos.Value.X;
            if (nleft < 0)
                nleft = 0;

            var ntop = (int)(((int)currentpos.Y) - (int)(_ptStartMove.Value.Y)) + (int)_ptStartPos.Value.Y;
            if (ntop < 0)
                ntop = 0;

            // If the position is unchanged, the managers are not updated and the project is not
            // marked changed.
            if (ctl.Left == nleft && ctl.Top == ntop)
                return;

            // The control takes pixels as they are, while the model keeps the unscaled value. A
            // later zoom change therefore places the group in proportion.
            ctl.Left = nleft;
            ctl.Group.Left = _zoomPreset.Unscale(nleft);

            ctl.Top = ntop;
            ctl.Group.Top = _zoomPreset.Unscale(ntop);

            // Connectors and indicators follow the group on every step of the drag, and the
            // project is flagged as changed.
            ConnectorManager.Update();
            DependencyIndicatorManager.Update();

            this.WorkArea.Project.IsChanged = true;
        }

        // EVENT HANDLER: mouse up in a group
        private void groupControl_WorkspaceMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag. The capture is released, the start points are cleared and the
            // operation is reset, so further moves are ignored.
            var ctl = (GroupControl)sender;
            ctl.ReleaseMouseCaptureOnCanvas();

            _ptStartMove = null;
            _ptStartPos = null;

            canvas.InvalidateMeasure();
             
            _mouseOperation = MouseOperation.None;

            // make sure the canvas gets redrawn
            canvas.InvalidateVisual();
        }

        #endregion


        ////////////////////////////////////////////////////////////////////////////
        #region Selected Objects

        public Morph.CSContracts.Group SelectedGroup
        {
            // Setting a group that has no control on the canvas leaves no group selected.
            get => SelectedGroupControl?.Group;
            set
            {
                if(value is not null)
                    SelectedGroupControl = FindGroupControl(value);
                else
                    SelectedGroupControl = null;
            }
        }

        public ModelObject SelectedObject
        {
            // Assigning null is ignored and keeps the current object selection, unlike
            // SelectedGroup.
            get => SelectedObjectControl?.ModelObject;
            set
            {
                if(value is not null)
                    SelectedObjectControl = FindObjectControl(value);
            }
        }

        public ModelObjectControl SelectedObjectControl
        {
            // Setting a control first selects its owning group, then clears object selections in
            // every other group while the sidebar timer is off. After that it selects the object
            // in its own group. Highlighting runs even when null is assigned.
            get => SelectedGroupControl?.SelectedObjectControl;
            set
            {
                if (value is not null)
                {
                    WorkArea.SideBar.DisableWorkspaceTimer = true;

                    SelectedGroupControl = value.GroupControl;

                    foreach (var ctl in GroupControls.Except(new GroupControl[] { SelectedGroupControl }).ToList())
                        ctl.SelectedObjectControl = null;

                    WorkArea.SideBar.DisableWorkspaceTimer = false;
                    SelectedGroupControl.SelectedObjectControl = value;
                }

                HighlightDependentObjects();
            }
        }

        /// <summary>
        /// Searches groups in canvas order and returns the first control showing obj, or null.
        /// </summary>
        public ModelObjectControl FindObjectControl(ModelObject obj)
        {
            foreach (var ctl in GroupControls)
            {
                var oCtl = ctl.FindObjectControl(obj);
                if (oCtl is not null)
                    return oCtl;
            }
            return null;
        }

        /// <summary>
        /// Marks controls by their relation to the selected object. For a table, tables depending
        /// on it become Dependent and tables it depends on become DependentOn. For a chart or cross
        /// table, only its source table becomes DependentOn. Every other control is reset to None.
        /// </summary>
        public void HighlightDependentObjects()
        {
            var selectedObject = SelectedObject;
            var matchingObjectControls = new List<ModelObjectControl>();
            // One snapshot list is used for both marking and resetting, so Except below compares
            // the same control instances.
            var controls = ModelObjectControls;

            if(selectedObject is null)
            {
                foreach (var objCtl in controls)
                    objCtl.DependencyDirection = DependencyDirection.None;

                return;
            }

            // selected object is a table - identify the dependent tables and dependent-on tables:
            if (selectedObject is Morph.CSContracts.Table table)  
            {
                var dependentTables = Morph.Engine.ModelDependencies.GetDependentTables(table.Module, table);  
                var dependentOnTables = Morph.Engine.ModelDependencies.GetDependentOnTables(table);
               
                foreach(var dep in dependentTables)
                {
                    var c = this.FindObjectControl(dep.Table);
                    if(c is not null)
                    {
                        c.DependencyDirection = DependencyDirection.Dependent;
                        matchingObjectControls.Add(c);
                    }
                }

                // This loop runs after the Dependent loop, so a table found in both lists ends up
                // marked DependentOn.
                foreach(var depOn in dependentOnTables)
                {
                    var c = this.FindObjectControl(depOn.Table);
                    if(c is not null)
                    {
                        c.DependencyDirection = DependencyDirection.DependentOn;
                        matchingObjectControls.Add(c);
                    }
                }
            }

            // for charts and cross tables - find the source table
            else if(selectedObject is Morph.CSContracts.Chart || selectedObject is Morph.CSContracts.CrossTable)
            {
                Table sourceTable = null;
                if(selectedObject is Morph.CSContracts.Chart chart)
                {
                    sourceTable = chart.SourceTable;
                }
                else if(selectedObject is Morph.CSContracts.CrossTable cTable)
                {
                    sourceTable = cTable.SourceTable;
                }

                if(sourceTable is not null)
                {
                    var c = this.FindObjectControl(sourceTable);
                    if (c is not null)
                    {
                        c.DependencyDirection = DependencyDirection.DependentOn;
                        matchingObjectControls.Add(c);
                    }
                }
            }

            // Any control not matched above is reset. For an object that is neither a table, chart
            // nor cross table, that means all of them.
            foreach (var ctl in controls.Except(matchingObjectControls))
            {
                ctl.DependencyDirection = DependencyDirection.None;
            }
        }

        /// <summary>
        /// Every assignment updates IsSelected on all controls and clears object selections in the
        /// groups that are not selected. It raises the chosen control to the top, refreshes
        /// highlighting and the sidebar, and redraws indicators when the mode is SelectedGroup.
        /// </summary>
        public GroupControl SelectedGroupControl
        {
            get
            {
                return _selectedGroupControl;
            }
            set
            {
                _selectedGroupControl = value;

                foreach (var ctl in GroupControls)
                {
                    // Reading DependencyMode below dereferences _cboDependencyMode, so
                    // DependencyModeComboBox must be assigned before any group selection is set.
                    ctl.IsSelected = (ctl == _selectedGroupControl);
                    if (!ctl.IsSelected)
                        ctl.SelectedObjectControl = null;
                }

                if (_selectedGroupControl is not null)
                {
                    // move the selected object to the top - otherwise, child objects may get hidden behind other objects
                    canvas.Children.Remove(_selectedGroupControl);
                    // Removing and re-adding the child changes canvas order and so the order of
                    // GroupControls. Group navigation uses Module.Groups instead.
                    canvas.Children.Add(_selectedGroupControl);

                    _selectedGroupControl.Focus();
                }

                HighlightDependentObjects();

                // if we are only showing group-related dependencies, update the connector lines to eliminate connections to other objects
                if (DependencyMode == ModuleDiagramDependencyMode.SelectedGroup)
                    DependencyIndicatorManager.Refresh();

                // force a redraw of the sidebar - so it can display the variable assignments (if any)  
                this.WorkArea.SideBar.RefreshWorkspaceAssignmentsDetail();
            }
        }

        /// <summary>
        /// Lazy, in canvas child order. Callers that change the canvas or selections while
        /// iterating take a ToList copy.
        /// </summary>
        public IEnumerable<GroupControl> GroupControls => canvas.Children.OfType<GroupControl>();

        public GroupControl FindGroupControl(Morph.CSContracts.Group group)
        {
            // Returns null when no control shows the group, and throws if two controls share one
            // group.
            return GroupControls.SingleOrDefault(d => d.Group == group);
        }

        /// <summary>
        /// A new flat list is built on every read, in group order and then in each group's object
        /// order.
        /// </summary>
        public List<ModelObjectControl> ModelObjectControls
        {
            get
            {  
                var result = new List<ModelObjectControl>();

                foreach (var ctl in GroupControls)
                {
                    result.AddRange(ctl.ModelObjectControls);
                }

                return result;
            }
        }

        #endregion

        ////////////////////////////////////////////////////////////////////////////
        #region Navigation Methods

        public void NavigateToModelObject(ModelObject obj)
        {
            // The diagram mode is left before the selection is set on the work area.
            WorkArea.AppControl.SwitchFromDiagramMode();

            WorkArea.SelectedObject = obj;
        }

        public void NavigateToGroup(Morph.CSContracts.Group group)
        {
            WorkArea.AppControl.SwitchFromDiagramMode();  
            WorkArea.SelectedGroup = group;  
        }

        /// <summary>
        /// Unlike the navigation methods, this stays in the current mode and only turns on analysis
        /// mode for the object.
        /// </summary>
        public void SwitchToMaximizedMode(ModelObject obj)
        {  
            WorkArea.SelectedObject = obj;     
            WorkArea.AnalysisMode = true;
        }

        #endregion


        /////////////////////////////////////////////////////////////////////
        #region Event Handlers

        // clicked on the module: unselect all:
        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // only do something if we are principally receiving a mouse event from the module canvas:
            var obj = Mouse.DirectlyOver;
            // Unselects only when the click lands directly on the canvas background, not on a
            // group or a scroll bar.
            if (obj == canvas && (!this.ScrollViewer.IsMouseOverScrollBar))
                UnselectAll();
        }

        private void mnuAdd_Click(object sender, RoutedEventArgs e)
        {
            // The point is relative to this control, and AddGroup unscales it into model
            // coordinates.
            AddGroup(Mouse.GetPosition(this));
        }

        /// <summary>
        /// Cycles the selection through the selected group's objects, in model order. With none
        /// selected it picks the first object. With three objects and the last selected, it wraps
        /// to index 0. With a single object already selected, nothing changes.
        /// </summary>
        public void SelectNextObject()
        {
            if (SelectedGroup is null)
                return;

            if (SelectedObject is null)
            {
                // select next object:
                if (SelectedGroup.ModelObjects.Count > 0)
                    SelectedObject = SelectedGroup.ModelObjects[0];
            }
            else if (SelectedGroup.ModelObjects.Count > 1)
            {
                // If the selected object is not in the list, IndexOf returns -1 and the next line
                // selects index 0.
                int idx = SelectedGroup.ModelObjects.IndexOf(SelectedObject);

                if (idx < SelectedGroup.ModelObjects.Count - 1)
                {
                    SelectedObject = SelectedGroup.ModelObjects[idx + 1];
                }
                else
                {
                    SelectedObject = SelectedGroup.ModelObjects[0];
                }
            }
        }

        /// <summary>
        /// Cycles through Module.Groups in model order, wrapping from the last to the first. For
        /// example, with 4 groups, index 3 moves to 0. With no selection it starts at the first
        /// group.
        /// </summary>
        public void SelectNextGroup()
        {
            if (Module.Groups.IsListNullOrEmpty())
                return;

            if (SelectedGroup is null)
            {
                SelectedGroup = Module.Groups[0];
                return;
            }

            // A group missing from Module.Groups gives -1, which leads to index 0.
            int idx = Module.Groups.IndexOf(SelectedGroupControl.Group);
            if (idx < Module.Groups.Count - 1)
            {
                idx++;
            }
            else
            {
                idx = 0;
            }

            SelectedGroup = Module.Groups[idx];
        }

        /// <summary>
        /// Mirrors SelectNextGroup. No selection picks the last group, and index 0 wraps to
        /// Count-1.
        /// </summary>
        public void SelectPreviousGroup()
        {
            if (Module.Groups.IsListNullOrEmpty())
                return;

            if (SelectedGroup is null)
            {
                SelectedGroup = Module.Groups[Module.Groups.Count - 1];
                return;
            }

            int idx = Module.Groups.IndexOf(SelectedGroupControl.Group);
            if (idx > 0)
            {
                idx--;
            }
            else
            {
                idx = Module.Groups.Count - 1;
            }

            SelectedGroup = Module.Groups[idx];
        }

        /// <summary>
        /// Object selections are cleared with the sidebar timer off. The group is then unselected,
        /// which also refreshes highlighting, and the sidebar is redrawn once at the end.
        /// </summary>
        private void UnselectAll()
        {
            WorkArea.SideBar.DisableWorkspaceTimer = true;
            
            foreach (var ctl in GroupControls.ToList())
                ctl.SelectedObjectControl = null;

            SelectedGroupControl = null;

            WorkArea.SideBar.DisableWorkspaceTimer = false;
            WorkArea.SideBar.RefreshWorkspaceAssignmentsDetail();
        }
        #endregion


        /////////////////////////////////////////////////////////////////////
        #region Dependency Mode

        public ModuleDiagramDependencyMode DependencyMode
        {
            // The mode is held only by the combo box, so reading it needs DependencyModeComboBox
            // to be assigned.
            get
            {
                return _cboDependencyMode.SelectedEnumValue<ModuleDiagramDependencyMode>();
            }
            set
            {
                _cboDependencyMode.Initialize(value);
            }
        }

        public LocalizedEnumComboBox DependencyModeComboBox
        {
            get
            {
                return _cboDependencyMode;
            }
            set
            {
                // Each assignment subscribes the selection handler on the new combo box.
                _cboDependencyMode = value;
                if (_cboDependencyMode is not null)
                    _cboDependencyMode.SelectionChanged += cboDependencyMode_SelectionChanged;
            }
        }

        private void cboDependencyMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The manager gets the new mode before redrawing, so the redraw uses it.
            DependencyIndicatorManager.SetMode(DependencyMode);
            DependencyIndicatorManager.Refresh();
        }
        #endregion

        ////////////////////////////////////////////////////////////
        #region Zoom Level

        public ZoomLevel ZoomLevel
        {
            // The zoom level is read from the current preset.
            get
            {
                return _zoomPreset.ZoomLevel;
            }
            set
            {
                // This replaces the preset and informs both managers but does not rebuild the
                // group controls. ctlZoom_ZoomLevelChanged follows it with a Refresh, and
                // ReadSettings does not.
                _zoomPreset = ZoomPreset.Read(value);
                ConnectorManager.ApplyZoomPreset(_zoomPreset);
                DependencyIndicatorManager.ApplyZoomPreset(_zoomPreset);
            }
        }

        public DiagramZoomControl ZoomControl
        {
            get
            {
                return _ctlZoom;
            }
            set
            {
                _ctlZoom = value;
                if (_ctlZoom is not null)
                {
                    // The current level is pushed to the zoom control before subscribing, so this
                    // assignment does not call back into Refresh.
                    _ctlZoom.ZoomLevel = ZoomLevel;
                    _ctlZoom.ZoomLevelChanged += ctlZoom_ZoomLevelChanged;
                }
            }
        }

        private void ctlZoom_ZoomLevelChanged(object sender, EventArgs e)
        {  
            // Group controls are rebuilt because their positions and sizes depend on the new
            // preset.
            ZoomLevel = _ctlZoom.ZoomLevel; 
            Refresh();
        }
        #endregion


        /////////////////////////////////////////////////////////////////////
        #region Commands

        public bool CanMoveToGroup => WorkArea.CanMoveSelectedModelObjectToGroup;
        /// <summary>
        /// Removal needs a selected object in this diagram.
        /// </summary>
        public bool CanRemoveObject => SelectedObject is not null;

        /// <summary>
        /// Creates a module-named group, adds its tab, logs it and records an undo entry. Without a
        /// point, it goes in the left column 10 below the lowest group control. For example,
        /// control bottoms at 200 and 340 give (10, 350), or (10, 10) when there are none. The
        /// point is stored unscaled, then Refresh builds the control, which is scrolled into view
        /// and selected. Any exception goes to Global.HandleException.
        /// </summary>
        public void AddGroup(Point? pt = null)
        {
            try
            {  
                var group = new Morph.CSContracts.Group(Module.GetNewGroupName());
                WorkArea.TabControl.AddGroupTab(group, -1);
                Loggers.Ui.Debug("Adding group " + group.Name + " to " + group.Module.Name);
                UndoService.Record(new GroupAddUndoRecord(group, -1));

                if(pt is null)
                {
                    // add the new group at the end of the list (left column)
                    var maxBottom = GroupControls.Any() ? GroupControls.Max(d =>
                    {
                        return d.Top + d.ActualHeight;
                    }) + 10 : 10;

                    pt = new Point(10, maxBottom);
                }

                // set the position of the group:  
                group.Left = _zoomPreset.Unscale(pt.Value.X);
                group.Top = _zoomPreset.Unscale(pt.Value.Y);

                Refresh();
                var ctl = FindGroupControl(group);
                ctl.BringIntoView();
                SelectedGroupControl = ctl;
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, "Failed to add a group", null);
            }
        }
        /// <summary>
        /// The work-area actions act on the work area's own selection, so the diagram's selection
        /// is copied there first. Refresh then shows the result. MoveToGroup, MoveToNewGroup,
        /// RemoveObject and ToggleResultTableFlag follow the same pattern.
        /// </summary>
        public void DeriveTable(bool inNewGroup = false, bool useDefaultGroupName = false)
        {
            // select the target object control  
            WorkArea.SelectedObject = this.SelectedObject;

            WorkArea.DeriveTable(inNewGroup, useDefaultGroupName);

            Refresh();
        }

        public void MoveToGroup()
        {
            WorkArea.SelectedObject = this.SelectedObject;

            WorkArea.MoveSelectedModelObjectToGroup();

            Refresh();
        }

        public void MoveToNewGroup()
        {
            WorkArea.SelectedObject = this.SelectedObject;

            WorkArea.MoveSelectedModelObjectToNewGroup(true);

            Refresh();
        }

        public void RenameObject(ModelObject mObj)
        {
            // select the target object control  
            WorkArea.SelectedObject = mObj;

            var newName = mObj.Name;

            // newName is passed by ref and holds the edited text. The rename happens only when the
            // dialog returns true and the text differs from the current name.
            if (InputDialog.ShowDialog(ref newName, "Rename", 0, true, matchWorkspaceCase: false, generateNameOnEmpty: null, allowedCharPattern: null, owner: Window.GetWindow(this)))
            {
                if (newName != mObj.Name)
                {
                    WorkArea.HandleModelObjectRenaming(mObj, newName);
                    Refresh();
                }
            }
        }

        public void RemoveObject()
        {
            // select the target object control 
            WorkArea.SelectedObject = this.SelectedObject;

            WorkArea.RemoveSelectedObject();

            Refresh();
        }

        public void RenameSelectedObject()
        {
            if (SelectedObject is not null)
            {
                // select the target object control  
                WorkArea.SelectedObject = SelectedObject;
                RenameObject(SelectedObject);
            }
        }

        public void ToggleResultTableFlag(Morph.CSContracts.Table table)
        {
            // select the target object control  
            WorkArea.SelectedObject = table;

            WorkArea.ToggleResultTableFlag(table);

            Refresh();
        }

        #endregion

     
        /////////////////////////////////////////////////////////////////////
        #region Drag and drop on modulediagramcontrol

        //--------------------------------------------------------------
        // Helper method to add the drag drop feedback adorner.
        //--------------------------------------------------------------
        /// <summary>
        /// AddDragDropAdorner
        /// </summary>
        public void AddDragDropAdorner(ImageSource img, string text)
        {
            // At most one adorner is added per drag, and only when there is an image or text to
            // show.
            if (_dragDropAdorner is null)
            {
                if (img is not null || (!System.String.IsNullOrEmpty(text)))
                {
                    _dragDropAdorner = new DragDropAdorner(this, img, text, true);
                    AdornerLayer.GetAdornerLayer(this).Add(_dragDropAdorner);
                }
            }
        }

        //--------------------------------------------------------------
        // Helper method to remove the drag drop feedback adorner.
        //--------------------------------------------------------------
        /// <summary>
        /// RemoveDragDropAdorner
        /// </summary>
        public void RemoveDragDropAdorner()
        {
            if (_dragDropAdorner is not null)
            {
                // The reference is cleared so that the next drag can add a new adorner.
                AdornerLayer.GetAdornerLayer(this).Remove(_dragDropAdorner);
                _dragDropAdorner = null;
            }
        }

        private void canvas_DragEnter(object sender, DragEventArgs e)
        {
            // While a message box or modal dialog is open, the drag is refused here and in
            // DragOver.
            if (MessageDisplay.IsMessageBoxOpen || DialogService.IsModalDialogOpen)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Text and image for the feedback come from the dropped paths.
                FileSystemActionHelper.GetDragDropInfo((string[])e.Data.GetData(DataFormats.FileDrop), out string text, out ImageSource img);
                AddDragDropAdorner(img, text);
                e.Handled = true;
            }
        }

        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            RemoveDragDropAdorner();
            e.Handled = true;
        }

        private void canvas_DragOver(object sender, DragEventArgs e)
        {
            if (MessageDisplay.IsMessageBoxOpen || DialogService.IsModalDialogOpen)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // File drops default to None and become Move only when the helper says the paths
                // can be opened. Other data keeps its effects, but the event is marked handled
                // either way.
                e.Effects = DragDropEffects.None;
                if (FileSystemActionHelper.CanFolderOrFilesBeOpened((string[])e.Data.GetData(DataFormats.FileDrop)))
                    e.Effects = DragDropEffects.Move;
            }
            e.Handled = true;
        }

        private void canvas_Drop(object sender, DragEventArgs e)
        {
            // Drops are also refused in analysis mode. The adorner is removed on both paths.
            if (MessageDisplay.IsMessageBoxOpen || DialogService.IsModalDialogOpen || WorkArea.AnalysisMode)
            {
                RemoveDragDropAdorner();
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            RemoveDragDropAdorner();

            // get client coordinates (for moving tables into a different group)
            var dropPoint = e.GetPosition(canvas);

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                WorkArea.AppControl.HandleFilesDrop(fileNames, dropPoint);
                e.Handled = true;
            }
        }
        #endregion


        /////////////////////////////////////////////////////////////////////
        #region Settings

        public void ReadSettings()
        {
            // The zoom preset is set without a Refresh, and the mode goes into the combo box. Both
            // _ctlZoom and the combo box must already be assigned.
            ZoomLevel = Global.Configuration.ModuleDiagramConfiguration.ZoomLevel;
            DependencyMode = Global.Configuration.ModuleDiagramConfiguration.DependencyMode;

            // update the zoom control without triggering the event handler (which in turn invokes settings save which invokes settings read):
            _ctlZoom.ZoomLevelChanged -= ctlZoom_ZoomLevelChanged;
            _ctlZoom.ZoomLevel = ZoomLevel;
            _ctlZoom.ZoomLevelChanged += ctlZoom_ZoomLevelChanged;
        }

        public void SaveSettings()
        {
            // The current preset level and combo box value are written back to the shared
            // configuration.
            Global.Configuration.ModuleDiagramConfiguration.ZoomLevel = ZoomLevel;
            Global.Configuration.ModuleDiagramConfiguration.DependencyMode = DependencyMode;
        }
        #endregion
    }
}
