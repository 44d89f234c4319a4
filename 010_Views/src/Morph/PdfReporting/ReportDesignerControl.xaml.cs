/*
 * Shows one report page as a WPF canvas with one resizable control per report object, and keeps
 * the selection, the drawing order and the page's object order in step. Dragging works as a small
 * state machine: pressing a move or resize handle stores the start points and the kind of
 * operation, mouse-move handlers then update both the control's canvas position or size and the
 * report object, and mouse-up or the application losing focus resets that state. Context-menu
 * items are registered by name with a ShortcutManager, whose handlers decide visibility and
 * enabled state and pass actions on to the parent ReportPagesView. Refresh switches between a
 * fixed page-sized canvas with margins and a stretching canvas, depending on ShowPageBorders, and
 * ExportToPdf draws every control onto a PDF page. Initialize must be called first, because
 * Report, Module and Project are all derived from Page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using Table = Morph.CSContracts.Table;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;

namespace Morph.PdfReporting
{
	/// <summary>
	/// Interaction logic for ReportDesignerControl.xaml
	/// </summary>
	partial class ReportDesignerControl : UserControl
    {
        #region Fields ***************************************************************************

        /// <summary>
        /// Grid spacing in pixels used while Shift is held during a move or resize; canvas_Render
        /// draws the dot grid only when _gridStep equals this value.
        /// </summary>
        public const int LargeGridStep = 19;

        /// <summary>
        /// Drag state shared by the handle mouse-down, mouse-move and mouse-up handlers: the kind
        /// of operation in progress and, for a resize, which edge or corner is being dragged.
        /// </summary>
        private MouseOperation _mouseOperation;
        private ResizeAnchor _resizeMode;
        private ResizableReportItem _selectedObjectControl;
        /// <summary>
        /// _ptStartMove is the pointer position, in this control's coordinates, when a move
        /// started; _ptStartPos is the object's canvas Left/Top when a move or resize started. A
        /// move computes the new position as start position plus pointer delta, so both must be set
        /// before the first mouse-move.
        /// </summary>
        private Point? _ptStartMove;
        private Point? _ptStartPos;
        /// <summary>
        /// Snap step for moves and resizes: 1 means free positioning, LargeGridStep means the Shift
        /// grid.
        /// </summary>
        private int _gridStep;

        /// <summary>
        /// The names below are the keys under which InitializeCommands registers the menu items,
        /// and the values that the can-execute, visibility and executed handlers switch on.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();
        public const string AddReportObjectCommandName = "AddReportObject";
        public const string AddLayoutObjectCommandName = "AddLayoutObject";
        public const string CopyCommandName = "Copy";
        public const string PasteCommandName = "Paste";
        public const string MoveCommandName = "Move";
        public const string MoveToNewPageCommandName = "MoveToNewPage";
        /// <summary>
        /// Bound to _mnuRemove; executing it deletes the selected object.
        /// </summary>
        public const string RemoveFiltersCommandName = "Remove";

        /// <summary>
        /// Filled by InitializeContextMenu, which looks each item up by name in the XAML
        /// context-menu resources.
        /// </summary>
        private MenuItem _mnuAddReportObject;
        private MenuItem _mnuAddLayoutObject;
        private MenuItem _mnuPaste;
        private MenuItem _mnuCopy;
        private MenuItem _mnuMove;
        private MenuItem _mnuMoveToNewPage;
        private MenuItem _mnuRemove;
        
        /// <summary>
        /// At most one adorner exists at a time: AddDragDropAdorner creates it only while this is
        /// null, and RemoveDragDropAdorner sets it back to null.
        /// </summary>
        private MessageAdorner _dragDropAdorner;

        /// <summary>
        /// Created on first use and frozen by MarginPen and WorkspaceBrush, so canvas_Render reuses
        /// the same instances on every repaint.
        /// </summary>
        private Pen _penMargin;
        private Brush _workspaceBrush;

        #endregion



        #region Constructors *********************************************************************

        public ReportDesignerControl()
        {
            // Must run before InitializeContextMenu, which looks up menu items in the resources
            // this loads.
            this.InitializeComponent();
            this.InitializeContextMenu();
            // A drag that is still running when the app loses focus would never get its mouse-up.
            // This resets the state so a stale Move or Resize cannot go on. The handler is
            // attached to the application while the control is loaded.
            EventHandler onDeactivated = delegate { this.CancelMouseOperation(); };
            this.Loaded += (s, e) => System.Windows.Application.Current.Deactivated += onDeactivated;
            this.Unloaded += (s, e) => System.Windows.Application.Current.Deactivated -= onDeactivated;
        } 

        #endregion



        #region Event members ********************************************************************

        /// <summary>
        /// Tunnelling handler, so it runs before any child sees the press: a pending edit in the
        /// pages view is committed before selection or dragging changes what is being edited.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            this.ReportTabControl.CommitEditing();
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CommandManager.Clear3();
        }

        /// <summary>
        /// Runs on every Loaded, and Reset is called before anything is registered. It maps each
        /// command name to its menu item and then attaches the three handlers for enabled state,
        /// visibility and execution. The menu fields must already be filled by
        /// InitializeContextMenu.
        /// </summary>
        private void InitializeCommands()
        {
            this.CommandManager.Reset();

            // define commands => bind UI elements to command names
            this.CommandManager.Register(AddReportObjectCommandName, _mnuAddReportObject, null);
            this.CommandManager.Register(AddLayoutObjectCommandName, _mnuAddLayoutObject, null);
            this.CommandManager.Register(CopyCommandName, _mnuCopy, null);
            this.CommandManager.Register(PasteCommandName, _mnuPaste, null);
            this.CommandManager.Register(MoveCommandName, _mnuMove, null);
            this.CommandManager.Register(MoveToNewPageCommandName, _mnuMoveToNewPage, null);
            this.CommandManager.Register(RemoveFiltersCommandName, _mnuRemove, null);

            this.CommandManager.SetHostElement(this);
            this.CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            this.CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(commandManager_CommandIsVisible));
            this.CommandManager.AddTriggeredHandler(new CommandExecutedHandler(this.commandManager_CommandExecuted));
        }

        /// <summary>
        /// Move and MoveToNewPage are exclusive: exactly one of them is shown, depending on whether
        /// the pages view reports another page the object can move to. Any other command name
        /// leaves the event unchanged.
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            switch (e.GetMessage())
            {
                case MoveCommandName: 
                    e.SetProceed(this.ReportTabControl.CanMoveObjectToOtherPage());
                    break;

                case MoveToNewPageCommandName: 
                    e.SetProceed(!this.ReportTabControl.CanMoveObjectToOtherPage());
                    break;
            }
        }

        /// <summary>
        /// Asks the manager to query every registered command again; both context menus call this
        /// when they open, so their items match the current selection.
        /// </summary>
        public void UpdateCommands()
        {
            this.CommandManager.RequestAll();
        }

        /// <summary>
        /// Copy and Remove need a selected object, and Paste asks the pages view. Move and
        /// MoveToNewPage use the same exclusive test as for visibility. Both add commands and any
        /// unlisted name are always enabled.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case AddReportObjectCommandName:
                    e.SetIsHandled(true);
                    break;
                case AddLayoutObjectCommandName:
                    e.SetIsHandled(true);
                    break;
                case CopyCommandName:
                    e.SetIsHandled(this.ReportTabControl.GetSelectedObject() != null);
                    break;
                case PasteCommandName:
                    e.SetIsHandled(this.ReportTabControl.CanPasteObject());
                    break;
                case MoveCommandName:
                    e.SetIsHandled(this.ReportTabControl.CanMoveObjectToOtherPage());
                    break;
                case MoveToNewPageCommandName:
                    e.SetIsHandled(!this.ReportTabControl.CanMoveObjectToOtherPage());
                    break;
                case RemoveFiltersCommandName:
                    e.SetIsHandled(this.ReportTabControl.GetSelectedObject() != null);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// Add and Paste place the new object at the pointer's current position relative to the
        /// canvas, read at the moment the command runs. All other actions go to the pages view or
        /// to the sidebar.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                case AddReportObjectCommandName:
                    this.ReportTabControl.AddTableAt(Mouse.GetPosition(this.canvas));
                    break;
                case AddLayoutObjectCommandName:
                    this.ReportTabControl.GetWorkArea().SideBar.ActivateLayoutObjectSelector();
                    break;
                case CopyCommandName:
                    this.ReportTabControl.CopyObject();
                    break;
                case PasteCommandName:
                    this.ReportTabControl.PasteObjectAt(Mouse.GetPosition(this.canvas));
                    break;
                case MoveCommandName:
                    this.ReportTabControl.MoveObjectToExistingPage();
                    break;
                case MoveToNewPageCommandName:
                    this.ReportTabControl.MoveObjectToNewPage(false);
                    break;
                case RemoveFiltersCommandName:
                    this.ReportTabControl.DeleteSelectedObject();
                    break;
            }
        }

        /// <summary>
        /// Selection by model object. The getter maps the selected control back to its report
        /// object. The setter looks up the control for the object, which is null when it has none
        /// on this canvas, and routes through SelectedObjectControl.
        /// </summary>
        public ReportObject SelectedObject
        {
            get { return _selectedObjectControl?.GetReportObject(); }
            set { this.SelectedObjectControl = this.FindObjectControlByReportObject(value); }
        }

        /// <summary>
        /// Setting the control that is already selected does nothing and raises no events.
        /// Otherwise SelectionChanging is raised with the new control while the old one is still
        /// stored, and then IsSelected is updated on every control so that only the new one is
        /// marked.
        /// </summary>
        public ResizableReportItem SelectedObjectControl
        {
            get { return _selectedObjectControl; }
            set
            {
                if (_selectedObjectControl == value) return;

                this.OnSelectionChanging(new CancelObjectEventArgs(value));

                _selectedObjectControl = value;

                this.ReportObjectControls.ForEach(objCtl => objCtl.IsSelected = (objCtl == _selectedObjectControl));

                // bring to front - otherwise the selected control can hide at z-scale by the other controls on top (painter algorithm)
                if (_selectedObjectControl != null)
                {
                    // Removing and re-adding moves the control to the end of Children, where it is
                    // drawn last and therefore on top.
                    this.canvas.Children.Remove(_selectedObjectControl);
                    this.canvas.Children.Add(_selectedObjectControl);
                }

                // align the order of ReportObjects of page to the rendering order in the canvas
                var objectsInZOrder = this.Page.ReportObjects.OrderBy(obj => this.canvas.Children.IndexOf(this.FindObjectControlByReportObject(obj)));
                // Sorting by canvas index makes the page's ReportObjects order match the drawing
                // order, so the object brought to front also becomes the last one in the model.
                this.Page.ReportObjects = new ReportObjectCollection(this.Page, objectsInZOrder);

                this.OnSelectionChanged();
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when no control shows the object and throws if two controls
        /// do, so each report object may have at most one control; ShowReportObjects checks for an
        /// existing control before adding one.
        /// </summary>
        public ResizableReportItem FindObjectControlByReportObject(ReportObject obj)
        {
            return this.ReportObjectControls.SingleOrDefault(b => b.GetReportObject() == obj);
        }

        public List<ReportTablePresenter> FindTableControlsByTable(Table tbl)
        {
            // More than one ReportTable can wrap the same table, so this returns every table
            // control whose ReportTable refers to it.
            return this.ReportTableControls.Where(b => b.GetReportObject() is ReportTable reportTable && reportTable.Table == tbl).ToList();
        }

        public ReportPagesView ReportTabControl
        {
            // Looks up the nearest ReportPagesView ancestor on every access instead of caching it.
            get { return WpfUtil.FindParentByType<ReportPagesView>(this); }
        }

        /// <summary>
        /// Returns all object controls currently visible in the designer canvas.
        /// </summary>
        public List<ResizableReportItem> ReportObjectControls
        {
            // Every access builds a new list from the canvas children, so callers can remove
            // controls while working through it.
            get { return this.canvas.Children.OfType<ResizableReportItem>().ToList(); }
        }
        
        public List<ReportTablePresenter> ReportTableControls
        {
            get { return this.canvas.Children.OfType<ReportTablePresenter>().ToList(); }
        }

        /// <summary>
        /// If object control is present in the window (hence visible), it is removed.
        /// </summary>
        public void RemoveReportObject(ReportObject reportObject)
        {
            // A null object is ignored. Every handler that AddReportObjectControl attached is
            // detached before the control leaves the canvas.
            if (reportObject != null)
            {
                var objCtl = this.FindObjectControlByReportObject(reportObject);
                if (objCtl != null)
                {
                    if (objCtl is ReportTablePresenter tc) tc.RemoveItemChanged(new ObjectEventHandler<int>(reportTableControl_ColumnResized));
                    objCtl.MouseDown -= objectControl_PreviewMouseDown;
                    objCtl.RemoveMoveStarted(objectControl_MoveHandleMouseDown);
                    objCtl.RemoveMoveDragged(objectControl_MoveHandleMouseMove);
                    objCtl.RemoveMoveEnded(objectControl_MoveHandleMouseUp);
                    objCtl.RemoveResizeStarted(objectControl_SizeHandleMouseDown);
                    objCtl.RemoveResizeEnded(objectControl_SizeHandleMouseUp);
                    this.canvas.Children.Remove(objCtl);
                }

                // Checked after the removal: _selectedObjectControl still refers to the removed
                // control, so SelectedObject still returns its report object and the selection
                // gets cleared.
                if (this.SelectedObject == reportObject)
                    this.SelectedObjectControl = null;
            }
        }

        /// <summary>
        /// Adds the control and by default selects it, which also brings it to front, reorders the
        /// page's objects and raises the selection events.
        /// </summary>
        public ResizableReportItem AddReportObject(ReportObject reportObject, bool select = true)
        {
            var newControl = this.AddReportObjectControl(reportObject);

            if (select)
                this.SelectedObjectControl = newControl;

            return newControl;
        }

        /// <summary>
        /// Picks the control type from the report object's runtime type, wires the mouse and handle
        /// events, sizes and places the control from the object's Width, Height, Left and Top, and
        /// gives it the report-object context menu. It does not select the control; AddReportObject
        /// does that.
        /// </summary>
        public ResizableReportItem AddReportObjectControl(ReportObject reportObject)
        {
            ResizableReportItem objControl = null;

            // create the control matching the kind of report object
            if (reportObject is ReportTable reportTable)
            {
                var tableControl = new ReportTablePresenter(reportTable);
                // Only table controls report column resizes, and each one marks the project as
                // changed.
                tableControl.AddItemChanged(new ObjectEventHandler<int>(reportTableControl_ColumnResized));
                objControl = tableControl;
            }
            else if (reportObject is ReportText reportText)
            {
                objControl = new TextReportItemControl(reportText);
            }
            else if (reportObject is ReportTitle reportTitle)
            {
                objControl = new TitleControl(reportTitle);
            }
            else if (reportObject is ReportImage reportImage)
            {
                objControl = new ReportImageElement(reportImage);
            }

            // main events
            objControl.MouseDown += objectControl_PreviewMouseDown;

            // additional custom events
            objControl.AddMoveStarted(objectControl_MoveHandleMouseDown);
            objControl.AddMoveDragged(objectControl_MoveHandleMouseMove);
            objControl.AddMoveEnded(objectControl_MoveHandleMouseUp);
            objControl.AddResizeStarted(objectControl_SizeHandleMouseDown);
            objControl.AddResizeEnded(objectControl_SizeHandleMouseUp);

            // set reportObject size and location
            objControl.Width = reportObject.Width;
            objControl.Height = reportObject.Height;
            Canvas.SetLeft(objControl, reportObject.Left);
            Canvas.SetTop(objControl, reportObject.Top);
            this.canvas.Children.Add(objControl);
            objControl.ContextMenu = (ContextMenu)this.FindResource("cmnuReportObject");

            return objControl;
        }

        public void Initialize(ReportPage page)
        {
            // Replaces every control on the canvas with controls for the new page; Page, and
            // everything derived from it, is set only here.
            this.Page = page;
            this.ShowReportObjects();
        }

        public void Clear()
        {
            // Runs from the end and reads ReportObjectControls again on every pass; each removal
            // shrinks the list by one, so index i always falls inside the fresh list.
            for (int i = this.ReportObjectControls.Count - 1; i >= 0 ; i--)
                this.RemoveReportObject(this.ReportObjectControls[i].GetReportObject());
        }

        private void ShowReportObjects()
        {
            this.Clear();

            // Controls are added in the page's order, so objects later in ReportObjects are drawn
            // on top.
            foreach (ReportObject ro in this.Page.ReportObjects)
            { 
                if (this.FindObjectControlByReportObject(ro) == null) // display only objects that are not yet in the canvas
                    this.AddReportObjectControl(ro);
            }
        }
        #endregion



        #region InitializeContextMenu

        /// <summary>
        /// Menu items are found by their x:Name inside two resources: cmnuFixed for the empty
        /// canvas and cmnuReportObject for objects.
        /// </summary>
        private void InitializeContextMenu()
        {
            // add report object
            ContextMenu fixedContextMenu = (ContextMenu)this.FindResource("cmnuFixed");
            _mnuPaste = (MenuItem)LogicalTreeHelper.FindLogicalNode(fixedContextMenu, "mnuPaste");
            _mnuAddReportObject = (MenuItem)LogicalTreeHelper.FindLogicalNode(fixedContextMenu, "mnuAddReportObject");
            _mnuAddLayoutObject = (MenuItem)LogicalTreeHelper.FindLogicalNode(fixedContextMenu, "mnuAddLayoutObject");

            // report object
            ContextMenu reportObjectContextMenu = (ContextMenu)this.FindResource("cmnuReportObject");
            _mnuCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(reportObjectContextMenu, "mnuCopyReportObject");
            _mnuMove = (MenuItem)LogicalTreeHelper.FindLogicalNode(reportObjectContextMenu, "mnuMove");
            _mnuMoveToNewPage = (MenuItem)LogicalTreeHelper.FindLogicalNode(reportObjectContextMenu, "mnuMoveToNewPage");
            _mnuRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(reportObjectContextMenu, "mnuRemoveReportObject");
        }

        /// <summary>
        /// Both menus refresh command states as they open, so items are enabled and shown according
        /// to the current selection and clipboard.
        /// </summary>
        private void cmnuCanvas_Opened(object sender, RoutedEventArgs e)
        {
            // update the menu items
            this.UpdateCommands();
        }

        private void cmnuReportObject_Opened(object sender, RoutedEventArgs e)
        {
            // update the menu items
            this.UpdateCommands();
        }
        #endregion



        #region Object events

        /// <summary>
        /// Any column resize in a table counts as an unsaved change.
        /// </summary>
        private void reportTableControl_ColumnResized(object sender, ObjectEventArgs<int> e)
        {
            if (this.Project != null)
                this.Project.IsChanged = true;
        }

        /// <summary>
        /// Attached to MouseDown on every object control by AddReportObjectControl.
        /// </summary>
        private void objectControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ResizableReportItem objCtl = (ResizableReportItem)sender;
            this.SelectedObjectControl = objCtl;

            // change the sidebar from layout selector to attributes => needs to happen before F2 key call "rename attribute" is issued
            if (this.WorkArea != null && !this.WorkArea.SideBar.IsAttributeSelectorActivated())
                this.WorkArea.SideBar.ActivateAttributes();
            
            e.Handled = true; // keep location constant, don't start dragging to unmark the selected control with another click
        }

        /// <summary>
        /// Paint handler for the canvas, which passes in its DrawingContext. Nothing is drawn until
        /// the page belongs to a project.
        /// </summary>
        private void canvas_Render(object sender, ObjectEventArgs<DrawingContext> e)
        {
            if (this.Project == null) return;

            DrawingContext dc = e.Object;
            
            // draw page boundary, and external area
            if (this.Report.ShowPageBorders)
            {
                // white area
                Size actualSize = PageLayoutHelper.GetPrintableArea(this.Report.PageSetup.Size, this.Page.ActualPageSetup.Orientation, this.Page.ActualPageSetup.Margin);
                double width = PageLayoutHelper.ConvertUnitsToPixels(actualSize.Width);
                double height = PageLayoutHelper.ConvertUnitsToPixels(actualSize.Height);
                // The half-pixel offset puts the 1-pixel dashed border on pixel centres, so it
                // renders sharp.
                dc.DrawRectangle(Brushes.White, this.MarginPen, new Rect(.5, .5, width, height));

                // grey area on the outer sides
                double marginWpf = PageLayoutHelper.ConvertUnitsToPixels(PageLayoutHelper.GetMarginInches(this.Page.ActualPageSetup.Margin));
                // The gray strips start at the page's right and bottom edges in canvas
                // coordinates, which are the page size minus one margin, because Refresh places
                // the canvas after the left and top margin. Example: a page 800 pixels wide with a
                // 40-pixel margin starts the right strip at x = 760 and fills any canvas width
                // beyond that; if the canvas ends there, nothing is drawn.
                Size size = PageLayoutHelper.GetOrientedPageSize(this.Report.PageSetup.Size, this.Page.ActualPageSetup.Orientation);
                double totalWidth = PageLayoutHelper.ConvertUnitsToPixels(size.Width);
                double totalHeight = PageLayoutHelper.ConvertUnitsToPixels(size.Height);
                var rightWidth = this.canvas.ActualWidth - (totalWidth - marginWpf);
                if (rightWidth > 0) dc.DrawRectangle(this.WorkspaceBrush, null, new Rect(totalWidth - marginWpf, 0, rightWidth, this.canvas.ActualHeight)); // right area
                var bottomHeight = this.canvas.ActualHeight - (totalHeight - marginWpf);
                if (bottomHeight > 0) dc.DrawRectangle(this.WorkspaceBrush, null, new Rect(0, totalHeight - marginWpf, this.canvas.ActualWidth, bottomHeight)); // bottom area
            }

            // draw grid
            if (HelperUtil.IsOneOf(this._mouseOperation, MouseOperation.Move, MouseOperation.Resize) && this._gridStep == LargeGridStep)
            { 
                // One-pixel dots at every multiple of the step, starting at zero, up to the canvas
                // size; a canvas 380 pixels wide gets 21 columns (0, 19, … 380).
                for (double x = 0; x <= this.canvas.ActualWidth; x += this._gridStep)
                {
                    for (double y = 0; y <= this.canvas.ActualHeight; y += this._gridStep)
                    {
                        dc.DrawRectangle(Brushes.Gray, null, new Rect(x, y, 1, 1));
                    }
                }
            }
        }

        private void objectControl_SizeHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // sender is a Tuple of the control and the anchor being dragged, not the control
            // itself. The large grid is chosen only when Shift alone is held; the preview key
            // handlers can switch it during the drag.
            var rsctl = (Tuple<ResizableReportItem, ResizeAnchor>)sender;
            var ctl = rsctl.Item1;
            _gridStep = (Keyboard.Modifiers == ModifierKeys.Shift) ? LargeGridStep : 1;
            _resizeMode = rsctl.Item2;
            // Only the start position is stored; canvas_MouseMove works out sizes from the pointer
            // and the object's current bounds.
            _ptStartPos = new Point(Canvas.GetLeft(ctl), Canvas.GetTop(ctl));
            _mouseOperation = MouseOperation.Resize;
            canvas.InvalidateVisual();
            // Focusing the selected control, which is a child of the canvas, routes Shift presses
            // through canvas_PreviewKeyDown and canvas_PreviewKeyUp.
            this.SelectedObjectControl.Focus();
        }

        private void objectControl_SizeHandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the resize: clears the start points, lets the canvas measure again for the
            // object's new extent, and repaints without the grid now that no operation is running.
            _ptStartMove = null;
            _ptStartPos = null;
            this.canvas.InvalidateMeasure();
            _mouseOperation = MouseOperation.None;
            canvas.InvalidateVisual();
        }

        private void objectControl_MoveHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a move. The control is selected first, so the check
            // against _selectedObjectControl in objectControl_MoveHandleMouseMove passes.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            ResizableReportItem objCtl = (ResizableReportItem)sender;
            this.SelectedObjectControl = objCtl;
            // The pointer is translated into this control's coordinates, so later positions stay
            // comparable even while the object moves under the pointer.
            _ptStartMove = objCtl.TranslatePoint(e.GetPosition(objCtl), this);
            _ptStartPos = new Point(Canvas.GetLeft(objCtl), Canvas.GetTop(objCtl));
            _gridStep = (Keyboard.Modifiers == ModifierKeys.Shift) ? LargeGridStep : 1;
            _mouseOperation = MouseOperation.Move;
            canvas.InvalidateVisual();
            this.SelectedObjectControl.Focus();
        }

        /// <summary>
        /// Moves the object to the mouse location (by dragging and dropping).
        /// </summary>
        private void objectControl_MoveHandleMouseMove(object sender, MouseEventArgs e)
        {
            var objCtl = (ResizableReportItem)sender;

            // Events are ignored unless a move is running on this same control; this guard also
            // ensures _ptStartMove and _ptStartPos have been set.
            if (_mouseOperation != MouseOperation.Move || objCtl != this._selectedObjectControl)
                return;

            var p = objCtl.TranslatePoint(e.GetPosition(objCtl), this);
            if (p.X < 0) p.X = 0;
            if (p.Y < 0) p.Y = 0;

            // New position = start position + pointer delta, snapped to the grid and clamped to
            // zero. Example with step 19: a start Left of 38 and a pointer moved 20 to the right
            // give 58 before RoundToMultiple snaps it to a multiple of 19.
            int deltaX = (int)p.X - (int)_ptStartMove.Value.X;
            int x = (int)_ptStartPos.Value.X + deltaX;
            x = (int)WindowHelper.RoundToMultiple(x, _gridStep);
            if (x < 0) x = 0;

            int deltaY = (int)p.Y - (int)_ptStartMove.Value.Y;
            int y = (int)_ptStartPos.Value.Y + deltaY;
            y = (int)WindowHelper.RoundToMultiple(y, _gridStep);
            if (y < 0) y = 0;

            // Nothing changed after snapping, so the method returns before marking the project
            // changed or raising events.
            if (Canvas.GetLeft(objCtl) == x && Canvas.GetTop(objCtl) == y) return;

            bool skipLeft = false;
            bool skipTop = false;

            // system assist to set objects into a grid
            var dleft = objCtl.GetReportObject().Left % _gridStep;
            if (dleft > 0 && NumberUtil.IsBetween(deltaX, -dleft, _gridStep - dleft))
                skipLeft = true;

            var dtop = objCtl.GetReportObject().Top % _gridStep;
            if (dtop > 0 && NumberUtil.IsBetween(deltaY, -dtop, _gridStep - dtop))
                skipTop = true;

            // The canvas position and the report object are updated together, so the control and
            // the model stay in step.
            if (!skipLeft)
            {
                Canvas.SetLeft(objCtl, x);
                objCtl.GetReportObject().Left = x;
            }
            if (!skipTop)
            {
                Canvas.SetTop(objCtl, y);
                objCtl.GetReportObject().Top = y;
            }

            if (this.Project != null)
                this.Project.IsChanged = true;

            // Listeners receive the report object, not the control.
            this.OnObjectLocationSizeChanged(objCtl.GetReportObject());
        }

        /// <summary>
        /// Releases the object from mouse by dragging and dropping.
        /// </summary>
        private void objectControl_MoveHandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            _ptStartMove = null;
            _ptStartPos = null;
            this.canvas.InvalidateMeasure();
            _mouseOperation = MouseOperation.None;
            canvas.InvalidateVisual();
        }

        #endregion

        #region canvas
        private void canvas_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Shift during a drag switches to the large grid and shows it; outside a move
            // or resize the key passes through unhandled.
            if (e.Key == Key.LeftShift
             || e.Key == Key.RightShift)
            {
                // only display grid when dragging an object, not just when holding the button in general (mouse operation none would mean that in that case no control has been clicked/dragged)
                if (this._mouseOperation != MouseOperation.None)
                {
                    this._gridStep = LargeGridStep;
                    this.canvas.InvalidateVisual();

                    e.Handled = true;
                }
            }
        }

        private void canvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Shift during a drag returns to free positioning and hides the grid.
            if (e.Key == Key.LeftShift
             || e.Key == Key.RightShift)
            {
                if (this._mouseOperation != MouseOperation.None)
                {
                    this._gridStep = 1;
                    this.canvas.InvalidateVisual();

                    e.Handled = true;
                }
            }
        }

        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Object controls mark their MouseDown as handled, so a press on an empty part of the
            // canvas is what normally clears the selection here.
            this.canvas.Focus();
            this.SelectedObjectControl = null;
        }
        
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // p is in canvas coordinates, the same space as the report objects' Left and Top.
            // Moves are handled on each object; this handler deals with resizes only.
            Point p = e.GetPosition(canvas);

            // drag and drop: resize objects, object location changes in objectControl_MoveHandleMouseMove
            if (this._mouseOperation == MouseOperation.Resize)
            {
                // check for mouse down
                if (e.LeftButton != MouseButtonState.Pressed || _selectedObjectControl == null) return;

                var obj = _selectedObjectControl.GetReportObject();

                bool skipLeft = false;
                bool skipBottom = false;

                // width
                // -----
                var wo = obj.Width;
                var ol = obj.Left;
                var right = ol + wo;
                var newright = WindowHelper.RoundToMultiple(p.X, _gridStep);
                if (newright < 0) newright = 0;
                var pnewwidth = wo;

                // system assist to set objects into a grid
                if (_resizeMode == ResizeAnchor.Right || _resizeMode == ResizeAnchor.TopRight || _resizeMode == ResizeAnchor.BottomRight)
                {
                    // Assist for an off-grid right edge: a right edge of 100 with step 19 leaves a
                    // remainder of 5, so pointer offsets between -5 and 14 from the edge keep the
                    // width as it is.
                    var drigth = right % _gridStep;
                    if (drigth > 0 && NumberUtil.IsBetween((p.X - right), -drigth, _gridStep - drigth))
                        skipLeft = true;

                    if (!skipLeft)
                        pnewwidth = newright - ol;
                }

                if (_resizeMode == ResizeAnchor.Left || _resizeMode == ResizeAnchor.TopLeft || _resizeMode == ResizeAnchor.BottomLeft)
                {
                    var dleft = ol % _gridStep;
                    if (dleft > 0 && NumberUtil.IsBetween((p.X - ol), -dleft, _gridStep - dleft))
                        skipLeft = true;

                    if (!skipLeft)
                    {
                        // The new left is held between 0 and the right edge minus the value
                        // returned by GetObjectType(); the model and the canvas are updated
                        // together.
                        var newleft = newright;
                        pnewwidth = right - newleft;
                        if (newleft < 0) newleft = 0;
                        if (newleft > right - _selectedObjectControl.GetObjectType()) newleft = right - _selectedObjectControl.GetObjectType();
                        obj.Left = newleft;
                        Canvas.SetLeft(_selectedObjectControl, newleft);
                    }
                }

                // The width never drops below the value returned by GetObjectType().
                if (pnewwidth < _selectedObjectControl.GetObjectType()) pnewwidth = _selectedObjectControl.GetObjectType();

                this._selectedObjectControl.Width = pnewwidth;
                obj.Width = pnewwidth;

                // height
                // ------
                var ho = obj.Height;
                var to = obj.Top;
                var bottom = to + ho;
                var newbottom = WindowHelper.RoundToMultiple(p.Y, _gridStep);
                if (newbottom < 0) newbottom = 0;
                var pnewheight = ho;

                // system assist to set objects into a grid
                if (_resizeMode == ResizeAnchor.Bottom || _resizeMode == ResizeAnchor.BottomLeft || _resizeMode == ResizeAnchor.BottomRight)
                {
                    var dbottom = bottom % _gridStep;
                    if (dbottom > 0 && NumberUtil.IsBetween((p.Y - bottom), -dbottom, _gridStep - dbottom))
                        skipBottom = true;

                    if (!skipBottom)
                        pnewheight = newbottom - to;
                }

                if (_resizeMode == ResizeAnchor.Top || _resizeMode == ResizeAnchor.TopLeft || _resizeMode == ResizeAnchor.TopRight)
                {
                    var dtop = to % _gridStep;
                    if (dtop > 0 && NumberUtil.IsBetween((p.Y - to), -dtop, _gridStep - dtop))
                        skipBottom = true;

                    if (!skipBottom)
                    {
                        var newtop = newbottom;
                        pnewheight = bottom - newtop;
                        if (newtop < 0) newtop = 0;
                        if (newtop > bottom - _selectedObjectControl.GetObjectType()) newtop = bottom - _selectedObjectControl.GetObjectType();
                        obj.Top = newtop;
                        Canvas.SetTop(_selectedObjectControl, newtop);
                    }
                }

                if (pnewheight < _selectedObjectControl.GetObjectType()) pnewheight = _selectedObjectControl.GetObjectType();

                this._selectedObjectControl.Height = pnewheight;
                obj.Height = pnewheight;

                if (this.WorkArea != null)
                    this.WorkArea.Project.IsChanged = true;

                // Raised after every resize step with the report object, as the move handler also
                // does.
                this.OnObjectLocationSizeChanged(obj);
            }
        }
        #endregion



        #region Public methods

        /// <summary>
        /// Determines if the design contains any objects.
        /// </summary>
        public bool HasData()
        {
            // True if any control reports content; an empty canvas gives false.
            return this.ReportObjectControls.Any(b => b.HasContent());
        }


        /// <summary>
        /// Converts the page to PDF.
        /// </summary>
        /// <param name="page">The page to draw on.</param>
        /// <param name="addFreeVersionNotice">When <i>true</i>, the notice
        /// for the free version is added to the PDF document</param>
        public void ExportToPdf(PdfPage page, bool addFreeVersionNotice)
        {
            // Controls are drawn in canvas child order, so later children, including the selected
            // one brought to front, paint over earlier ones. The notice is drawn last and sits on
            // top. The XGraphics is disposed once drawing ends.
            if (this.Project == null) return;

            // draw functional controls
            using (XGraphics g = XGraphics.FromPdfPage(page))
            {
                foreach (ResizableReportItem oc in this.ReportObjectControls)
                {
                    oc.ExportToPdf(g);
                }

                // draw free version message
                if (addFreeVersionNotice)
                    FreeVersionNotice.DrawFreeVersionMessage(page, g, this.Report.PageSetup.Margin);
            }
        }

        public async Task Refresh()
        {
            // Covers three layouts: no report (the grid hidden), page borders on (a fixed-size
            // canvas offset by the margin) and page borders off (a stretching canvas with a
            // shadow).
            if (this.Report == null)
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this.grdGrid);
                this.scrollViewer.OverrideBackground((Brush)this.FindResource("WorkspaceMarginBrush"));
            }
            else
            {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, this.grdGrid);

                if (this.Report.ShowPageBorders)
                {
                    var marginWpf = PageLayoutHelper.ConvertUnitsToPixels(PageLayoutHelper.GetMarginInches(this.Page.ActualPageSetup.Margin));

                    // Row and column 0 act as the top and left margin, so the canvas origin sits
                    // where the printable area begins.
                    this.grdGrid.RowDefinitions[0].Height = new GridLength(marginWpf); // top (outside grid)
                    this.grdGrid.ColumnDefinitions[0].Width = new GridLength(marginWpf); // left (outside grid)

                    var pageSize = PageLayoutHelper.GetOrientedPageSize(this.Report.PageSetup.Size, this.Page.ActualPageSetup.Orientation);
                    var totalPageWidth = PageLayoutHelper.ConvertUnitsToPixels(pageSize.Width);
                    var totalPageHeight = PageLayoutHelper.ConvertUnitsToPixels(pageSize.Height);

                    // countour size
                    this.grdGrid.ColumnDefinitions[1].Width = new GridLength(totalPageWidth - marginWpf);
                    this.grdGrid.ColumnDefinitions[1].MaxWidth = totalPageWidth - marginWpf;
                    this.grdGrid.RowDefinitions[1].Height = new GridLength(totalPageHeight - marginWpf);
                    this.grdGrid.RowDefinitions[1].MaxHeight = totalPageHeight - marginWpf;

                    // set content position
                    this.grdGrid.Margin = new Thickness(20, 20, 0, 0);
                    this.canvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    this.canvas.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    this.canvas.MeasureEnabled = false;
                    this.canvas.Width = totalPageWidth - marginWpf;
                    this.canvas.Height = totalPageHeight - marginWpf;

                    // remove shadows
                    this.colShadow.Width = new GridLength(0);
                    this.brdShadow.Visibility = Visibility.Hidden;
                    this.scrollViewer.OverrideBackground((Brush)this.FindResource("WorkspaceMarginBrush"));
                }
                else
                {
                    // Without borders the margins collapse to zero and row and column 1 take all
                    // remaining space; a NaN width and height let the canvas size itself from the
                    // layout.
                    this.grdGrid.ColumnDefinitions[0].Width = new GridLength(0); // left (outside grid)
                    this.grdGrid.RowDefinitions[0].Height = new GridLength(0); // top (outside grid)
                    this.grdGrid.ColumnDefinitions[1].MaxWidth = double.PositiveInfinity; // contour size
                    this.grdGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star); // contour size
                    this.grdGrid.RowDefinitions[1].MaxHeight = double.PositiveInfinity; // contour size
                    this.grdGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star); // contour size

                    // set content position
                    this.grdGrid.Margin = new Thickness(0);
                    this.canvas.MeasureEnabled = true;
                    this.canvas.Width = double.NaN;
                    this.canvas.Height = double.NaN;
                    this.canvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    this.canvas.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    

                    // add shadows
                    this.colShadow.Width = new GridLength(3);
                    this.brdShadow.Visibility = Visibility.Visible;
                    this.scrollViewer.OverrideBackground((Brush)this.FindResource("SidePanelBackgroundBrush"));
                }
            }

            // Controls are refreshed one at a time, each awaited before the next one starts.
            foreach (var ctl in this.ReportObjectControls)
                await ctl.Refresh();
        }

        /// <summary>
        /// Called when the application is deactivated. With the operation set to None, the
        /// mouse-move handlers ignore later events, and the start points are cleared.
        /// </summary>
        private void CancelMouseOperation()
        {
            this._mouseOperation = MouseOperation.None;
            this._resizeMode = ResizeAnchor.None;
            this._ptStartMove = null;
            this._ptStartPos = null;
        }

        private void AddDragDropAdorner(string text, bool isActive = true)
        {
            // An existing adorner is kept, so a second call neither replaces it nor changes its
            // text.
            if (_dragDropAdorner == null)
            {
                _dragDropAdorner = new MessageAdorner(this.canvas, null, text, isActive);
                _dragDropAdorner.SetDashed(false);
                AdornerLayer.GetAdornerLayer(canvas).Add(_dragDropAdorner);
            }
        }

        private void RemoveDragDropAdorner()
        {
            if (_dragDropAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(canvas).Remove(_dragDropAdorner);
                _dragDropAdorner = null;
            }
        }

        private void canvas_DragLeave(object sender, DragEventArgs e)
        {
            // Removes the adorner once a drag leaves the canvas and marks the event handled.
            this.RemoveDragDropAdorner();
            e.Handled = true;
        }

        #endregion



        #region Public properties
        
        public WorkAreaControl WorkArea
        {
            get
            {
                // Comes from a global, not from the visual tree or the page, so it can be set even
                // while Page is null.
                return Global.WorkArea;
            }
        }

        public ReportPage Page { get; private set; }
        
        public Project Project
        {
            // Project, Module and Report come from Page through a chain of null checks, so all
            // three are null until Initialize has run.
            get { return this.Module == null ? null : this.Module.Project; }
        }

        public Module Module
        {
            get { return this.Report == null ? null : this.Report.Module; }
        }

        public Report Report
        {
            get { return this.Page == null ? null : this.Page.Report; }
        }

        private Pen MarginPen
        {
            // Built on first use and frozen: a light-gray 1-pixel pen with dashes of 3 on and 3
            // off for the page border.
            get
            {
                if (_penMargin == null)
                {
                    _penMargin = new Pen(Brushes.LightGray, 1);
                    _penMargin.DashCap = PenLineCap.Square;
                    _penMargin.DashStyle = new DashStyle(new double[] { 3, 3 }, 0);
                    _penMargin.Freeze();
                }
                return _penMargin;
            }
        }

        private Brush WorkspaceBrush
        {
            get
            {
                // The resource brush is fetched once and frozen before canvas_Render reuses it.
                if (_workspaceBrush == null)
                {
                    _workspaceBrush = (Brush)this.FindResource("WorkspaceMarginBrush");
                    _workspaceBrush.Freeze();
                }
                return _workspaceBrush;
            }
        }
        #endregion

        #region Designer update events



        /// <summary>
        /// SelectionChanging carries the control about to be selected and comes before the change;
        /// SelectionChanged comes after the IsSelected, z-order and page-order updates;
        /// ObjectLocationSizeChanged carries the report object after each move or resize step.
        /// </summary>
        public event CancelObjectEventHandler SelectionChanging;
        public event EventHandler SelectionChanged;
        public event ObjectEventHandler ObjectLocationSizeChanged;
        #endregion


        #region Event raising
        protected virtual void OnSelectionChanging(CancelObjectEventArgs e)
        {
            this.SelectionChanging?.Invoke(this, e);
        }
        protected virtual void OnSelectionChanged()
        {
            this.SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void OnObjectLocationSizeChanged(object obj)
        {
            this.ObjectLocationSizeChanged?.Invoke(this, new ObjectEventArgs(obj));
        }
        #endregion
    }
}
