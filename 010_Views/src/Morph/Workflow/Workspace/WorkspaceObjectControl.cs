/*
 * Abstract base for workspace controls that each wrap a ModelObject and show it under a TabHeader
 * title bar. Subclasses supply sizes, border handling, the action and the model object. This class
 * keeps the model's TableState, the control's Height and the title bar in step. InitializeTitleBar
 * must run before any title member is used. After that, title bar input flows through the private
 * handlers, either into the protected On methods that raise this control's public events, or into
 * state changes that also update the selected control on Workspace or WorkArea.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.Workflow.WorkArea;

using Morph.Controls.DataGrid;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

using Morph.Controls;
using AnalysisPanel;

namespace Morph.Workflow.Workspace
{
    internal abstract class WorkspaceObjectControl :
        UserControl
    {
        /// <summary>
        /// Assigned only by InitializeTitleBar; until then it is really null, and only the State
        /// setter checks for that, so Title, TitleHeight and the editing and capture members would
        /// throw.
        /// </summary>
        private TabHeader _titleBar = null!;

        /// <summary>
        /// The control can take keyboard focus but is skipped by Tab navigation and draws no focus
        /// rectangle; the selection effect is built once here for subclasses to apply.
        /// </summary>
        public WorkspaceObjectControl(WorkspaceControl workspace)
        {
            Focusable = true;
            FocusVisualStyle = null;
            IsTabStop = false;

            SelectedBorderEffect = ControlFactory.CreateSelectedBorderEffect();

            Workspace = workspace;
        }

        public WorkspaceControl Workspace { get; set; }

        public abstract ModelObject ModelObject { get; }
        public abstract int MinWidth { get; }
        public abstract int MinHeight { get; }
        public abstract void Refresh();

        public abstract bool IsSelected { get; set; }

        protected Effect SelectedBorderEffect { get; private set; }

        public abstract int MinContentHeight { get; }

        public abstract int ConnectorTop { get; }
        public abstract void HideBorder();
        public abstract void ShowBorder();
        public abstract bool UsesMetaColumn(MetaColumn metaColumn);
        public abstract ActionBase Action { get; }

        /// <summary>
        /// The State setter runs first and already sets Height for Minimized (MinHeight) and Normal
        /// (ModelObject.Height); Height is then overwritten from obj only in the Normal case. For
        /// example, a Minimized obj with MinHeight 40 ends at Height 40 and its own Height is
        /// ignored, while an Active obj keeps whatever Height the control had.
        /// </summary>
        public void SetInitialSize(ModelObject obj)
        {
            Width = obj.Width;
            State = obj.State;
            if (State == TableState.Normal)
            {
                Height = obj.Height;
            }
        }

        /// <summary>
        /// Hides UIElement.Focus rather than overriding it, so only calls made through this type
        /// reach FocusOverride; calls through a UIElement reference go straight to the base method.
        /// </summary>
        public void Focus()
        {
            FocusOverride();
        }

        /// <summary>
        /// Subclasses override this to send focus to an inner element; the default focuses the
        /// control itself and discards the bool result.
        /// </summary>
        public virtual void FocusOverride()
        {
            base.Focus();
        }

        /// <summary>
        /// The state lives on the model object, so reading it always reflects ModelObject. The
        /// setter writes the model first, then the title bar if one is attached, then resizes:
        /// Minimized shrinks to MinHeight, Normal restores the height stored on the model, and
        /// Active leaves Height as it is.
        /// </summary>
        public virtual TableState State
        {
            get
            {
                return ModelObject.State;
            }
            set
            {
                ModelObject.State = value;
                if (_titleBar != null)
                    _titleBar.SetObjectState(value);
                if (value == TableState.Minimized)
                {
                    Height = (double)MinHeight;
                }
                else if (value == TableState.Normal)
                {
                    Height = ModelObject.Height;
                }
            }
        }

        public WorkAreaControl WorkArea
        {
            get { return Workspace.WorkArea; }
        }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// Before this control is selected, a dropped set of columns that belongs to a table is
        /// shown against that table's last action. With three actions and ActiveActionIndex 1, the
        /// table's control is moved to LastAction; at index 2 nothing changes. Side bar checks are
        /// switched off only around that switch and are back on before selection changes.
        /// </summary>
        protected void HandleDropDataGridColumnsOnLegend(List<DataGridColumn> columns)
        {
            WorkArea.SideBar.SuppressSideBarChecksOnActiveActionChanges(true);
            Table? table = ControlFocusHelper.GetTableFromColumns(columns);
            if(table != null)
            {
                if(table.ActiveActionIndex != table.Actions.Count - 1)
                { 
                    var workspaceTableControl = WorkArea.FindTableControlByTable(table);
                    if (workspaceTableControl != null)
                    {
                        workspaceTableControl.SetActiveAction(table.LastAction, true);
                    }
                }
            }
            WorkArea.SideBar.SuppressSideBarChecksOnActiveActionChanges(false);
            WorkArea.SelectedObjectControl = this;
        }

        /// <summary>
        /// Returns false only when the columns match neither a table nor a dataset control; a match
        /// on either lookup gives true.
        /// </summary>
        public static bool AreColumnsFromTableOrDatasetView(List<DataGridColumn> columns)
        {
            if(ControlFocusHelper.GetTableFromColumns(columns) == null && ColumnSourceHelper.GetDatasetControlFromColumns(columns) == null)
            {
                return false;
            }
            return true;
        }

        #region private void titleBar_MouseDown(object sender, MouseButtonEventArgs e)
        private void titleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnTitleMouseDown(e);
        }
        #endregion

        #region private void titleBar_MouseMove(object sender, MouseEventArgs e)
        private void titleBar_MouseMove(object sender, MouseEventArgs e)
        {
            OnTitleMouseMove(e);
        }
        #endregion

        #region private void titleBar_MouseUp(object sender, MouseButtonEventArgs e)
        private void titleBar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OnTitleMouseUp(e);
        }
        #endregion

        #region private void titleBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        /// <summary>
        /// Preview runs before MouseDown on the title bar. A subscriber that sets Cancel marks the
        /// event handled, which stops the normal MouseDown handlers, including titleBar_MouseDown,
        /// so no drag or selection starts from that press.
        /// </summary>
        private void titleBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CancelObjectEventArgs args = new CancelObjectEventArgs(this);
            OnSelectionChanging(args);
            e.Handled = args.Cancel;
        }
        #endregion

        #region private void titleBar_Renaming(object sender, ValueChangingEventArgs e)
        /// <summary>
        /// Stamps the args with this control's model object before forwarding, so Renaming
        /// subscribers know which object is being renamed.
        /// </summary>
        private void titleBar_Renaming(object sender, ValueChangingEventArgs e)
        {
            e.Object = ModelObject;
            OnRenaming(e);
        }
        #endregion

        #region private void titleBar_Renamed(object sender, EventArgs e)
        private void titleBar_Renamed(object sender, EventArgs e)
        {
            OnRenamed();
        }
        #endregion

        #region private void titleBar_MinimizeButtonClick(object sender, EventArgs e)
        /// <summary>
        /// Wired to the title bar's EditRequested event. It selects this control and flags the
        /// project as changed; restore does not set that flag.
        /// </summary>
        private void titleBar_MinimizeButtonClick(object sender, EventArgs e)
        {
            State = TableState.Minimized;
            Workspace.SelectedObjectControl = this;
            WorkArea.Project.IsChanged = true;
        }
        #endregion

        #region private void titleBar_MaximizeButtonClick(object sender, EventArgs e)
        /// <summary>
        /// Wired to the title bar's Activated event.
        /// </summary>
        private void titleBar_MaximizeButtonClick(object sender, EventArgs e)
        {
            OpenInAnalysisView();
        }
        #endregion

        #region private void titleBar_RestoreButtonClick(object sender, EventArgs e)
        /// <summary>
        /// Wired to AlternateRequested. It returns the object to its stored height and leaves
        /// analysis mode if that mode is on.
        /// </summary>
        private void titleBar_RestoreButtonClick(object sender, EventArgs e)
        {
            State = TableState.Normal;
            Workspace.SelectedObjectControl = this;
            if (WorkArea.AnalysisMode)
                WorkArea.AnalysisMode = false;
        }
        #endregion

        #region public void StartEditingTitle()
        /// <summary>
        /// Does nothing while an edit is already running, so a second request does not restart it.
        /// </summary>
        public void StartEditingTitle()
        {
            if (IsEditingTitle == false)
                _titleBar.BeginEdit();
        }
        #endregion

        #region public bool IsEditingTitle { get; }
        public bool IsEditingTitle
        {
            get { return _titleBar.GetIsEditing(); }
        }
        #endregion

        #region public bool AcceptEditingTitle()
        /// <summary>
        /// With no edit in progress there is nothing to commit, so this counts as accepted;
        /// otherwise it returns whatever CommitEdit reports.
        /// </summary>
        public bool AcceptEditingTitle()
        {
            if (IsEditingTitle == false)
                return true;
            else
                return _titleBar.CommitEdit();
        }
        #endregion

        #region public void CancelEditingTitle()
        public void CancelEditingTitle()
        {
            if (_titleBar.GetIsEditing() == true)
                _titleBar.CancelEdit();
        }
        #endregion

        #region public void CaptureMouseOnTitle()
        public void CaptureMouseOnTitle()
        {
            _titleBar.CaptureMouse();
        }
        #endregion

        #region public void ReleaseMouseCaptureOnTitle()
        public void ReleaseMouseCaptureOnTitle()
        {
            _titleBar.ReleaseMouseCapture();
        }
        #endregion

        #region public void OpenInAnalysisView()
        /// <summary>
        /// Active leaves Height untouched. The control is selected before the work area switches to
        /// analysis mode.
        /// </summary>
        public void OpenInAnalysisView()
        {
            State = TableState.Active;
            Workspace.SelectedObjectControl = this;
            WorkArea.AnalysisMode = true;
        }
        #endregion

        #region public void ShowInModuleDiagram()
        /// <summary>
        /// Leaves analysis mode first, then switches the application to the diagram, and only then
        /// selects the model object there.
        /// </summary>
        public void ShowInModuleDiagram()
        {
            if (WorkArea.AnalysisMode)
                WorkArea.AnalysisMode = false;
            WorkArea.AppControl.SwitchToDiagramMode();
            WorkArea.ModuleDiagram.SelectedObject = ModelObject;
        }
        #endregion

        #region public string Title { get; set; }
        public string Title
        {
            get { return _titleBar.Title; }
            set { _titleBar.Title = value; }
        }
        #endregion

        /// <summary>
        /// Casting truncates the title bar's double height, so a height of 23.7 becomes 23.
        /// </summary>
        public int TitleHeight
        {
            get { return (int)_titleBar.Height; }
        }

        #region public void InitializeTitleBar(TabHeader titleBar)
        /// <summary>
        /// Call once per title bar: every call adds all nine handlers again, so a repeat call
        /// doubles each event, and a replaced title bar keeps its old handlers.
        /// </summary>
        public void InitializeTitleBar(TabHeader titleBar)
        {
            _titleBar = titleBar;

            _titleBar.MouseDown += new MouseButtonEventHandler(titleBar_MouseDown);
            _titleBar.MouseMove += new MouseEventHandler(titleBar_MouseMove);
            _titleBar.MouseUp += new MouseButtonEventHandler(titleBar_MouseUp);
            _titleBar.PreviewMouseDown += new MouseButtonEventHandler(titleBar_PreviewMouseDown);
            _titleBar.AddTitleChangingHandler(new NoteChangedEventHandler(titleBar_Renaming));
            _titleBar.AddTitleCommitted(new EventHandler(titleBar_Renamed));
            // The title bar events map as EditRequested to minimize, Activated to opening the
            // analysis view, and AlternateRequested to restore.
            _titleBar.AddEditRequested(new EventHandler(titleBar_MinimizeButtonClick));
            _titleBar.AddActivated(new EventHandler(titleBar_MaximizeButtonClick));
            _titleBar.AddAlternateRequested(new EventHandler(titleBar_RestoreButtonClick));
        }
        #endregion

        /// <summary>
        /// These events are raised with this control as sender rather than the title bar, so
        /// subscribers get the workspace object directly.
        /// </summary>
        public event MouseButtonEventHandler? TitleMouseDown;
        public event MouseEventHandler? TitleMouseMove;
        public event MouseButtonEventHandler? TitleMouseUp;
        public event NoteChangedEventHandler? Renaming;
        public event EventHandler? Renamed;
        public event CancelObjectEventHandler? SelectionChanging;
        public event EventHandler? SelectionChanged;

        public event EventHandler? LayoutChanged;

        /// <summary>
        /// Each On method invokes its event only when there are subscribers; overrides that skip
        /// the base call stop the event from being raised.
        /// </summary>
        protected virtual void OnTitleMouseDown(MouseButtonEventArgs e)
        {
            if (TitleMouseDown != null)
                TitleMouseDown(this, e);
        }

        protected virtual void OnTitleMouseMove(MouseEventArgs e)
        {
            if (TitleMouseMove != null)
                TitleMouseMove(this, e);
        }

        protected virtual void OnTitleMouseUp(MouseButtonEventArgs e)
        {
            if (TitleMouseUp != null)
                TitleMouseUp(this, e);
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

        protected virtual void OnLayoutChanged()
        {
            if (LayoutChanged != null)
                LayoutChanged(this, EventArgs.Empty);
        }
    }
}
