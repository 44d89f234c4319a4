/*
 * Shows a module's groups as draggable controls on a canvas and keeps selection, dependency
 * highlights and connector layout in step with the work area. Refresh rebuilds the canvas from
 * WorkArea.Module. Placed groups are scaled from normal coordinates by the current SizeProfile,
 * and groups without a position are flowed into rows with their computed positions written back to
 * the model. Mouse down, move and up on a group control form a drag that updates the control and
 * the group and then redraws connectors and highlights. Editing commands copy the diagram's
 * selection into the work area, delegate to it, then call Refresh.
 */
using Morph.CSContracts;
using Table = Morph.CSContracts.Table;
using Morph.CSContracts.Logging;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Workflow.WorkArea;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

namespace Morph.Workflow.ModuleDiagram
{
	/// <summary>
	/// Interaction logic for ModuleDiagramControl.xaml
	/// </summary>
	partial class ModuleDiagramControl : UserControl
	{
		/// <summary>
		/// Set to Move by mouse down on a group and back to None by mouse up; the move handler does
		/// nothing unless it is Move.
		/// </summary>
		MouseOperation _mouseOperation;
		/// <summary>
		/// Pointer position at drag start, in this control's coordinates; null outside a drag, so
		/// the move handler relies on mouse down having run first.
		/// </summary>
		Point? _ptStartMove;
		/// <summary>
		/// The group control's Left and Top at drag start; the pointer's offset from _ptStartMove
		/// is added to it.
		/// </summary>
		Point? _ptStartPos;
		/// <summary>
		/// Backing field for SelectedGroupControl; Refresh reads it before clearing the canvas to
		/// remember what was selected.
		/// </summary>
		GroupControl _selectedGroupControl;
		/// <summary>
		/// The adorner shown while files are dragged over the canvas, or null; while it is set,
		/// AddDragDropAdorner does not add a second one.
		/// </summary>
		MessageAdorner _dragDropAdorner;
		/// <summary>
		/// Converts between the model's normal-scale coordinates and canvas coordinates at the
		/// current zoom; it is replaced only by the ZoomLevel setter.
		/// </summary>
		SizeProfile _zoomPreset = SizeProfile.GetNormalProfile();

		#region Constructor

		/// <summary>
		/// The helpers receive this control, and nothing is placed on the canvas until Refresh runs
		/// with a module in the work area.
		/// </summary>
		public ModuleDiagramControl(WorkAreaControl workArea)
		{
			this.InitializeComponent();
			this.ConnectorManager = new DiagramLayoutBuilder(this);
			this.DependencyIndicatorManager = new DependencyHighlighter(this);
			this.WorkArea = workArea;
		}

		#endregion Constructor

		#region Properties

		/// <summary>
		/// Gets the WorkAreaControl that this control is attached to.
		/// </summary>
		public WorkAreaControl WorkArea { get; private set; }
  
        /// <summary>
        /// Gets the module.
        /// </summary>
        public Module Module { get; private set; }

		/// <summary>
		/// Gets the table data connector manager.
		/// </summary>
		public DiagramLayoutBuilder ConnectorManager { get; private set; }

		/// <summary>
		/// Draws the dependency indicators; it is given the mode by SetDependencyMode and the zoom
		/// profile by the ZoomLevel setter.
		/// </summary>
		public DependencyHighlighter DependencyIndicatorManager { get; private set; }

		#endregion Properties

		#region Initilization

		/// <summary>
		/// Refreshes the display.
		/// </summary>
		public void Refresh()
		{
			// Without a module the current canvas content and Module are left as they are.
			if (this.WorkArea.Module == null)
				return;

			this.Module = this.WorkArea.Module;
			// Selection is captured before Clear because the selected controls are removed with
			// the canvas children, and every selection property reads through those children.
			Group selectedGroup = this._selectedGroupControl == null ? null : this._selectedGroupControl.Group;
			Table? selectedTable = this._selectedGroupControl == null ? null :
				this._selectedGroupControl.SelectedTableControl == null ? null : this._selectedGroupControl.SelectedTableControl.Table;

			// Forces a layout pass so that ActualWidth, used below to wrap unplaced groups,
			// reflects the current size.
			this.UpdateLayout();
			this.Clear();

			// groups
			Debug.Assert(Module.Groups != null);

			// Groups with a stored location keep it; the rest are laid out automatically below the
			// placed ones.
			IEnumerable<Group> groups = this.Module.Groups.Where(b => b.HasLocation);
			IEnumerable<Group> groupsNoPosition = this.Module.Groups.Where(b => b.HasLocation == false);

			foreach (Group group in groups)
			{
				GroupControl groupCtl =
					new GroupControl(group, this);
				groupCtl.SetZoomLevel(this.ZoomLevel);
				groupCtl.Initialize();
				this.canvas.Children.Add(groupCtl);

				// Model positions are kept at normal scale and converted to the current zoom for
				// display.
				groupCtl.Left = this._zoomPreset.ScaleFromNormal(group.Left!.Value);
				groupCtl.Top = this._zoomPreset.ScaleFromNormal(group.Top!.Value);
				// These handlers turn the control's workspace mouse events into a drag, and its
				// selection changes into this control's SelectionChanged.
				groupCtl.WorkspaceMouseDown += new MouseButtonEventHandler(groupControl_WorkspaceMouseDown);
				groupCtl.WorkspaceMouseMove += new MouseEventHandler(groupControl_WorkspaceMouseMove);
				groupCtl.WorkspaceMouseUp += new MouseButtonEventHandler(groupControl_WorkspaceMouseUp);
				groupCtl.SelectionChanged += new EventHandler(groupControl_SelectionChanged);
			}
  
			// groups no position

			double x = 20F;

            // Unplaced groups start at x 20 and at y 20, or 20 below the greatest Bottom of the
            // placed groups when there are any.
            double y = 20f;
			if (groups.Any())
			{
				y = groups.Max(b => b.Bottom!.Value) + 20f;
			}

			// Height of the tallest group in the current row, so the next row starts below all of
			// it.
			double maxHght = 0f;
			foreach (Group group in groupsNoPosition)
			{
  
                GroupControl groupCtl = new GroupControl(group, this);
                groupCtl.SetZoomLevel(this.ZoomLevel);
				groupCtl.Initialize();

				// Wraps when the group plus a 30 margin would pass the visible width. For example,
				// with x 620, width 200 and ActualWidth 800, 850 exceeds 800, so x resets to 10
				// and y moves down by the row height plus 20. Wrapped rows start at 10, not 20.
				if (x + group.Width + 30f > this.ActualWidth)
				{
					x = 10f;
					y += maxHght + 20f;
					maxHght = group.Height!.Value;
				}
				else
					if (group.Height!.Value > maxHght)
					maxHght = group.Height!.Value;

				// The computed position is written back to the group itself, not only to its
				// control, at normal scale as the placed groups are read.
				group.Left = this._zoomPreset.ScaleToNormal(x);
				group.Top = this._zoomPreset.ScaleToNormal(y);

                this.canvas.Children.Add(groupCtl);
				groupCtl.Left = x;
				groupCtl.Top = y;

				groupCtl.WorkspaceMouseDown += new MouseButtonEventHandler(groupControl_WorkspaceMouseDown);
				groupCtl.WorkspaceMouseMove += new MouseEventHandler(groupControl_WorkspaceMouseMove);
				groupCtl.WorkspaceMouseUp += new MouseButtonEventHandler(groupControl_WorkspaceMouseUp);
				groupCtl.SelectionChanged += new EventHandler(groupControl_SelectionChanged);

				// x and y are canvas coordinates; the next group goes 20 to the right of this one.
				x += group.Width!.Value + 20f;
			}

			// Restore order: the table selected before the refresh, then the group selected before
			// it, then the work area's table, then the work area's group. The old control is gone
			// with the clear, and a table no longer on the canvas is skipped.
			this._selectedGroupControl = null;
			// A table whose control is not found would clear the table selection, so that case
			// falls back to the group instead.
			if (selectedTable != null && this.FindTableControl(selectedTable) != null)
				this.SelectedTable = selectedTable;
			else if (selectedGroup != null)
				this.SelectedGroup = selectedGroup;
			else if (this.WorkArea.SelectedTable != null)
				this.SelectedTable = this.WorkArea.SelectedTable;
			else if (this.WorkArea.SelectedGroup != null)
				this.SelectedGroup = this.WorkArea.SelectedGroup;

			// Connectors and indicators are rebuilt only after all controls exist and the
			// selection is restored.
			this.ConnectorManager.BuildLayout();
			this.DependencyIndicatorManager.HighlightDependencies();

			this.canvas.InvalidateMeasure();
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			// Only the canvas children are removed; _selectedGroupControl may still point at a
			// removed control until Refresh resets it.
			this.canvas.Children.Clear();
		}

		#endregion Initilization

		#region Event handlers

		/// <summary>
		/// Handles the WorkspaceMouseDown event of the groupCtl control.
		/// Starts block move.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		void groupControl_WorkspaceMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Start drag mouse operation
			GroupControl ctl = (GroupControl)sender;
			// Going through the setter also raises the control to the top of the z-order and
			// updates highlights.
			this.SelectedGroupControl = ctl;
			ctl.CaptureMouseOnCanvas();

			// Both points are in this control's coordinates, so the move handler can subtract them
			// directly.
			this._ptStartMove =
				ctl.TranslatePoint(e.GetPosition(ctl), this);

			this._ptStartPos = new Point(ctl.Left, ctl.Top);
			this._mouseOperation = MouseOperation.Move;

			this.canvas.InvalidateVisual();
		}

		/// <summary>
		/// Handles the WorkspaceMouseMove event of the groupCtl control.
		/// Updates block move.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
		void groupControl_WorkspaceMouseMove(object sender, MouseEventArgs e)
		{
			if (this._mouseOperation != MouseOperation.Move)
			{
				return;
			}

			GroupControl ctl = (GroupControl)sender;
			Point newPt = ctl.TranslatePoint(e.GetPosition(ctl), this);
			// The pointer is clamped at 0 first, and the resulting position is clamped again
			// below.
			if (newPt.X < 0)
			{
				newPt.X = 0;
			}
			if (newPt.Y < 0)
			{
				newPt.Y = 0;
			}
			// The new position is the start position plus the pointer delta, truncated to ints.
			// For a start pointer of (100,80), a control at (40,30) and a pointer now at (130,70),
			// Left is 70 and Top is 20.
			int newLeft =
				(int)newPt.X - (int)this._ptStartMove!.Value.X + (int)this._ptStartPos!.Value.X;
			if (newLeft < 0)
				newLeft = 0;
			int newTop =
				(int)newPt.Y - (int)this._ptStartMove!.Value.Y + (int)this._ptStartPos!.Value.Y;
			if (newTop < 0)
				newTop = 0;
			// When the position is unchanged, this returns early and skips the relayout and the
			// project change flag.
			if (ctl.Left == newLeft && ctl.Top == newTop)
				return;
			ctl.Left = newLeft;
			// The model is updated at normal scale, so the position survives zoom changes and
			// Refresh.
			ctl.Group.Left = this._zoomPreset.ScaleToNormal(newLeft);
			ctl.Top = newTop;
			ctl.Group.Top = this._zoomPreset.ScaleToNormal(newTop);

            // Connectors and highlights follow each step of the drag, and the project is marked as
            // changed.
            this.ConnectorManager.RefreshLayout();
            this.DependencyIndicatorManager.ArrangeHighlights();
            this.WorkArea.Project.IsChanged = true;
		}

		/// <summary>
		/// Handles the WorkspaceMouseUp event of the groupCtl control.
		/// Ends block move.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		void groupControl_WorkspaceMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Mouse up ends the operation whether or not any move happened.
			GroupControl ctl = (GroupControl)sender;
			ctl.ReleaseMouseCaptureOnCanvas();

			this._ptStartMove = null;
			this._ptStartPos = null;
			this.canvas.InvalidateMeasure();
			this._mouseOperation = MouseOperation.None;
			this.canvas.InvalidateVisual();
		}

		void groupControl_SelectionChanged(object sender, EventArgs e)
		{
			this.OnSelectionChanged();
		}

		#endregion Event handlers

		#region Selecton

		/// <summary>
		/// The setter searches the canvas for the group's control. A group that is not shown clears
		/// the selection, and SingleOrDefault throws if two controls share the group.
		/// </summary>
		public Group SelectedGroup
		{
			get
			{
				return this.SelectedGroupControl == null ? null : this.SelectedGroupControl.Group;
			}

			set
			{
				if (value != null)
					this.SelectedGroupControl = this.FindGroupControl(value);
				else
					this.SelectedGroupControl = null;
			}
		}

		/// <summary>
		/// The setter ignores null, so assigning null leaves the selection unchanged. A table that
		/// is not shown sets SelectedTableControl to null, which clears all table selections but
		/// keeps the group.
		/// </summary>
		public Table SelectedTable
		{
			get
			{
				return this.SelectedTableControl == null ? null : this.SelectedTableControl.Table;
			}

			set
			{
				if (value != null)
					this.SelectedTableControl = this.FindTableControl(value);
			}
		}

		/// <summary>
		/// The change is bracketed by DiscardPropertyChanges(true) and (false) on the side bar, and
		/// focus then returns to the side-bar pane.
		/// </summary>
		public TableControl SelectedTableControl
		{
			get
			{
				return this.SelectedGroupControl == null ? null : this.SelectedGroupControl.SelectedTableControl;
			}

			set
			{
				this.WorkArea.SideBar.DiscardPropertyChanges(true);

				if (value != null)
				{
					// Selecting the owning group first clears table selections in the other groups
					// through the SelectedGroupControl setter.
					this.SelectedGroupControl = value.GroupControl;

					// Tables in every other group are deselected, so at most one table is selected
					// across the diagram.
					foreach (GroupControl groupCtl in this.GroupControls.ToList().Except(
						new GroupControl[] { this.SelectedGroupControl }))
					{
						groupCtl.SelectedTableControl = null;
					}

					this.SelectedGroupControl.SelectedTableControl = value;
				}
				else
				{
					foreach (GroupControl groupCtl in this.GroupControls)
					{
						groupCtl.SelectedTableControl = null;
					}
				}

				this.WorkArea.SideBar.DiscardPropertyChanges(false);
				this.WorkArea.SideBar.SetPaneFocus();
				this.HighlightDependentTables();
			}
		}

		/// <summary>
		/// Linear search through every group control; returns the first match, or null if the table
		/// is not on the canvas.
		/// </summary>
		public TableControl FindTableControl(Table tbl)
		{
			foreach (GroupControl groupCtl in this.GroupControls)
			{
				TableControl tblCtl = groupCtl.FindTableControl(tbl);
				if (tblCtl != null)
					return tblCtl;
			}
			return null;
		}

		/// <summary>
		/// Highlights tables the selected table depends on.
		/// </summary>
		public void HighlightDependentTables()
		{
			// Each table control ends with one direction: Target for tables from
			// GetDependentTables, Source for tables from GetDependentOnTables, and None for the
			// rest. A table in both lists ends as Source because that loop runs last.
			Table? selectedTbl = this.SelectedTable;
			List<TableControl> taintedTblCtls;

			List<TableControl> tblCtls = this.TableControls;
			taintedTblCtls = new List<TableControl>();

			if (selectedTbl == null)
			{
				foreach (TableControl tblCtl in tblCtls)
					tblCtl.DependencyDirection = DependencyFlow.None;
			}
			else
			{
				TableDependency[] targetTbls = ModelDependencies.GetDependentTables(selectedTbl.Module, selectedTbl);
				TableDependency[] sourceTbls = ModelDependencies.GetDependentOnTables(selectedTbl);
				foreach (TableDependency d in targetTbls)
				{
					TableControl? tblCtl = this.FindTableControl(d.Table);
					if (tblCtl != null)
					{
						tblCtl.DependencyDirection = DependencyFlow.Target;
						taintedTblCtls.Add(tblCtl);
					}
				}
				foreach (TableDependency d in sourceTbls)
				{
					TableControl? tblCtl = this.FindTableControl(d.Table);
					if (tblCtl != null)
					{
						tblCtl.DependencyDirection = DependencyFlow.Source;
						taintedTblCtls.Add(tblCtl);
					}
				}
			}
			foreach (TableControl tblCtl in tblCtls.Except(taintedTblCtls))
				tblCtl.DependencyDirection = DependencyFlow.None;
		}

        /// <summary>
        /// Assigning null deselects every group and every table.
        /// </summary>
        public GroupControl? SelectedGroupControl
        {
            get
            {
                return this._selectedGroupControl;
            }
            set
            {             
                this._selectedGroupControl = value;

                // Unselect all groups exept this one the select this group.
                foreach (GroupControl groupCtl in this.GroupControls)
                {
                    // Only the chosen control stays selected, and every other group loses its
                    // selected table.
                    groupCtl.IsSelected = groupCtl == this._selectedGroupControl;
                    if (!groupCtl.IsSelected)
                        groupCtl.SelectedTableControl = null;
                }

                if (this._selectedGroupControl != null)
                {
                    // Make group control topmost.
                    this.canvas.Children.Remove(this._selectedGroupControl);
                    this.canvas.Children.Add(this._selectedGroupControl);
                    this._selectedGroupControl.Focus();
                }

                this.HighlightDependentTables();

                // The dependency indicators are redrawn on a selection change only in
                // SelectedGroup mode.
                if (this.DependencyMode == ModuleDiagramDependencyMode.SelectedGroup)
                    this.DependencyIndicatorManager.HighlightDependencies();

                this.OnSelectionChanged();
            }
        }

		/// <summary>
		/// Lazily filters the canvas children, so each enumeration reflects the canvas as it is at
		/// that moment.
		/// </summary>
		public IEnumerable<GroupControl> GroupControls
		{
			get
			{
				return this.canvas.Children.OfType<GroupControl>();
			}
		}

		public GroupControl FindGroupControl(Group group)
		{
			return this.GroupControls.SingleOrDefault(b => b.Group == group);
		}

		/// <summary>
		/// Builds a new list on each call, in group order and then in each group's table order.
		/// </summary>
		public List<TableControl> TableControls
		{
			get
			{
				List<TableControl> tblCtls = new List<TableControl>();
				foreach (GroupControl groupCtl in this.GroupControls)
					tblCtls.AddRange(groupCtl.TableControls);
				return tblCtls;
			}
		}

		/// <summary>
		/// Diagram mode is left before the work area selects the table.
		/// </summary>
		public void NavigateToTable(Table tbl)
		{
			this.WorkArea.AppControl.SwitchFromDiagramMode();
			this.WorkArea.SelectedTable = tbl;
		}

		public void NavigateToGroup(Group group)
		{
			this.WorkArea.AppControl.SwitchFromDiagramMode();
			this.WorkArea.SelectedGroup = group;
		}

        /// <summary>
        /// The table is selected in the work area before the switch into analysis mode is awaited.
        /// </summary>
        public async void SwitchToMaximizedMode(Table tbl)
        {
            this.WorkArea.SelectedTable = tbl;                      
            await this.WorkArea.SwitchToAnalysisMode();
        }

        #endregion Selecton

        #region Canvas

        void canvas_MouseUp(object sender, MouseButtonEventArgs e)
		{
            // Only a release directly on the empty canvas, and not while the scroll viewer reports
            // a mouse down, clears the selection.
            if (Mouse.DirectlyOver == this.canvas && !this.ScrollViewer.IsMouseDown)
            {
                this.UnselectAll();
            }
		}

		/// <summary>
		/// The point is relative to this control; AddGroup converts it to normal scale.
		/// </summary>
		private void mnuAdd_Click(object sender, RoutedEventArgs e)
		{
			this.AddGroup(Mouse.GetPosition(this));
		}

        /// <summary>
        /// Cycles through the selected group's tables and wraps around. With three tables and index
        /// 2 selected, it goes back to index 0. With no table selected it picks the first, and with
        /// a single table already selected it does nothing.
        /// </summary>
        public void SelectNextTable()
        {
            if (this.SelectedGroup == null)
                return;
            if (this.SelectedTable == null)
            {
                if (this.SelectedGroup.Tables.Count > 0)
                {
                    this.SelectedTable = this.SelectedGroup.Tables[0];
                    return;
                }
            }
            else if (this.SelectedGroup.Tables.Count > 1)
            {
                int i = this.SelectedGroup.Tables.IndexOf(this.SelectedTable);
                if (i < this.SelectedGroup.Tables.Count - 1)
                {
                    this.SelectedTable = this.SelectedGroup.Tables[++i];
                    return;
                }

                this.SelectedTable = this.SelectedGroup.Tables[0];
                return;
            }
        }

        /// <summary>
        /// Follows the order of Module.Groups and wraps from the last group to the first; with no
        /// selection it starts at index 0.
        /// </summary>
        public void SelectNextGroup()
        {
            if (this.Module.Groups.IsListNullOrEmpty())
                return;
            if (this.SelectedGroup == null)
            {
                this.SelectedGroup = this.Module.Groups[0];
                return;
            }

            int i = this.Module.Groups.IndexOf(this.SelectedGroupControl!.Group);
            if (i < this.Module.Groups.Count - 1)
            {
                ++i;              
            }
            else
                i = 0;

            this.SelectedGroup = this.Module.Groups[i];
        }

        /// <summary>
        /// Mirrors SelectNextGroup: with no selection it takes the last group, and it wraps from
        /// index 0 to the last.
        /// </summary>
        public void SelectPreviousGroup()
        {
            if (this.Module.Groups.IsListNullOrEmpty())
                return;
            if (this.SelectedGroup == null)
            {
                this.SelectedGroup = this.Module.Groups[this.Module.Groups.Count - 1];
                return;
            }

            int i = this.Module.Groups.IndexOf(this.SelectedGroupControl!.Group);
            if (i > 0)
            {
                --i;
            }
            else
                i = this.Module.Groups.Count - 1;

            this.SelectedGroup = this.Module.Groups[i];
        }


        /// <summary>
        /// Clears table selections before the group, with side-bar property changes discarded in
        /// between, then returns focus to the side-bar pane.
        /// </summary>
        void UnselectAll()
        {
            this.WorkArea.SideBar.DiscardPropertyChanges(true);
            // Unselect all tables.
            foreach (GroupControl groupCtl in this.GroupControls.ToList())
                groupCtl.SelectedTableControl = null;
            this.SelectedGroupControl = null;
            this.WorkArea.SideBar.DiscardPropertyChanges(false);
            this.WorkArea.SideBar.SetPaneFocus();
        }

        #endregion Canvas

        #region Misc functionality

        /// <summary>
        /// Gets the dependency mode.
        /// </summary>
		public ModuleDiagramDependencyMode DependencyMode { get; private set; }

        /// <summary>
        /// The mode is stored, passed to the highlighter, and the indicators are redrawn at once.
        /// </summary>
        public void SetDependencyMode(ModuleDiagramDependencyMode dependencyMode)
        {
            this.DependencyMode = dependencyMode;
            this.DependencyIndicatorManager.SetDependencyMode(this.DependencyMode);
            this.DependencyIndicatorManager.HighlightDependencies();
        }

        /// <summary>
        /// The getter derives the level from the current profile. The setter passes the new profile
        /// to both helpers but does not rebuild the canvas; SetZoomLevel does that too.
        /// </summary>
        public DiagramDetail ZoomLevel
        {
            get
            {
                return this._zoomPreset.GetSizeClass();
            }

            set
            {
                this._zoomPreset = SizeProfile.GetProfile(value);
                this.ConnectorManager.SetLayoutSettings(this._zoomPreset);
                this.DependencyIndicatorManager.SetLayoutStyle(this._zoomPreset);
            }
        }

        /// <summary>
        /// Sets the zoom level and refreshes this instance.
        /// </summary>
        public void SetZoomLevel(DiagramDetail zoomLevel)
        {
            this.ZoomLevel = zoomLevel;
            this.Refresh();
        }

        public bool CanMoveToGroup
        {
            get
            {
                return this.WorkArea.CanMoveSelectedTableToGroup;
            }
        }

        public bool CanRemoveTable
        {
            get
            {
                return this.SelectedTable != null;
            }
        }

        /// <summary>
        /// Adds a new group.
        /// </summary>
		public void AddGroup(Point? pt = null)
		{
			// The group is created, added to the tab pages, logged and pushed onto the undo stack
			// before it is positioned. Any exception is passed to Global.HandleException and not
			// rethrown.
			try
			{
                Group group = new Group(this.Module.GetNewGroupName());
                this.WorkArea.TabControl.AddPages(group, -1);
                Loggers.Ui.Debug("Added new group: " + group.Name + " to module: " + group.Module.Name);
                UndoRedoManager.Push(new GroupCommand(group, -1));

				if (pt == null)
				{
					// The default position is 10 below the lowest existing control bottom, or 10
					// on an empty canvas. For controls ending at 150 and 300, y is 310.
					double yPos = this.GroupControls.Any() ?
						this.GroupControls.Max(b => b.Top + b.ActualHeight) + 10f : 10f;
					pt = new Point(10f, yPos);
				}

                // The canvas point is stored at normal scale, so Refresh places the group as a
                // positioned one.
                group.Left = this._zoomPreset.ScaleToNormal(pt.Value.X);
                group.Top = this._zoomPreset.ScaleToNormal(pt.Value.Y);
				this.Refresh();

				// The control can be looked up only after Refresh, because Refresh creates the
				// controls.
				GroupControl groupCtl = FindGroupControl(group);
				groupCtl.BringIntoView();
				this.SelectedGroupControl = groupCtl;
			}
			catch (Exception ex)
			{
				Global.HandleException(ex, "Error adding new group ", null);
			}
		}

		public void DeriveTable(bool inNewGroup = false, bool useDefaultGroupName = false)
		{
			// As in the other editing commands, the diagram's selection is copied to the work
			// area, which does the work; Refresh then redraws the changed model.
			this.WorkArea.SelectedTable = this.SelectedTable;
			this.WorkArea.DeriveTable(inNewGroup, useDefaultGroupName);
			this.Refresh();
		}

		/// <summary>
		/// Move the selected table to another group.
		/// </summary>
		public void MoveToGroup()
		{
			this.WorkArea.SelectedTable = this.SelectedTable;
			this.WorkArea.MoveSelectedTableToGroup();
			this.Refresh();
		}

		/// <summary>
		/// Move the selected table to a new group.
		/// </summary>
		public void MoveToNewGroup()
		{
			this.WorkArea.SelectedTable = this.SelectedTable;
			this.WorkArea.MoveSelectedTableToNewGroup(true);
			this.Refresh();
		}

        /// <summary>
        /// Renames the specified Table.
        /// </summary>
        public void RenameTable(Table tbl)
        {
            this.WorkArea.SelectedTable = tbl;

            string name = tbl.Name;
			// The rename and Refresh happen only when the dialog is confirmed and the name differs
			// from the current one.
			if (InputDialog.ShowDialog(ref	name, Morph.Workflow.Res.GetLanguageResource("Text_RenameTable"),
                InputDialogMode.Text, true, false, null, null,
				Window.GetWindow(this)) && name != tbl.Name)
			{
                this.WorkArea.HandleTableRenaming(tbl, name);
                this.Refresh();
			}
        }

        /// <summary>
        /// Removes the selected table.
        /// </summary>
        public void RemoveTable()
		{
			this.WorkArea.SelectedTable = this.SelectedTable;
			this.WorkArea.RemoveSelectedTable();
			this.Refresh();
		}

		/// <summary>
		/// Dispatch from keyboard commands.
		/// </summary>
		public void RenameSelectedTable()
		{
			if (this.SelectedTable != null)
			{
                this.WorkArea.SelectedTable = this.SelectedTable;
                this.RenameTable(this.SelectedTable);
			}
		}

		public void ToggleResultTableFlag(Table table)
		{
			this.WorkArea.SelectedTable = table;
			this.WorkArea.ToggleResultTableFlag(table);
			this.Refresh();
		}

		/// <summary>
		/// Adds the drag drop adorner to the layer.
		/// </summary>
		public void AddDragDropAdorner(ImageSource? img, string text)
		{
			// At most one adorner is shown at a time, and none is added when there is neither an
			// image nor text.
			if (this._dragDropAdorner == null && (img != null || !string.IsNullOrEmpty(text)))
			{
				this._dragDropAdorner = new MessageAdorner(this, img, text, true);
				AdornerLayer.GetAdornerLayer(this).Add(this._dragDropAdorner);
			}
		}

		/// <summary>
		/// Removes the drag drop adorner from the layer.
		/// </summary>
		public void RemoveDragDropAdorner()
		{
			if (this._dragDropAdorner != null)
			{
				AdornerLayer.GetAdornerLayer(this).Remove(this._dragDropAdorner);
				this._dragDropAdorner = null;
			}
		}

		private void canvas_DragEnter(object sender, DragEventArgs e)
		{
			// While a dialog is open or the file dialog service is busy, the drag is refused and
			// no adorner is shown.
			if (MessageDialogs.GetDialogOpen() || FileDialogService.GetIsBusy())
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string fileOrFolderName;
				ImageSource imgSrc;
				FileSystemActionHelper.GetDragDropInfo((string[])e.Data.GetData(DataFormats.FileDrop), out fileOrFolderName, out imgSrc);
				this.AddDragDropAdorner(imgSrc, fileOrFolderName);
				e.Handled = true;
			}			
		}

		private void canvas_DragLeave(object sender, DragEventArgs e)
		{
			this.RemoveDragDropAdorner();
			e.Handled = true;
		}

		private void canvas_DragOver(object sender, DragEventArgs e)
		{
			if (MessageDialogs.GetDialogOpen() || FileDialogService.GetIsBusy())
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}

			// File drops show Copy only when the helper reports that they can be opened; for other
			// data Effects is left unchanged.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.None;
				if (FileSystemActionHelper.CanFolderOrFilesBeOpened((string[])e.Data.GetData(DataFormats.FileDrop)))
					e.Effects = DragDropEffects.Copy;
			}

			e.Handled = true;
		}

		private void canvas_Drop(object sender, DragEventArgs e)
		{
			// Unlike DragEnter and DragOver, Drop also refuses in analysis mode; the adorner is
			// removed on every path.
			if (MessageDialogs.GetDialogOpen() || FileDialogService.GetIsBusy() || this.WorkArea.AnalysisMode == true)
			{
				this.RemoveDragDropAdorner();
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}

			this.RemoveDragDropAdorner();
			// The drop point is taken in canvas coordinates and passed to the application control
			// with the paths.
			var pt = e.GetPosition(this.canvas);
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var filesAndFolders = (string[])e.Data.GetData(DataFormats.FileDrop);
				this.WorkArea.AppControl.HandleFilesDrop(filesAndFolders, pt);
				e.Handled = true;
			}
		}

		#endregion Misc functionality

		#region Save And Restore Settings

		public void ReadSettings()
		{
			// Neither value redraws anything here; the zoom setter only updates the helpers'
			// profile, so a Refresh is needed for the canvas to show it.
			this.ZoomLevel = Global.Configuration.ModuleDiagramConfiguration.ModuleDiagramZoomLevel;
			this.DependencyMode = Global.Configuration.ModuleDiagramConfiguration.ModuleDiagramDependencyMode;
		}

		public void SaveSettings()
		{
			// Copies the current zoom level and dependency mode into the shared configuration
			// object.
			Global.Configuration.ModuleDiagramConfiguration.ModuleDiagramZoomLevel = this.ZoomLevel;
			Global.Configuration.ModuleDiagramConfiguration.ModuleDiagramDependencyMode = this.DependencyMode;
		}

		#endregion Save And Restore Settings

		/// <summary>
		/// Raised from the SelectedGroupControl setter and whenever a group control reports a
		/// selection change.
		/// </summary>
		public event EventHandler? SelectionChanged;

		protected virtual void OnSelectionChanged()
		{
			this.SelectionChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
