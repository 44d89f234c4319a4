/*
 * Lays out one diagram group's tables on a canvas and lets the user drag them, keeping each
 * Table's stored position in zoom-independent units through the current size profile. A left press
 * on a table selects it and records start points, a move past a small threshold turns into a drag,
 * and each drag step writes the position back to the model and refits the group's size. It then
 * refreshes the diagram's connectors and indicators and marks the project changed. The group's
 * context menu commands are registered when the control loads and are dispatched by name.
 * Initialize must be called after the constructor has set Group and ModuleDiagram, because adding
 * tables reads the diagram's zoom level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;

namespace Morph.Workflow.ModuleDiagram
{
    internal partial class GroupControl : UserControl
    {
        #region Constants

        /// <summary>
        /// Minimum content size used by CalculateFitSize, so a group with no tables still gets a
        /// width of 100 plus the margin plus 3, and a height of 70.
        /// </summary>
        private const int DefaultWidth = 100;
        private const int DefaultHeight = 70;

        /// <summary>
        /// Distance in both axes that the pointer must travel after a press before the press counts
        /// as a drag, so a plain click does not nudge a table.
        /// </summary>
        private const int BigMouseMoveDelta = 3;

        #endregion

        #region Command names

        /// <summary>
        /// These names are the keys under which the menu items are registered and the values the
        /// can-execute and executed handlers switch on, so all three places must agree.
        /// </summary>
        public const string GoToCommandName = "GoTo";
        public const string RenameCommandName = "Rename";
        public const string RemoveCommandName = "Remove";

        #endregion

        #region Fields

        /// <summary>
        /// Pointer position at the press, in this control's coordinates; null means no press is
        /// active, and MouseMove then does nothing.
        /// </summary>
        private Point? _ptStartMove;
        /// <summary>
        /// Canvas position of the pressed table at the moment of the press; the drag adds the
        /// pointer offset to it.
        /// </summary>
        private Point? _ptStartPos;
        /// <summary>
        /// Stays None until the drag passes the threshold; Move turns on the dashed guide that
        /// canvas_Render draws.
        /// </summary>
        private MouseOperation _mouseOperation;

        private Group _group;
        private bool _isSelected;
        private TableControl _selectedTableControl;

        /// <summary>
        /// Every conversion between model and canvas units, and every margin and row height, comes
        /// from this profile; SetZoomLevel replaces it.
        /// </summary>
        private SizeProfile _zoomPreset = SizeProfile.GetNormalProfile();

        #endregion

        #region Constructors

        public GroupControl()
        {
            InitializeComponent();
        }

        public GroupControl(Group group, ModuleDiagramControl moduleDiagram) : this()
        {
            Group = group;
            ModuleDiagram = moduleDiagram;
        }

        #endregion

        #region Public Properties

        public ModuleDiagramControl ModuleDiagram { get; private set; }

        #endregion

        #region Private Properties

        private int HorizontalConnectorMargin
        {
            get { return _zoomPreset.GetGap(); }
        }

        private int VerticalConnectorMargin
        {
            get { return _zoomPreset.GetPadding(); }
        }

        /// <summary>
        /// The lowest left and top a dragged table may take, so tables never enter the margin strip
        /// at the canvas's left and top.
        /// </summary>
        private int MinX
        {
            get { return HorizontalConnectorMargin; }
        }

        private int MinY
        {
            get { return VerticalConnectorMargin; }
        }

        #endregion

        #region Functions

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            CommandManager.Clear3();
        }

        /// <summary>
        /// Creates a table control for each table, sizes the group to fit, then stacks the tables
        /// just under the go-to button so the button stays clickable above them.
        /// </summary>
        public void Initialize()
        {
            if (Group != null)
            {
                foreach (var tbl in Group.Tables)
                    AddTableControl(tbl);
            }
            CalculateFitSize();

            foreach (var tc in TableControls)
                Panel.SetZIndex(tc, int.MaxValue - 10);
            Panel.SetZIndex(btnGoTo, int.MaxValue);
        }

        /// <summary>
        /// Converts the table's model position into canvas units and shifts it by the margins. The
        /// width is the larger of the stored width and the width the content needs, so with a
        /// stored 80 and a fit width of 120 the control is 120 wide. The group is not refitted
        /// here; Initialize calls CalculateFitSize after all tables are added.
        /// </summary>
        public TableControl AddTableControl(Table tbl)
        {
            var tc = new TableControl(tbl, this);
            canvas.Children.Add(tc);
            tc.SetZoomLevel(ModuleDiagram.ZoomLevel);

            tc.Left = _zoomPreset.ToUnits(tbl.Left) + HorizontalConnectorMargin;
            tc.Top = _zoomPreset.ToUnits(tbl.Top) + VerticalConnectorMargin;
            var w1 = _zoomPreset.ToUnits(tbl.Width);
            var w2 = tc.GetFitWidth();
            tc.Width = (w1 < w2 ? w2 : w1);

            tc.MouseDown += tableControl_MouseDown;
            tc.MouseMove += tableControl_MouseMove;
            tc.MouseUp += tableControl_MouseUp;
            return tc;
        }

        /// <summary>
        /// Gets the maximum width of the control that covers all content.
        /// </summary>
        public double FullExtentWidth
        {
            get
            {
                // Indicator labels for this group can reach past the control's own bounds; the
                // largest right edge among them wins. For example, ActualWidth 200 and a label at
                // left 180 that is 50 wide give 230. With no labels the result is ActualWidth.
                var extents = ModuleDiagram.DependencyIndicatorManager.GetHighlightsForGroup(this);
                double w = 0;
                if (extents.Any())
                    w = extents.Max(b => Canvas.GetLeft(b.GetLabelBorder()) + b.GetLabelBorder().ActualWidth);
                return (ActualWidth < w ? w : ActualWidth);
            }
        }

        /// <summary>
        /// Gets the maximum height of the control that covers all content.
        /// </summary>
        public double FullExtentHeight
        {
            get
            {
                var extents = ModuleDiagram.DependencyIndicatorManager.GetHighlightsForGroup(this);
                double h = 0;
                if (extents.Any())
                    h = extents.Max(b => Canvas.GetTop(b.GetLabelBorder()) + b.GetLabelBorder().ActualHeight);
                return (ActualHeight < h ? h : ActualHeight);
            }
        }

        private void SetGoToButtonPlacement()
        {
            // Keeps the button one unit inside the canvas's top-right corner; this is called on
            // resize and on hover because the canvas width can change.
            Canvas.SetLeft(btnGoTo, canvas.ActualWidth - btnGoTo.Width - 1);
            Canvas.SetTop(btnGoTo, 1);
        }

        #region Event Handlers

        private void tableControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var tc = (TableControl) sender;
            // Selection happens for any button before the left-button handling.
            ModuleDiagram.SelectedTableControl = tc;

            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                    ModuleDiagram.NavigateToTable(tc.Table);
                else
                {
                    // Capturing the mouse keeps MouseMove and MouseUp coming to this table even
                    // when the pointer leaves it during a fast drag.
                    tc.CaptureMouse();
                    // The pointer is stored in this control's coordinates rather than the table's,
                    // because the table itself moves during the drag and would shift its own
                    // frame.
                    _ptStartMove = tc.TranslatePoint(e.GetPosition(tc), this);
                    _ptStartPos = new Point(Canvas.GetLeft(tc), Canvas.GetTop(tc));
                    canvas.InvalidateVisual();
                }
            }
        }

        private void tableControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (_ptStartMove == null) return;

            var tc = (TableControl) sender;
            var pt = tc.TranslatePoint(e.GetPosition(tc), this);
            // Until the threshold is passed nothing moves; once it is passed, the operation stays
            // Move for the rest of this press, and the invalidation draws the guide rectangle.
            if (_mouseOperation != MouseOperation.Move)
            {
                if (!WpfHelpers.IsDragBeyondThreshold(_ptStartMove.Value, pt, BigMouseMoveDelta, BigMouseMoveDelta)) return;
                _mouseOperation = MouseOperation.Move;
                canvas.InvalidateVisual();
            }

            if (pt.X < MinX) pt.X = MinX;
            if (pt.Y < MinY) pt.Y = MinY;

            // The new position is the start position plus the pointer's travel, truncated to int
            // and clamped to the minimums. For example, a start of (50,40), a press at (60,45) and
            // a pointer at (75,43) give x = 75 - 60 + 50 = 65 and y = 43 - 45 + 40 = 38.
            int x = (int)pt.X - (int) _ptStartMove.Value.X + (int) _ptStartPos.Value.X;
            if (x < MinX) x = MinX;
            int y = (int)pt.Y - (int) _ptStartMove.Value.Y + (int) _ptStartPos.Value.Y;
            if (y < MinY) y = MinY;

            // Returning when the position is unchanged avoids refitting and redrawing every
            // connector on moves that round to the same unit.
            if (tc.Left == x && tc.Top == y) return;

            Canvas.SetLeft(tc, x);
            Canvas.SetTop(tc, y);
            // This is the inverse of AddTableControl: the margin is removed, then the value is
            // converted back to model units, so the stored position does not depend on the zoom
            // level.
            tc.Table.Left = _zoomPreset.FromUnits(x - HorizontalConnectorMargin);
            tc.Table.Top = _zoomPreset.FromUnits(y - VerticalConnectorMargin);

            CalculateFitSize();
            ModuleDiagram.ConnectorManager.RefreshConnectors();
            ModuleDiagram.DependencyIndicatorManager.RefreshAll();
            WorkArea.Project.IsChanged = true;
        }

        /// <summary>
        /// Clearing the start points makes later moves return at once, and resetting the operation
        /// before invalidating removes the dashed guide.
        /// </summary>
        private void tableControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ((TableControl) sender).ReleaseMouseCapture();
            this._ptStartMove = null;
            this._ptStartPos = null;
            canvas.InvalidateMeasure();
            _mouseOperation = MouseOperation.None;
            canvas.InvalidateVisual();
        }

        private void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            // The guide is only drawn while a drag is in progress.
            if (_mouseOperation != MouseOperation.Move) return;

            var dc = e.Object;
            var pen = new Pen(Brushes.LightGray, 1.0) {DashCap = PenLineCap.Round, DashStyle = new DashStyle(new DoubleCollection {4, 4}, 0)};
            // The half-unit offset places the one-unit-wide dashed lines on pixel centres so they
            // render sharp.
            const double offset = 0.5;
            double x1 = HorizontalConnectorMargin - offset;
            double x2 = canvas.ActualWidth - HorizontalConnectorMargin - offset;
            double y1 = VerticalConnectorMargin - offset;
            double y2 = canvas.ActualHeight - offset;
            dc.DrawLine(pen, new Point(x1, y1), new Point(x1, y2));
            dc.DrawLine(pen, new Point(x1, y1), new Point(x2, y1));
            dc.DrawLine(pen, new Point(x2, y1), new Point(x2, y2));
            dc.DrawLine(pen, new Point(x1, y2), new Point(x2, y2));
        }

        /// <summary>
        /// A double click opens the group. A single click counts as a workspace click only when the
        /// bare canvas, not a table on it, is under the pointer; it then clears the table
        /// selection. A right click selects this group.
        /// </summary>
        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                    ModuleDiagram.NavigateToGroup(Group);
                else if (Mouse.DirectlyOver == canvas)
                {
                    SelectedTableControl = null;
                    OnWorkspaceMouseDown(e);
                }
            }
            else if (e.ChangedButton == MouseButton.Right)
                ModuleDiagram.SelectedGroupControl = this;
        }

        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves over child tables are not forwarded, so workspace listeners only see the
            // pointer over empty canvas.
            if (Mouse.DirectlyOver == canvas)
                OnWorkspaceMouseMove(e);
        }

        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.DirectlyOver == canvas)
                OnWorkspaceMouseUp(e);
        }

        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetGoToButtonPlacement();
        }

        private void bdrContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            // On hover, the border switches to the highlighted brush and the go-to button is
            // repositioned before it is shown.
            bdrContainer.BorderBrush = (Brush) FindResource("Border");
            SetGoToButtonPlacement();
            WpfUtil.SetVisibility(true, btnGoTo);
        }

        private void bdrContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            bdrContainer.BorderBrush = (Brush) FindResource("GroupControl.ContainerBorder");
            WpfUtil.SetVisibility(false, btnGoTo);
        }

        /// <summary>
        /// Border mouse events are forwarded without the directly-over check that the canvas
        /// handlers apply.
        /// </summary>
        private void bdr_MouseDown(object sender, MouseButtonEventArgs e)
        {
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

        private void cmnuGroup_Opened(object sender, RoutedEventArgs e)
        {
            // Command states are queried again each time the context menu opens, so Remove
            // reflects the current group count.
            UpdateCommands();
        }

        private void btnGoTo_Click(object sender, RoutedEventArgs e)
        {
            ModuleDiagram.NavigateToGroup(Group);
        }

        #endregion

        #region Commands

        #region General

        /// <summary>
        /// Filled in on Loaded and cleared on Unloaded, so the commands only work while the control
        /// is in the visual tree.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        /// <summary>
        /// Runs on every Loaded event: it resets the manager, registers the three menu items under
        /// their names, attaches the handlers, and queries the initial states.
        /// </summary>
        private void InitializeCommands()
        {
            CommandManager.Reset();
            CommandManager.Register(GoToCommandName, mnuGoTo, null);
            CommandManager.Register(RenameCommandName, mnuRename, null);
            CommandManager.Register(RemoveCommandName, mnuRemove, null);

            CommandManager.SetHostElement(this);
            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));
            UpdateCommands();
        }

        public void UpdateCommands()
        {
            CommandManager.RequestAll();
        }

        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            // Only Remove can be disabled; go-to, rename and any unknown name are always reported
            // as executable.
            switch (e.GetMessage())
            {
                case GoToCommandName:
                    e.SetIsHandled(true);
                    break;
                case RenameCommandName:
                    e.SetIsHandled(true);
                    break;
                case RemoveCommandName:
                    e.SetIsHandled(CanRemove);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case GoToCommandName:
                    ModuleDiagram.NavigateToGroup(Group);
                    break;
                case RenameCommandName:
                    Rename();
                    break;
                case RemoveCommandName:
                    Remove();
                    break;
            }
        }

        #endregion

        #region Remove

        private bool CanRemove
        {
            // A module must keep at least one group, so the last remaining group cannot be
            // removed.
            get { return (ModuleDiagram.Module.Groups.Count > 1); }
        }

        /// <summary>
        /// The order matters: the group is first made the work area's selection, with the sidebar's
        /// IsSelecting flag raised around that assignment, so that RemoveSelectedTab then removes
        /// this group's tab. The diagram is rebuilt afterwards. CanRemove is checked again because
        /// execution does not pass through the can-execute check.
        /// </summary>
        private void Remove()
        {
            if (!CanRemove) return;

            WorkArea.SideBar.IsSelecting = true;
            WorkArea.SelectedGroup = Group;
            WorkArea.SideBar.IsSelecting = false;
            WorkArea.TabControl.RemoveSelectedTab();
            ModuleDiagram.Refresh();
        }

        #endregion

        #region Rename

        /// <summary>
        /// The dialog edits a copy of the name, so cancelling or keeping the same name changes
        /// nothing. A real rename updates the work area, logs, records an undo step with the old
        /// and new names, redraws the diagram, and reruns an active sidebar search. Any exception
        /// is logged and shown to the user instead of propagating.
        /// </summary>
        private void Rename()
        {
            try
            {
                string origName = Group.Name;
                string newName = origName;
                if (InputDialog.ShowDialog(ref newName, "The diagram group's new name", 0, true, false, null, null, Window.GetWindow(this)) &&
                    newName != Group.Name)
                {
                    WorkArea.RenameGroup(Group, newName);
                    Loggers.Ui.Debug("Diagram group '{0}' renamed to '{1}' for module {2}.", origName, newName, WorkArea.Module.DisplayName);

                    UndoRedoManager.Push(new RenameGroupCommand(Group, origName, newName));
                    ModuleDiagram.Refresh();
                    if (WorkArea.SideBar.IsSearching)
                        WorkArea.SideBar.Search();
                }
            }
            catch (Exception ex)
            {
                Loggers.Ui.Error(ex, "Failed to rename the diagram group.");
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        #endregion

        #endregion

        #region Table Controls

        /// <summary>
        /// Linear search by reference over the canvas's table controls; returns null when the table
        /// has no control.
        /// </summary>
        public TableControl FindTableControl(Table tbl)
        {
            foreach (var tc in TableControls)
            {
                if (tc.Table == tbl)
                    return tc;
            }
            return null;
        }

        public IEnumerable<TableControl> TableControls
        {
            // Computed fresh from the canvas children each time, in insertion order; z-index does
            // not affect this order.
            get { return canvas.Children.OfType<TableControl>(); }
        }

        #endregion

        #region Canvas

        public void CaptureMouseOnCanvas()
        {
            canvas.CaptureMouse();
        }

        public void ReleaseMouseCaptureOnCanvas()
        {
            canvas.ReleaseMouseCapture();
        }

        #endregion

        #region Positioning

        public WorkAreaControl WorkArea
        {
            get { return ModuleDiagram.WorkArea; }
        }

        public double Left
        {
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
            get { return Top + Height; }
        }

        /// <summary>
        /// Fits the group to its tables. The width is the largest table right edge, with 100 as the
        /// floor. The height is the largest table bottom plus the title length and step, with 70 as
        /// the floor. For example, a table at left 20 that is 150 wide, with a margin of 10, gives
        /// Width 20 + 150 + 10 + 3 = 183. A table at top 30 that is 60 high, with length 24 and
        /// step 4, gives Height 118. Both values are copied to the model Group.
        /// </summary>
        private void CalculateFitSize()
        {
            double w = GroupControl.DefaultWidth, h = GroupControl.DefaultHeight;

            foreach (TableControl tc in TableControls)
            {
                var x = tc.Left;
                var y = tc.Top;
                if (w < x + tc.Width)
                    w = x + tc.Width;
                if (h < y + tc.Height + _zoomPreset.GetLength() + _zoomPreset.GetStep())
                    h = y + tc.Height + _zoomPreset.GetLength() + _zoomPreset.GetStep();
            }

            Width = w + HorizontalConnectorMargin + 3;
            Height = h;

            Group.Width = Width;
            Group.Height = Height;
        }
        #endregion

        #region Zoom

        /// <summary>
        /// Swaps the profile and resizes the header rows. The selection row gets the step and the
        /// title row gets the length minus the step, so together they take exactly the length that
        /// CalculateFitSize reserves below the tables. Every table control then gets the same zoom
        /// level.
        /// </summary>
        public void SetZoomLevel(DiagramDetail zoomLevel)
        {
            _zoomPreset = SizeProfile.GetProfile(zoomLevel);
            tbName.FontSize = _zoomPreset.GetMargin();
            rowSelected.Height = new GridLength(_zoomPreset.GetStep());
            rowTitle.Height = new GridLength(_zoomPreset.GetLength() - _zoomPreset.GetStep());

            foreach (var tc in TableControls)
                tc.SetZoomLevel(zoomLevel);
        }

        #endregion

        #region Group

        /// <summary>
        /// The setter reads Name at once, so it requires a non-null group.
        /// </summary>
        public Group Group
        {
            get { return this._group; }
            set
            {
                this._group = value;
                tbName.Text = _group.Name;
            }
        }

        #endregion

        #region Selection

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                this._isSelected = value;
                // Only the selection border's visibility follows this flag.
                WpfUtil.SetVisibility(_isSelected, this.bdrSelected);
            }
        }

        /// <summary>
        /// Setting this marks only the chosen control as selected and drops every table back to the
        /// base layer. A non-null choice is lifted above the other tables but below the go-to
        /// button, scrolled into view and focused, and its connectors and indicators are refreshed.
        /// Setting null only clears the selection. SelectionChanged is raised in both cases.
        /// </summary>
        public TableControl SelectedTableControl
        {
            get { return this._selectedTableControl; }
            set
            {
                _selectedTableControl = value;

                foreach (var tc in TableControls)
                {
                    tc.IsSelected = tc == _selectedTableControl;
                    Panel.SetZIndex(tc, int.MaxValue - 10);
                }

                if (_selectedTableControl != null)
                {
                    Panel.SetZIndex(_selectedTableControl, int.MaxValue - 1);
                    Panel.SetZIndex(btnGoTo, int.MaxValue);

                    _selectedTableControl.BringIntoView();
                    _selectedTableControl.Focus();
                    ModuleDiagram.ConnectorManager.RefreshSelectedConnectors();
                    ModuleDiagram.DependencyIndicatorManager.RefreshAll();

                    // The model's table list is rebuilt in the order the table controls appear in
                    // canvas.Children.
                    var tables = Group.Tables.OrderBy(obj => canvas.Children.IndexOf(FindTableControl(obj)));
                    Group.Tables = new TableCollection(Group, tables);
                }

                OnSelectionChanged();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by the canvas and border handlers when a mouse event lands on the group's own
        /// surface rather than on a table.
        /// </summary>
        public event MouseButtonEventHandler WorkspaceMouseDown;
        public event MouseEventHandler WorkspaceMouseMove;
        public event MouseButtonEventHandler WorkspaceMouseUp;
        public event NoteChangedEventHandler Renaming;
        public event EventHandler Renamed;

        protected virtual void OnWorkspaceMouseDown(MouseButtonEventArgs e)
        {
            if (WorkspaceMouseDown != null)
                WorkspaceMouseDown(this, e);
        }

        protected virtual void OnWorkspaceMouseMove(MouseEventArgs e)
        {
            if (WorkspaceMouseMove != null)
                WorkspaceMouseMove(this, e);
        }

        protected virtual void OnWorkspaceMouseUp(MouseButtonEventArgs e)
        {
            if (WorkspaceMouseUp != null)
                WorkspaceMouseUp(this, e);
        }

        protected virtual void OnRenaming(ValueChangingEventArgs e)
        {
            if (Renaming != null)
                Renaming(this, e);
        }

        protected virtual void OnRenamed()
        {
            if (Renamed != null)
                Renamed(this, EventArgs.Empty);
        }

        public event CancelObjectEventHandler SelectionChanging;
        public event EventHandler SelectionChanged;

        protected virtual void OnSelectionChanging(CancelObjectEventArgs e)
        {
            if (SelectionChanging != null)
                SelectionChanging(this, e);
        }

        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        #endregion

        #endregion
    }
}
