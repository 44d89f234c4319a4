using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using CrossTable = Morph.CSContracts.CrossTables.CrossTableCore;

namespace Editors
{
    /// <summary>
    /// A panel that sits to the side of a <see cref="WorkspaceView"/> and allows the user to edit the workspace
    /// or something within the workspace.
    /// </summary>
    internal sealed class DetailHost : UserControl, IDisposable
    {
        /// <summary>
        /// True if refreshing is currently suppressed, false otherwise.
        /// </summary>
        private bool refreshSuppressed;

        /// <summary>
        /// The thing that we're showing.
        /// </summary>
        private EditorViewBase visiblePanel;

        /// <summary>
        /// An extra control docked beside the content.
        /// </summary>
        private Control sidePanel;

        /// <summary>
        /// The workspace that's being displayed.
        /// </summary>
        private WorkspaceView workspaceView;

        private DockPanel dockPanel;

        private Grid mainGrid;

        private bool widthFixed;

        private WorkspaceTextBox enterSomethingTextBox;

        #region Constructors...

        /// <summary>
        /// Constructor.
        /// </summary>
        public DetailHost()
        {
            // Needed for the drag events wired on the hint box to receive drops.
            AllowDrop = true;

            dockPanel = new DockPanel
            {
                LastChildFill = true,
                Focusable = false
            };
            // mainGrid is docked left and holds both the editor and the drop hint box.
            mainGrid = new Grid();
            DockPanel.SetDock(mainGrid, Dock.Left);

            // The hint box goes into the grid first, collapsed, and appears only through
            // ShowDropHint.
            SetupEnterSomethingBox();

            dockPanel.Children.Add(mainGrid);
            Content = dockPanel;
        }

        #endregion

        /// <summary>
        /// Whether or not refreshing is suppressed.
        /// </summary>
        /// <returns>True if we're ignoring what's going on in <see cref="WorkspaceView"/>, false otherwise.</returns>
        public bool IsRefreshSuppressed()
        {
            return refreshSuppressed;
        }

        /// <summary>
        /// Call this to suppress or allow refreshing.
        /// </summary>
        /// <param name="suppressed">True if we should ignore what's going on in <see cref="WorkspaceView"/>.</param>
        public void SetRefreshSuppressed(bool suppressed)
        {
            refreshSuppressed = suppressed;
        }

        /// <summary>
        /// The workspace we're showing.
        /// </summary>
        /// <returns>The workspace we're showing.</returns>
        public WorkspaceView GetState()
        {
            return workspaceView;
        }

        /// <summary>
        /// Call this to set the workspace we're showing.
        /// </summary>
        /// <param name="value">The workspace we're showing.</param>
        public void SetState(WorkspaceView value)
        {
            if (workspaceView != null)
            {
                workspaceView.ModelChanged -= OnWorkspaceModelChanged;
            }
            workspaceView = value;
            // Each model change triggers Refresh, which respects the suppression flag.
            workspaceView.ModelChanged += OnWorkspaceModelChanged;
        }

        private void OnWorkspaceModelChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Call this to update the display.
        /// </summary>
        public void Refresh()
        {
            // While suppressed, workspace model changes leave the panel exactly as it is.
            if (IsRefreshSuppressed())
            {
                return;
            }

            // The order of these checks sets precedence. A shown report wins over report mode,
            // report mode wins over a multi-selection, and so on down to the fallback pane.
            if (GetState().IsReportShown())
            {
                if (GetState().GetReportSheet() != null && GetState().GetReportSheet().GetSelectedItem() != null)
                {
                    ShowReport();
                }
                else
                {
                    ShowPlaceholder();
                }
            }
            else if (GetState().IsReportMode())
            {
                // In report mode the action editor's selection decides the pane. A table comes
                // first, then a chart, then a group, and anything else gets the fallback.
                if (GetState().GetActionEditor().GetSelectedObject() is Table)
                {
                    ShowTable(false, false);
                }
                else
                {
                    var existingChart = GetState().GetActionEditor().GetSelectedObject() as Chart;
                    if (existingChart != null)
                    {
                        SetVisiblePanel(new ChartPanel(GetState(), existingChart));
                    }
                    else if (GetState().GetActionEditor().GetSelectedGroup() != null)
                    {
                        ShowGroup();
                    }
                    else
                    {
                        ShowFallback();
                    }
                }
            }
            else if (GetState().HasMultipleSelectedActions())
            {
                ShowActionPane();
            }
            else if (GetState().GetActiveAction() != null && GetState().IsActiveActionSelected())
            {
                ShowDataConnectorAction();
            }
            else if (GetState().GetActiveTableControl() != null)
            {
                ShowTable(true, false);
            }
            else if (GetState().GetActiveChartControl() != null)
            {
                ShowChart();
            }
            else
            {
                ShowFallback();
            }

            // Raised after every branch, including those that only refresh the current pane in
            // place. It is not raised when refreshing is suppressed.
            RaiseContentChanged();
        }

        /// <summary>
        /// The thing we're currently showing.
        /// </summary>
        /// <returns>
        /// The thing we're currently showing.
        /// </returns>
        public EditorViewBase GetContent()
        {
            return visiblePanel;
        }

        /// <summary>
        /// Call this to set the thing we're showing.
        /// </summary>
        /// <param name="value">
        /// The thing we're showing.
        /// </param>
        private void SetVisiblePanel(EditorViewBase value)
        {
            // Dispose the old panel and take it out of the grid before the field is overwritten.
            // GetContent still returns the old panel at this point, so this step must stay ahead
            // of the assignment below.
            if (visiblePanel != null)
            {
                GetContent().Dispose();
                mainGrid.Children.Remove(GetContent());
            }

            visiblePanel = value;
            // Every content swap drops the side panel. Because null is passed, SetPanel also
            // releases the width lock, so a fixed width never carries over to a new editor.
            // WidthReleased is raised only if the width was fixed.
            SetPanel(null);

            if (visiblePanel != null)
            {
                // The workspace, host and change handler are wired before the panel is added and
                // refreshed, so its first Refresh already sees the current workspace.
                visiblePanel.SetState(GetState());
                visiblePanel.SetHost(this);
                visiblePanel.SetChangeHandler((s, e) =>
                {
                    RaiseChildChanged();
                });
                // The panel shares cell 0,0 with the drop hint box. ShowDropHint raises the box's
                // z-index so it draws on top.
                WpfUtil.AddToGrid(visiblePanel, mainGrid, 0, 0, 1, 1);
                visiblePanel.Refresh();
            }
        }

        /// <summary>
        /// The control docked beside the content.
        /// </summary>
        /// <returns>The control docked beside the content.</returns>
        public Control GetPanel()
        {
            return sidePanel;
        }

        /// <summary>
        /// Call this to set the control docked beside the content.
        /// </summary>
        /// <param name="value">The control to dock, or null to remove it.</param>
        public void SetPanel(Control value)
        {
            if (sidePanel != null)
            {
                dockPanel.Children.Remove(sidePanel);
            }

            sidePanel = value;

            // Adding a side panel leaves the width lock unchanged. Only removing one releases it.
            if (sidePanel != null)
            {
                // The side panel is added after mainGrid, which makes it the last child. With
                // LastChildFill set, it takes the remaining space.
                dockPanel.Children.Add(sidePanel);
                DockPanel.SetDock(sidePanel, Dock.Left);
                return;
            }

            SetWidthFixed(false);
        }

        private void SetupEnterSomethingBox()
        {
            enterSomethingTextBox = new WorkspaceTextBox
            {
                Visibility = Visibility.Collapsed
            };
            enterSomethingTextBox.DragEnter += OnDragEnter;
            enterSomethingTextBox.DragLeave += OnDragLeave;
            enterSomethingTextBox.DragOver += OnDragOver;
            enterSomethingTextBox.Drop += OnDrop;
            WpfUtil.AddToGrid(enterSomethingTextBox, mainGrid, 0, 0, 1, 1);
        }

        /// <summary>
        /// Show the search box used to pick something when nothing is selected.
        /// </summary>
        /// <param name="focus">True if the search box should take focus when it's already shown.</param>
        public void ShowBlank(bool focus)
        {
            // When the search host is not showing, a new one is created and the focus flag is
            // ignored. Focus is requested only when the host is already shown.
            if (!IsBlank())
            {
                SetVisiblePanel(new ActionSearchHost());
                return;
            }

            if (focus)
            {
                ((ActionSearchHost)GetContent()).FocusSearch();
            }
        }

        /// <summary>
        /// Show the pane used when there's nothing specific to edit.
        /// </summary>
        public void ShowFallback()
        {
            // An existing fallback pane is refreshed rather than replaced.
            if (IsFallbackPane())
            {
                GetFallbackPane().Refresh();
                return;
            }

            SetVisiblePanel(new FallbackPane());
        }

        /// <summary>
        /// Show the editor for the selected group.
        /// </summary>
        public void ShowGroup()
        {
            if (GetState().IsReportMode())
            {
                Group group = GetState().GetActionEditor().GetSelectedGroup();
                if (group != null)
                {
                    // Reference comparison: the group pane is reused only for the very same group
                    // object.
                    if (IsGroupPane() && GetGroupPane().GetGroup() == group)
                    {
                        GetGroupPane().Refresh();
                        return;
                    }

                    SetVisiblePanel(new GroupPane(group));
                }
            }
        }

        /// <summary>
        /// Makes sure the user can see a table for the current selection.
        /// </summary>
        /// <param name="visualizationOnly">Passed on to the table pane.</param>
        /// <param name="startEditing">True if the table pane should start editing straight away.</param>
        public void ShowTable(bool visualizationOnly, bool startEditing)
        {
            WorkspaceTableControl tableControl = null;
            if (GetState().IsReportMode())
            {
                var table = GetState().GetActionEditor().GetSelectedObject() as Table;
                if (table != null)
                {
                    tableControl = GetState().FindTableControl(table);
                }
            }
            else
            {
                tableControl = GetState().GetActiveTableControl();
            }

            // Nothing matched the selection, so the current content stays as it is.
            if (tableControl == null)
            {
                return;
            }

            // A new pane is built only when the table control differs. startEditing therefore
            // takes effect only on a freshly created pane, never on one being reused.
            if (!IsTablePane() || GetTablePane().GetTableControl() != tableControl)
            {
                var editor = new TablePane(tableControl, visualizationOnly);
                if (startEditing)
                {
                    editor.StartEditing();
                }
                SetVisiblePanel(editor);
            }
        }

        /// <summary>
        /// Show the pane for several selected actions.
        /// </summary>
        private void ShowActionPane()
        {
            // Guard for callers other than Refresh, which already checks this condition.
            if (!GetState().HasMultipleSelectedActions())
            {
                return;
            }

            if (IsActionPane())
            {
                GetActionPane().Refresh();
                return;
            }

            SetVisiblePanel(new ActionPane(GetState().GetActiveTableControl()));
        }

        /// <summary>
        /// Show the editor for the active action.
        /// </summary>
        public void ShowDataConnectorAction()
        {
            // The editor is rebuilt only when no action editor is shown or it edits a different
            // action instance. Otherwise the existing one is refreshed.
            if (!IsActionHost() || GetActionHost().GetEditor().GetAction() != GetState().GetActiveAction())
            {
                var editorType = ActionCatalogs.GetEditorType(GetState().GetActiveAction().GetType());
                if (GetState().GetActiveAction() is IActionWithDataConnector)
                {
                    // The content is cleared first so the previous editor is not left showing
                    // while the data-connector editor is prepared through BackgroundRunner.
                    SetVisiblePanel(null);
                    var action = GetState().GetActiveAction();
                    BackgroundRunner.Run(() => { if (GetState().GetActiveAction() == action) ShowActionEditor(editorType); }, false, null);
                    return;
                }

                ShowActionEditor(editorType);
                return;
            }

            GetActionHost().Refresh(true);
        }

        /// <summary>
        /// Show the contents of the active chart.
        /// </summary>
        public void ShowChart()
        {
            // The chart editor is always recreated, unlike the table and action panes, which are
            // reused.
            var chartEditor = new ChartEditorControl(GetState().GetActiveChartControl());
            SetVisiblePanel(chartEditor);

            // page stays null when the selected element is neither a Category nor a Series, and
            // null is what gets passed to ShowAction.
            CategoryEditorBase page = null;
            if (GetState().GetActiveChartControl().GetSelectedElement() == null)
            {
                page = new ChartPropertiesPage();
            }
            else
            {
                var category = GetState().GetActiveChartControl().GetSelectedElement() as Category;
                if (category != null)
                {
                    page = new CategoryStyleEditor(category);
                }
                else
                {
                    var series = GetState().GetActiveChartControl().GetSelectedElement() as Series;
                    if (series != null)
                    {
                        page = new SeriesStyleEditor(series);
                    }
                }
            }

            chartEditor.ShowAction(page);
        }

        /// <summary>
        /// Show the placeholder pane.
        /// </summary>
        public void ShowPlaceholder()
        {
            SetVisiblePanel(new PlaceholderPane());
        }

        /// <summary>
        /// Show the placeholder pane and start editing it.
        /// </summary>
        public void ShowPlaceholderEdit()
        {
            var placeholder = new PlaceholderPane();
            SetVisiblePanel(placeholder);
            placeholder.BeginEdit();
        }

        /// <summary>
        /// Show the editor for the selected report item.
        /// </summary>
        public void ShowReport()
        {
            // With no selected report item, this falls back to a placeholder pane instead.
            if (GetState().GetReportSheet().GetSelectedItem() != null)
            {
                var reportControl = new ReportItemControl();
                SetVisiblePanel(reportControl);

                // part stays null for any report object that is not text, title, image, table or
                // chart.
                ReportOptions part = null;
                ReportObject reportObject = GetState().GetReportSheet().GetSelectedItem().GetReportObject();
                var text = reportObject as ReportText;
                if (text != null)
                {
                    part = new ReportTextPart(text);
                }
                else
                {
                    var title = reportObject as ReportTitle;
                    if (title != null)
                    {
                        part = new ReportTitlePart(title);
                    }
                    else
                    {
                        var image = reportObject as ReportImage;
                        if (image != null)
                        {
                            part = new ReportImagePart(image);
                        }
                        else
                        {
                            var table = reportObject as ReportTable;
                            if (table != null)
                            {
                                part = new ReportTablePart(table);
                            }
                            else
                            {
                                var chart = reportObject as ReportChart;
                                if (chart != null)
                                {
                                    part = new ReportChartPart(chart);
                                }
                            }
                        }
                    }
                }

                reportControl.SetReport(part);
                return;
            }

            SetVisiblePanel(new PlaceholderPane());
        }

        /// <summary>
        /// Show an empty pane.
        /// </summary>
        public void ShowNullPane()
        {
            SetVisiblePanel(new NullPane());
        }

        /// <summary>
        /// Show the editor for a cross table.
        /// </summary>
        /// <param name="crossTable">The cross table to edit.</param>
        /// <param name="dataset">The dataset it belongs to.</param>
        public void ShowCrossTable(CrossTable crossTable, MetaDataset dataset)
        {
            var editor = new CrossTableEditor(crossTable, dataset);
            SetVisiblePanel(editor);
        }

        /// <summary>
        /// Whether the content's width is fixed.
        /// </summary>
        /// <returns>True if the content's width is fixed.</returns>
        public bool IsWidthFixed()
        {
            return widthFixed;
        }

        /// <summary>
        /// Call this to fix or release the content's width.
        /// </summary>
        /// <param name="value">True to fix the width at the current size.</param>
        public void SetWidthFixed(bool value)
        {
            // A no-op when unchanged, so WidthFixed and WidthReleased fire only on real
            // transitions.
            if (widthFixed == value)
            {
                return;
            }

            widthFixed = value;

            if (widthFixed)
            {
                if (GetContent() != null)
                {
                    // The content is pinned to the host's current rendered width. For example, if
                    // ActualWidth is 320, the content's Width becomes 320.
                    GetContent().Width = ActualWidth;
                }
                RaiseWidthFixed();
                return;
            }

            // Releasing the width also removes the side panel. When called from SetPanel(null),
            // sidePanel is already null, so this branch is skipped.
            if (sidePanel != null)
            {
                dockPanel.Children.Remove(sidePanel);
                sidePanel = null;
            }

            if (GetContent() != null)
            {
                // NaN restores automatic sizing, so the content follows the layout again.
                GetContent().Width = double.NaN;
            }
            RaiseWidthReleased();
        }

        /// <summary>
        /// Asks the content to confirm its current action.
        /// </summary>
        /// <param name="value">Passed on to the content.</param>
        /// <returns>The content's answer, or null if nothing is shown.</returns>
        public bool? ApplyContentState(bool value)
        {
            if (GetContent() != null)
            {
                // Returns null rather than false when nothing is shown, so callers can tell "no
                // content" apart from a refusal.
                return GetContent().ConfirmAction(value);
            }
            return null;
        }

        /// <summary>
        /// Whether the content is ready.
        /// </summary>
        /// <returns>True if nothing is shown or the content applied successfully.</returns>
        public bool IsContentReady()
        {
            // Calls TryApply on the content, so this check can apply pending changes as a side
            // effect. Returns true when nothing is shown.
            return GetContent() == null || GetContent().TryApply();
        }

        /// <summary>
        /// Activates the content.
        /// </summary>
        public void ActivateContent()
        {
            GetContent()?.ResetAction(true);
        }

        /// <summary>
        /// Refreshes the content.
        /// </summary>
        public void RefreshContent()
        {
            GetContent()?.Refresh();
        }

        /// <summary>
        /// Removes the content.
        /// </summary>
        public void ClearContent()
        {
            SetVisiblePanel(null);
        }

        /// <summary>
        /// Is the <see cref="ActionSearchHost"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsBlank()
        {
            return GetContent() is ActionSearchHost;
        }

        /// <summary>
        /// Is the <see cref="ActionEditorControl"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsActionHost()
        {
            return GetContent() is ActionEditorControl;
        }

        /// <summary>
        /// Is the <see cref="ChartEditorControl"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsChartEditor()
        {
            return GetContent() is ChartEditorControl;
        }

        /// <summary>
        /// Is the <see cref="ActionPane"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsActionPane()
        {
            return GetContent() is ActionPane;
        }

        /// <summary>
        /// Is the <see cref="TablePane"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsTablePane()
        {
            return GetContent() is TablePane;
        }

        /// <summary>
        /// Is the <see cref="GroupPane"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsGroupPane()
        {
            return GetContent() is GroupPane;
        }

        /// <summary>
        /// Is the <see cref="FallbackPane"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsFallbackPane()
        {
            return GetContent() is FallbackPane;
        }

        /// <summary>
        /// Is the <see cref="FallbackPane"/> shown and ready?
        /// </summary>
        /// <returns></returns>
        public bool IsFallbackReady()
        {
            return IsFallbackPane() && GetFallbackPane().IsReady();
        }

        /// <summary>
        /// Is the <see cref="ReportItemControl"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsReportPane()
        {
            return GetContent() is ReportItemControl;
        }

        /// <summary>
        /// Is the <see cref="CrossTableEditor"/> shown?
        /// </summary>
        /// <returns></returns>
        public bool IsCrossTablePane()
        {
            return GetContent() is CrossTableEditor;
        }

        /// <summary>
        /// Whether the content has been modified.
        /// </summary>
        /// <returns></returns>
        public bool IsContentModified()
        {
            return GetContent() != null && GetContent().SupportsUndo();
        }

        public GroupPane GetGroupPane()
        {
            if (IsGroupPane())
            {
                return (GroupPane)GetContent();
            }
            return null;
        }

        public FallbackPane GetFallbackPane()
        {
            if (IsFallbackPane())
            {
                return (FallbackPane)GetContent();
            }
            return null;
        }

        public ActionEditorControl GetActionHost()
        {
            if (IsActionHost())
            {
                return (ActionEditorControl)GetContent();
            }
            return null;
        }

        public ChartEditorControl GetChartEditor()
        {
            if (IsChartEditor())
            {
                return (ChartEditorControl)GetContent();
            }
            return null;
        }

        public PropertyEditorBase GetActionEditor()
        {
            if (GetActionHost() != null)
            {
                return GetActionHost().GetEditor();
            }
            return null;
        }

        public ActionPane GetActionPane()
        {
            if (IsActionPane())
            {
                return (ActionPane)GetContent();
            }
            return null;
        }

        public TablePane GetTablePane()
        {
            if (IsTablePane())
            {
                return (TablePane)GetContent();
            }
            return null;
        }

        /// <summary>
        /// Disposes the content.
        /// </summary>
        public void Dispose()
        {
            if (workspaceView != null)
            {
                workspaceView.ModelChanged -= OnWorkspaceModelChanged;
            }
            GetContent()?.Dispose();
        }

        public void CommitEdits()
        {
            GetContent()?.OnActivated();
        }

        public void RevertEdits()
        {
            GetContent()?.OnDeactivated();
        }

        /// <summary>
        /// Call this to draw a box on the panel to indicate to the user where they can drop.
        /// </summary>
        /// <param name="alternative">Selects which of the two messages is shown.</param>
        public void ShowDropHint(bool alternative)
        {
            enterSomethingTextBox.Text = alternative ? ResourceStrings.GetString(167771435) : ResourceStrings.GetString(167771591);
            // The eye-catcher starts off. Drag enter turns it on only for acceptable data.
            enterSomethingTextBox.SetEyeCatcher(false);
            WpfUtil.SetVisibility(true, enterSomethingTextBox);
            // Keeps the hint above the editor that shares its grid cell.
            Grid.SetZIndex(enterSomethingTextBox, 1);
        }

        /// <summary>
        /// Call this to get rid of the drop box.
        /// </summary>
        public void HideDropHint()
        {
            WpfUtil.SetVisibility(false, enterSomethingTextBox);
        }

        private void SetEyeCatcherVisibility(bool visibility)
        {
            enterSomethingTextBox.SetEyeCatcher(visibility);
        }
        
        /// <summary>
        /// Checks if the dragged actions are ok for drop and sets the drag effect accordingly.
        /// </summary>
        /// <param name="sender">
        /// An element in the workspace panel.
        /// </param>
        /// <param name="e"></param>
        /// <returns>True if the dragged actions can be dropped.</returns>
        private bool CanDropField(object sender, DragEventArgs e)
        {
            // The effect is reset to None first, so every early return below refuses the drop.
            e.Effects = DragDropEffects.None;

            if (!e.Data.GetDataPresent(typeof(List<ActionBase>)))
            {
                return false;
            }

            var actionEvents = (List<ActionBase>) e.Data.GetData(typeof (List<ActionBase>));
            // Only the first dragged action's Table is checked. An empty list or a null list is
            // refused.
            if (CollectionUtil.IsListNullOrEmpty(actionEvents) || actionEvents[0].Table == null)
            {
                return false;
            }

            e.Effects = DragDropEffects.Move;

            return true;
        }

        /// <summary>
        /// Occurs when the user starts dragging a track over this control.
        /// </summary>
        /// <param name="sender">
        /// An element in the workspace panel.
        /// </param>
        /// <param name="e"></param>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (CanDropField(sender, e))
            {
                SetEyeCatcherVisibility(true);
            }
        }

        /// <summary>
        /// Occurs when the user drags a track off this control.
        /// </summary>
        /// <param name="sender">
        /// An element in the workspace panel.
        /// </param>
        /// <param name="e"></param>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            SetEyeCatcherVisibility(false);
        }

        /// <summary>
        /// Occurs when the user drags a field during a drag-drop operation.
        /// </summary>
        /// <param name="sender">
        /// An element in the workspace panel.
        /// </param>
        /// <param name="e"></param>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            CanDropField(sender, e);
            // Handled so the effect set by CanDropField is what the drag source sees.
            e.Handled = true;
        }

        /// <summary>
        /// Occurs when the user drops actions onto this control.
        /// </summary>
        /// <param name="sender">
        /// An element in the workspace panel.
        /// </param>
        /// <param name="e"></param>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!CanDropField(sender, e))
            {
                return;
            }

            // A drop with valid data performs a cut through the workspace. If cutting is not
            // allowed, nothing happens, but the event is still marked handled.
            if (GetState().CanCutActions())
            {
                GetState().CutActions();
            }

            e.Handled = true;
        }

        #region Events...

        /// <summary>
        /// This event occurs after the content of this user control has been refreshed.
        /// </summary>
        public event EventHandler ContentChanged;

        /// <summary>
        /// This event occurs after the shown editor reports a change.
        /// </summary>
        public event EventHandler ChildChanged;

        /// <summary>
        /// This event occurs after the content's width has been fixed.
        /// </summary>
        public event EventHandler WidthFixed;

        /// <summary>
        /// This event occurs after the content's width has been released.
        /// </summary>
        public event EventHandler WidthReleased;

        /// <summary>
        /// Raises the <see cref="ContentChanged"/> event.
        /// </summary>
        protected void RaiseContentChanged()
        {
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="ChildChanged"/> event.
        /// </summary>
        protected void RaiseChildChanged()
        {
            ChildChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="WidthFixed"/> event.
        /// </summary>
        protected void RaiseWidthFixed()
        {
            WidthFixed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="WidthReleased"/> event.
        /// </summary>
        protected void RaiseWidthReleased()
        {
            WidthReleased?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Shows an editor of the given type for the active action.
        /// </summary>
        /// <param name="editorType">The type of editor to create.</param>
        private void ShowActionEditor(Type editorType)
        {
            var host = new ActionEditorControl();
            // The host is installed before the editor is created, so SetVisiblePanel has already
            // refreshed the empty host.
            SetVisiblePanel(host);
            // editorType comes from ActionCatalogs and must have a parameterless constructor and
            // derive from PropertyEditorBase, or this line throws.
            var editor = (PropertyEditorBase)Activator.CreateInstance(editorType);
            editor.SetAction(GetState().GetActiveAction());
            host.SetEditor(editor);
        }
    }
}
