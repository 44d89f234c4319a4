using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.ActionCatalog;
using Morph.Actions;
using Morph.Charting;
using Morph.Controls.WorkArea;
using Morph.Controls.WorkArea.Sidebar;
using Morph.Controls.Workspace;
using Morph.CrossTables;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Thumbnails;
using Morph.CSContracts.Util;
using Morph.ModuleDiagram;
using Morph.PdfReporting;
using Morph.Properties;

namespace App.Icons
{
    /// <summary>
    /// This control serves as a container for various kinds of dialogs.
    /// </summary>
    sealed class SidebarHost : UserControl, 
        IDisposable
    {
        bool suppressSelectionChangedEvent;

        /// <summary>
        /// This control contains the actual dialog.
        /// </summary>
        IThemeableDialog content;

        Control customControl;
        WorkAreaControl workArea;
        readonly DockPanel panel;
        readonly Grid contentGrid;

        bool min;

        #region Constructor
        /// <summary>
        /// Constructs a default instance.
        /// </summary>
        public SidebarHost()
        {
            AllowDrop = true;

            panel = new DockPanel
            {
                LastChildFill = true,
                Focusable = false
            };

            contentGrid = new Grid();
            DockPanel.SetDock(contentGrid, Dock.Left);

            InitializeMessages();

            panel.Children.Add(contentGrid);
            Content = panel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Setting this property to true while a dialog or message are active has
        /// no effect until the dialog or message is closed again.
        /// </summary>
        public bool SuppressSelectionChangedEvent
        {
            get { return suppressSelectionChangedEvent; }
            set { suppressSelectionChangedEvent = value; }
        }

        /// <summary>
        /// Reference to the work area.
        /// </summary>
        public WorkAreaControl WorkArea
        {
            get { return workArea; }
            // Every set adds another SelectionChanged handler and none is ever removed. Assigning
            // the same work area twice makes UpdateView run twice per selection change.
            set { workArea = value; workArea.SelectionChanged += delegate { UpdateView(); }; }
        }

        /// <summary>
        /// The contained dialog control.
        /// </summary>
        public IThemeableDialog Dialog
        {
            get { return content; }
        }

        /// <summary>
        /// The custom control.
        /// </summary>
        public Control CustomControl
        {
            get { return customControl; }
            set
            {
                // The previous custom control is always removed before the new value is stored, so
                // at most one custom control sits in the panel.
                if (customControl != null)
                    panel.Children.Remove(customControl);

                customControl = value;

                if (customControl != null)
                {
                    panel.Children.Add(customControl);
                    DockPanel.SetDock(customControl, Dock.Left);
                }
                else
                    IsMinimized = false;
            }
        }

        /// <summary>
        /// Whether the dialog is minimized.
        /// </summary>
        public bool IsMinimized 
        { 
            get { return min; } 
            set 
            {
                if (min == value)
                    return;

                min = value;

                // When minimizing, the dialog is pinned to the host's current width so it does not
                // reflow. Restoring sets the width back to NaN, which means auto width, and drops
                // any custom control.
                if (min)
                {
                    if (Dialog != null)
                        Dialog.Width = this.ActualWidth;

                    RaiseMinimized();
                }
                else
                {
                    if (customControl != null)
                    {
                        panel.Children.Remove(customControl);
                        customControl = null;
                    }

                    if (Dialog != null)
                        Dialog.Width = double.NaN;

                    RaiseMaximized();
                }
            }
        }
        #endregion

        #region UpdateView
        /// <summary>
        /// Shows the dialog that matches the current selection in the work area.
        /// </summary>
        public void UpdateView()
        {
            // While suppression is on, selection changes leave the current dialog in place.
            if (SuppressSelectionChangedEvent)
                return;

            // Report mode takes precedence over diagram mode. Within report mode, a selected
            // object wins over a selected page, and the report overview is the fallback.
            if (WorkArea.ExtensionsMode)
            {
                if (WorkArea.ReportTabControl.GetSelectedReportObject() != null)
                    ShowReportObjectProperties();
                else if (WorkArea.ReportTabControl.GetSelectedReportPage() != null)
                    ShowReportPageOverview(WorkArea.ReportTabControl.GetSelectedReportPage());
                else
                    ShowReportOverview();
                return;
            }

            if (WorkArea.DiagramMode)
            {
                var selectedObject = WorkArea.ModuleDiagram.SelectedObject;
                if (selectedObject is Table)
                    ShowTableOverview(false, false);
                else if (selectedObject is Morph.CSContracts.Chart || selectedObject is Morph.CSContracts.CrossTable)
                    ShowDialog(new ObjectPropertiesControl(WorkArea, selectedObject));
                else if (WorkArea.ModuleDiagram.SelectedGroup != null)
                    ShowGroupOverview();
                else
                    ShowModuleOverview();
                return;
            }

            // The order matters: a multi-action selection is checked first, then the active
            // action, then table, chart and cross table. The module overview is shown when nothing
            // is selected.
            if (WorkArea.HasMultipleSelectedActions)
                ShowSelectedActions();
            else if (WorkArea.ActiveAction != null && WorkArea.IsActiveActionSelected)
                ShowSelectedAction();
            else if (WorkArea.SelectedTableControl != null)
                ShowTableOverview(true, false);
            else if (WorkArea.SelectedChartControl != null)
                ShowChartProperties();
            else if (WorkArea.SelectedCrossTableControl != null)
                ShowCrossTableProperties();
            else
                ShowModuleOverview();
        }
        #endregion

        #region AllowSelectionChange
        /// <summary>
        /// Determines whether or not the current selection can change.
        /// Returns the answer of the underlying dialog, or null
        /// if there is no dialog.
        /// </summary>
        public bool? AllowSelectionChange(bool reactivateMessages)
        {
            if (Dialog != null)
                return Dialog.AllowSelectionChange(reactivateMessages);

            return null;
        }
        #endregion

        #region Apply
        /// <summary>
        /// Applies possible pending changes.
        /// Returns false if the changes should not be applied.
        /// </summary>
        public bool Apply()
        {
            if (Dialog != null)
                return Dialog.Apply();

            return true;
        }
        #endregion

        #region Revert
        /// <summary>
        /// Revert calls Revert on the underlying dialog (if any).
        /// This is usually what one wants in order to revert any pending
        /// changes.
        /// </summary>
        public void Revert()
        {
            if (Dialog != null)
                Dialog.Revert(true); 
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Same as Revert, except the changes are not reverted.
        /// </summary>
        public void Refresh()
        {
            if (Dialog != null)
                Dialog.Refresh(); 
        }
        #endregion

        #region ShowDialog
        /// <summary>
        /// The old dialog is disposed and removed before the new one is stored, so only one dialog
        /// is ever in the grid. Setting CustomControl to null also clears the minimized state,
        /// because a null custom control sets IsMinimized to false.
        /// </summary>
        void ShowDialog(IThemeableDialog dialog)
        {
            if (content != null)
            {
                Dialog.Dispose();
                contentGrid.Children.Remove((UIElement)Dialog);
            }

            content = dialog;
            CustomControl = null;

            if (content != null)
            {
                content.Module = WorkArea;
                content.Switch += HandleSwitch;

                // The dialog is added to cell 0,0 of the content grid, the same cell as the
                // drag-and-drop message. The message is drawn on top only while its ZIndex is
                // raised in ShowUIModeMessage.
                WpfUtil.AddToGrid((UIElement)content, contentGrid, 0, 0, 1, 1);
                // Module is set before Refresh so the dialog can read the work area when it
                // refreshes.
                content.Refresh();
                content.SetInitialFocus();
            }

            // DialogSwitched is raised on every call, including ShowDialog(null), so listeners
            // also hear when the panel is emptied.
            RaiseDialogSwitched();
        }
        #endregion

        #region ShowDefault
        /// <summary>
        /// Disposes the dialog contained inside the panel if there is any,
        /// and raises the DialogSwitched event.
        /// </summary>
        public void ShowDefault()
        {
            ShowDialog(null);
        }
        #endregion

        #region ShowAddActionDialog
        /// <summary>
        /// Shows the default dialog for adding actions if the current dialog
        /// is a different kind of dialog. If the default dialog is already
        /// active and the "flash" parameter is true, the available actions
        /// flash.
        /// </summary>
        public void ShowAddActionDialog(bool flash)
        {
            if (!IsAddActionDialogShown)
                ShowDialog(new AddActionControl());
            else if (flash)
                (Dialog as AddActionControl).Flash();
        }
        #endregion

        #region ShowModuleOverview
        /// <summary>
        /// Shows an overview of the current module's parameterss.
        /// </summary>
        public void ShowModuleOverview()
        {
            if (IsModuleOverviewShown)
                (Dialog as ModuleOverviewControl).Refresh();
            else
                ShowDialog(new ModuleOverviewControl());
        }
        #endregion

        #region ShowGroupOverview
        /// <summary>
        /// Shows an overview of the current group's parameters.
        /// </summary>
        public void ShowGroupOverview()
        {
            if (!WorkArea.DiagramMode)
                return;

            var group = WorkArea.ModuleDiagram.SelectedGroup;
            if (group == null)
                return;

            // A new group overview is built only when no group overview is shown or it belongs to
            // a different group.
            if (IsGroupOverviewShown &&
                (Dialog as GroupOverviewControl).Group == group)
                (Dialog as GroupOverviewControl).Refresh();
            else
                ShowDialog(new GroupOverviewControl(group));
        }
        #endregion

        #region ShowTableOverview
        /// <summary>
        /// Switches to the table overview.
        /// Does nothing if no table is selected.
        /// </summary>
        public void ShowTableOverview(bool checkForSelection, bool setFocus)
        {
            WorkspaceTableControl selectedControl = null;
            if (WorkArea.DiagramMode)
            {
                var selectedTable = WorkArea.ModuleDiagram.SelectedObject as Table;
                if (selectedTable != null)
                    selectedControl = WorkArea.FindTableControlByTable(selectedTable);
            }
            else
                selectedControl = WorkArea.SelectedTableControl;

            if (selectedControl == null)
                return;

            // If the overview for the same table control is already shown, nothing happens and the
            // dialog is not refreshed.
            if (IsTableOverviewShown &&
                (Dialog as TableOverviewControl).TableControl == selectedControl)
                return;

            //Since the new overview is created anyway, we can just use the normal show dialog
            var newOverview = new TableOverviewControl(selectedControl, checkForSelection);
            // Focus is requested before the dialog is shown. ShowDialog then calls SetInitialFocus
            // again after adding it.
            if (setFocus)
                newOverview.SetInitialFocus();
            ShowDialog(newOverview);
        }

        public void ShowTableOverview()
        {
            ShowTableOverview(checkForSelection: true, setFocus: true);
        }
        #endregion

        #region ShowSelectedActions
        /// <summary>
        /// Switches to the dialog for multiple selected actions.
        /// The number of selected actions must be greater than 1.
        /// </summary>
        void ShowSelectedActions()
        {
            if (!WorkArea.HasMultipleSelectedActions)
                return;

            if (IsSelectedActionsShown)
                (Dialog as SelectedActionsControl).Refresh();
            else
                ShowDialog(new SelectedActionsControl(WorkArea.SelectedTableControl));
        }
        #endregion

        #region ShowSelectedAction
        /// <summary>
        /// Switches to the dialog for the selected action.
        /// Expects that an action is currently selected.
        /// </summary>
        public void ShowSelectedAction()
        {
            // If the same action is already shown, the existing container is refreshed instead of
            // being rebuilt.
            if (IsActionShown && (Dialog as ActionContainer).ContentControl.Action
                                == WorkArea.ActiveAction)
            {
                (Dialog as ActionContainer).Refresh(true);
                return;
            }

            // The dialog type is resolved now from the action that is active at call time.
            // ShowSelectedAction_ then creates it with Activator.CreateInstance, so the type needs
            // a public parameterless constructor and must derive from ActionContentControl.
            var actionDialogType = ActionTypeResolver.GetDialogTypeForActionType(WorkArea.ActiveAction.GetType());

            //Run show selected action dialog asynchronously
            //if the selected action uses a data connector.
            if (WorkArea.ActiveAction is IActionWithDataConnector)
            {
                // For actions with a data connector, the panel is emptied at once and the action
                // dialog is built later through DispatchHelper. The deferred call builds it only
                // if the same action is still active when it runs.
                ShowDialog(null);
                var action = WorkArea.ActiveAction;
                DispatchHelper.UpdateUI(() => { if (WorkArea.ActiveAction == action) ShowSelectedAction_(actionDialogType); }, false);
            }
            else
                ShowSelectedAction_(actionDialogType);
        }
        #endregion

        #region ShowChartProperties
        /// <summary>
        /// Switches to the chart properties.
        /// Does nothing if no chart control is selected.
        /// </summary>
        public void ShowChartProperties()
        {
            if (WorkArea.SelectedChartControl == null)
                return;

            var chartDialog = new ModelChartPropertiesControl(WorkArea.SelectedChartControl);
            // The dialog is shown first so it is attached and refreshed before the properties are
            // displayed.
            ShowDialog(chartDialog);
            chartDialog.ShowProperties();
        }
        #endregion

        #region ShowCrossTableProperties
        /// <summary>
        /// Switches to the cross table properties.
        /// Does nothing if no cross table control is selected.
        /// </summary>
        public void ShowCrossTableProperties()
        {
            if (WorkArea.SelectedCrossTableControl == null)
                return;

            var crossTableDialog = new CrossTablePropertiesControl(WorkArea.SelectedCrossTableControl);
            // The tab is selected only after ShowDialog, which has already refreshed the dialog.
            ShowDialog(crossTableDialog);
            crossTableDialog.SelectTabByLegendTag(WorkArea.SelectedCrossTableControl.LegendTag);
        }
        #endregion

        #region ShowReportOverview
        /// <summary>
        /// Switches to the report overview.
        /// </summary>
        public void ShowReportOverview()
        {
            ShowDialog(new ReportOverviewControl());
        }
        #endregion

        #region ShowReportPageOverview
        public void ShowReportPageOverview(ReportPage page)
        {
            ShowDialog(new ReportPageOverviewControl(page));
        }
        #endregion

        #region ShowReportObjectProperties
        public void ShowReportObjectProperties()
        {
            var reportObject = WorkArea.ReportTabControl.GetSelectedReportObject();
            if (reportObject != null)
            {
                var dlg = new ReportObjectOverviewControl();
                // The palette item is set after the dialog has been shown and refreshed.
                ShowDialog(dlg);
                var reportObjectModel = ReportObjectModel.CreateForObject(reportObject);
                dlg.SetReportObjectPaletteItem(reportObjectModel);
            }
            else ShowReportOverview();
        }
        #endregion

        #region ShowDefaultPanel
        /// <summary>
        /// Switches to the default panel.
        /// If the current dialog is already the default panel, it is refocused.
        /// </summary>
        public void ShowDefaultPanel()
        {
            // Asking for the default panel again does not create a new one; the existing panel is
            // scrolled to the bottom and clicked.
            if (Dialog is DefaultPanelControl)
                ControlFocusHelper.ScrollToBottomAndClick((Control)Dialog);
            else
                ShowDialog(new DefaultPanelControl());
        }
        #endregion

        #region IsAddActionDialogShown
        /// <summary>
        /// Indicates whether the dialog is the action selection control.
        /// </summary>
        public bool IsAddActionDialogShown
        {
            get { return Dialog is AddActionControl; }
        }
        #endregion

        #region IsActionShown
        /// <summary>
        /// Indicates whether the dialog shows an action.
        /// </summary>
        public bool IsActionShown
        {
            get { return Dialog is ActionContainer; }
        }
        #endregion

        #region IsChartPropertyShown
        /// <summary>
        /// Indicates whether the dialog shows the chart properties.
        /// </summary>
        public bool IsChartPropertyShown
        {
            get { return Dialog is ModelChartPropertiesControl; }
        }
        #endregion

        #region IsSelectedActionsShown
        /// <summary>
        /// Indicates whether the dialog shows multiple selected actions.
        /// </summary>
        public bool IsSelectedActionsShown
        {
            get { return Dialog is SelectedActionsControl; }
        }
        #endregion

        #region IsTableOverviewShown
        /// <summary>
        /// Indicates whether the dialog shows the table overview or a
        /// derived dialog.
        /// </summary>
        public bool IsTableOverviewShown
        {
            get { return Dialog is TableOverviewControl; }
        }
        #endregion

        #region IsGroupOverviewShown
        /// <summary>
        /// Indicates whether the dialog shows the group overview or a
        /// derived dialog.
        /// </summary>
        public bool IsGroupOverviewShown
        {
            get { return Dialog is GroupOverviewControl; }
        }
        #endregion

        #region IsModuleOverviewShown
        /// <summary>
        /// Indicates whether the dialog shows the module overview or a
        /// derived dialog.
        /// </summary>
        public bool IsModuleOverviewShown
        {
            get { return Dialog is ModuleOverviewControl; }
        }
        #endregion

        #region IsCustomizeParametersShown
        /// <summary>
        /// Indicates whether the dialog shows customize module parameters
        /// or otherwise the module overview.
        /// </summary>
        public bool IsCustomizeParametersShown
        {
            get { return IsModuleOverviewShown && 
                (Dialog as ModuleOverviewControl).IsParametersControlShown; }
        }
        #endregion

        #region IsReportPropertyShown
        public bool IsReportPropertyShown
        {
            get { return Dialog is ReportObjectOverviewControl; }
        }
        #endregion

        #region IsCrossTablePropertiesShown
        public bool IsCrossTablePropertiesShown
        {
            get { return Dialog is CrossTablePropertiesControl; }
        }
        #endregion

        #region IsBetaLineAtBottomRequested
        public bool IsBetaLineAtBottomRequested
        {
            get
            {
                return Dialog != null && 
                    Dialog.HasLineAtBottom;
            }
        }
        #endregion

        #region GetGroupOverviewControl
        public GroupOverviewControl GetGroupOverviewControl()
        {
            if (!IsGroupOverviewShown)
                return null;

            return (GroupOverviewControl)Dialog;
        }
        #endregion

        #region GetModuleOverviewControl
        public ModuleOverviewControl GetModuleOverviewControl()
        {
            if (!IsModuleOverviewShown)
                return null;

            return (ModuleOverviewControl)Dialog;
        }
        #endregion

        #region GetActionContainer
        public ActionContainer GetActionContainer()
        {
            if (!IsActionShown)
                return null;

            return (ActionContainer)Dialog;
        }
        #endregion

        #region GetSelectedActionControl
        public ActionContentControl GetSelectedActionControl()
        {
            if (GetActionContainer() == null)
                return null;

            return GetActionContainer().ContentControl;
        }
        #endregion

        #region GetSelectedActionsControl
        public SelectedActionsControl GetSelectedActionsControl()
        {
            if (!IsSelectedActionsShown)
                return null;

            return (SelectedActionsControl)Dialog;
        }
        #endregion

        #region GetTableOverviewControl
        /// <summary>
        /// Gets the table overview control, or a control that derives from it.
        /// </summary>
        public TableOverviewControl GetTableOverviewControl()
        {
            if (IsTableOverviewShown == false)
                return null;

            return (TableOverviewControl)Dialog;
        }
        #endregion

        #region GetChartPropertiesControl
        /// <summary>
        /// Gets the chart properties container if the dialog shows the chart properties
        /// control.
        /// </summary>
        public ModelChartPropertiesControl GetChartPropertiesControl()
        {
            if (!IsChartPropertyShown)
                return null;

            return (ModelChartPropertiesControl)Dialog;
        }
        #endregion

        #region GetCrossTablePropertiesControl
        public CrossTablePropertiesControl GetCrossTablePropertiesControl()
        {
            if (!IsCrossTablePropertiesShown)
                return null;

            return (CrossTablePropertiesControl)Dialog;
        }
        #endregion

        #region GetReportPropertiesControl
        /// <summary>
        /// Gets the report properties container if the dialog shows the report properties
        /// control.
        /// </summary>
        public ReportObjectOverviewControl GetReportPropertiesControl()
        {
            if (!IsReportPropertyShown) return null;

            return (ReportObjectOverviewControl)Dialog;
        }
        #endregion

        #region IDispose members

        /// <summary>
        /// Only the dialog is disposed. The work area event handler stays attached.
        /// </summary>
        public void Dispose()
        {
            if (Dialog != null)
                Dialog.Dispose();
        } 
        #endregion

        public void SwitchToAnalysisMode()
        {
            if (Dialog != null)
                Dialog.SwitchToAnalysisMode();
        }

        public void SwitchFromAnalysisMode()
        {
            if (Dialog != null)
                Dialog.SwitchFromAnalysisMode();
        }

        #region Messages
        DeletionDropZone uiModeMessage;

        void InitializeMessages()
        {
            uiModeMessage = new DeletionDropZone
            {
                Visibility = Visibility.Collapsed,
            };
            uiModeMessage.DragEnter += UIModeMessageDragEnter;
            uiModeMessage.DragLeave += UIModeMessageDragLeave;
            // The drag-over event is marked handled even when the data is rejected, so that the
            // None effect set in UIModeMessageDragOver stands.
            uiModeMessage.DragOver += delegate(object s, DragEventArgs args)
            {
                UIModeMessageDragOver(s, args);
                args.Handled = true;
            };
            uiModeMessage.Drop += delegate(object s, DragEventArgs args)
            {
                // A drop is accepted only when the same check as in drag-over passes. The selected
                // actions are then removed from the work area, not the dropped list itself.
                if (!UIModeMessageDragOver(s, args))
                    return;

                if (WorkArea.CanRemoveSelectedActions)
                    WorkArea.RemoveSelectedActions();

                args.Handled = true;
            };

            WpfUtil.AddToGrid(uiModeMessage, contentGrid, 0, 0, 1, 1);        
    }

        /// <summary>
        /// Shows the default message about arranging the table columns in the UI mode.
        /// </summary>
        public void ShowUIModeMessage(bool addAction)
        {
            uiModeMessage.Text = addAction ? StringResources.DialogContainer_DragAndDropMessageAdd : StringResources.DialogContainer_DragAndDropMessageArrange;
            uiModeMessage.IsHighlighted = false;
            WpfUtil.SetVisibility(true, uiModeMessage);
            // A ZIndex of 1 puts the message above the dialog that shares its grid cell. Hiding
            // the message does not reset the ZIndex.
            Panel.SetZIndex(uiModeMessage, 1);
        }

        /// <summary>
        /// Hides the default message about arranging the table columns in the UI mode.
        /// </summary>
        public void HideUIModeMessage()
        {
            WpfUtil.SetVisibility(false, uiModeMessage);
        }   

        void HighlightUIModeMessage(bool show)
        {
            uiModeMessage.IsHighlighted = show;
        }

        /// <summary>
        /// This accepts only a non-empty List&lt;ActionBase&gt; whose first action has a table.
        /// Only the first element is checked. The method returns true and sets the Move effect on
        /// success; otherwise the effect stays None.
        /// </summary>
        bool UIModeMessageDragOver(object s, DragEventArgs args)
        {
            args.Effects = DragDropEffects.None;
            if (!args.Data.GetDataPresent(typeof(List<ActionBase>)))
                return false;

            var list = (List<ActionBase>)args.Data.GetData(typeof(List<ActionBase>));
            if (CollectionUtil.IsListNullOrEmpty(list))
                return false;
            
            if (list[0].Table == null)
                return false;

            args.Effects = DragDropEffects.Move;
            return true;
        }

        void UIModeMessageDragEnter(object s, DragEventArgs args)
        {
            if (UIModeMessageDragOver(s, args))
                HighlightUIModeMessage(true);
        }

        void UIModeMessageDragLeave(object s, DragEventArgs args)
        {
            HighlightUIModeMessage(false);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// The container is shown first and gets its content control afterwards. The action is set
        /// on the content control before the control is attached to the container.
        /// </summary>
        void ShowSelectedAction_(Type actionDialogType)
        {
            var container = new ActionContainer();
            ShowDialog(container);

            var dlgContained = (ActionContentControl)Activator.CreateInstance(actionDialogType);
            dlgContained.Action = WorkArea.ActiveAction;
            container.ContentControl = dlgContained;
        }

        #endregion

        #region Events
        public event EventHandler DialogSwitched;
        public event EventHandler Minimized;
        public event EventHandler Maximized;
        public event EventHandler Switch;

        protected void RaiseDialogSwitched()
        {
            if (DialogSwitched != null)
                DialogSwitched(this, EventArgs.Empty);
        }

        protected void RaiseMinimized()
        {
            if (Minimized != null)
                Minimized(this, EventArgs.Empty);
        }

        protected void RaiseMaximized()
        {
            if (Maximized != null)
                Maximized(this, EventArgs.Empty);
        }

        protected void RaiseSwitch()
        {
            if (Switch != null)
                Switch(this, EventArgs.Empty);
        }

        void HandleSwitch(object sender, EventArgs e)
        {
            RaiseSwitch();
        }
        #endregion
    }

    /// <summary>
    /// This control displays a group of thumbnail items.
    /// </summary>
    sealed partial class ThumbnailBoard : Grid
    {
        Border border;

        Grid grid;
        ThumbnailCell selected;
        public event ObjectEventHandler<ThumbnailItem> ObjectWasDropped;

        /// <summary>
        /// The grid has 4 columns and 3 rows, indexed as [column, row] from 0. The cells store
        /// their Column and Row from 1, so the cell at [0,0] has Column 1 and Row 1.
        /// </summary>
        ThumbnailCell[,] items = new ThumbnailCell[4,3];

        #region Constructor
        public ThumbnailBoard()
        {
            Width = 160;
            Height = 120;

            WpfUtil.AddGridRows(this,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto);

            Background = new SolidColorBrush(Thumbnail.BackgroundColor);

            grid = new Grid { Margin = new Thickness(8, 7, 8, 7) };
            WpfUtil.AddToGrid(grid, this, 0, 0, 1, 1);

            // One Auto-width column is added for each index 0 to 3, giving 4 columns, to match the
            // 4x3 items array.
            for (int i = 0; i <= 3; i++)
            {
                var col = new ColumnDefinition()
                {
                    Width = GridLength.Auto
                };

                grid.ColumnDefinitions.Add(col);
            }

            for (int j = 0; j <= 2; j++)
                WpfUtil.AddGridRow(grid);

            // This strip sits in the Auto row below the cells and shows the color tag through its
            // Background.
            border = new Border { Height = 7 };
            WpfUtil.AddToGrid(border, this, 0, 1, 1, 1);

            // Each cell gets Column = c + 1 and Row = r + 1. RemoveExact relies on this, since it
            // subtracts 1 to index the array.
            for (int c = 0; c <= 3; c++)
            {
                for (int r = 0; r <= 2; r++)
                {
                    var item = new ThumbnailCell()
                    {
                        Width = 36,
                        Height = 33,
                        Column = c + 1,
                        Row = r + 1
                    };

                    // The grid is filled in column-major order; AddToFreeCell scans row by row
                    // instead.
                    WpfUtil.AddToGrid(item, grid, c, r, 1, 1);
                    items[c, r] = item;

                    item.DragEnter += ItemDragEnter;
                    item.DragLeave += ItemDragLeave;
                    item.DragOver += ItemDragOver;
                    item.Drop += ItemDrop;
                    item.MouseDrag += ItemMouseMove;
                    item.MouseDown += ItemMouseDown;
                }
            }
        } 
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        public ThumbnailCell Selected
        {
            get { return selected; }
            set
            {
                selected = value;

                // Every cell's IsSelected flag is rewritten, so at most one cell is marked.
                // Setting null clears all of them.
                for (int c = 0; c <= 3; c++)
                    for (int r = 0; r <= 2; r++)
                        items[c, r].IsSelected = (items[c, r] == selected);
            }
        }

        /// <summary>
        /// Gets or sets the current color.
        /// </summary>
        public Color Color
        {
            // The getter casts border.Background, so it assumes the background has already been
            // set to a SolidColorBrush by Color or ClearThumbnail.
            get { return ((SolidColorBrush)border.Background).Color; }
            set { border.Background = new SolidColorBrush(value); }
        } 
        #endregion

        #region ItemMouseDown
        /// <summary>
        /// Selects the clicked control.
        /// </summary>
        void ItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            var ctrl = (ThumbnailCell)sender;

            ctrl.Focus();
            Selected = ctrl;

            e.Handled = true;
        }
        #endregion

        #region ItemMouseMove
        /// <summary>
        /// This is wired to MouseDrag and raises ObjectWasDropped with the cell's item. Empty cells
        /// raise nothing.
        /// </summary>
        void ItemMouseMove(object sender, MouseEventArgs e)
        {
            var srcCtrl = (ThumbnailCell)sender;

            if (srcCtrl.Item == null)
                return;

            if (ObjectWasDropped != null)
                ObjectWasDropped(this, new ObjectEventArgs<ThumbnailItem>(srcCtrl.Item));
        } 
        #endregion

        #region ItemDragLeave
        void ItemDragLeave(object sender, DragEventArgs e)
        {
            var target = (ThumbnailCell) sender;
            target.SetDropBorder();
        } 
        #endregion

        #region Public members

        public bool AddToFreeCell(ThumbnailItem item)
        {
            var success = false;

            // The scan runs row by row and left to right, so the first free cell in reading order
            // is filled and selected. The method returns false when all 12 cells are full.
            for (int r = 0; r <= 2; r++)
            {
                for (int c = 0; c <= 3; c++)
                {
                    if (items[c, r].Item == null)
                    {
                        items[c, r].Item = item;
                        Selected = items[c, r];
                        success = true;

                        break;
                    }
                }

                if (success)
                    break;
            }

            return success;
        }

        /// <summary>
        /// The item's own 1-based Column and Row locate its cell; for example Column 2 and Row 3
        /// map to items[1,2]. A value outside 1 to 4 for the column, or 1 to 3 for the row, throws
        /// IndexOutOfRangeException. If another item occupies that cell, the method returns false
        /// and changes nothing.
        /// </summary>
        public bool RemoveExact(ThumbnailItem item)
        {
            if (items[item.Column - 1, item.Row - 1].Item != item)
                return false;

            items[item.Column - 1, item.Row - 1].Item = null;

            if (Selected == items[item.Column - 1, item.Row - 1])
                Selected = null;

            return true;
        }

        public void UpdateItems(ThumbnailItem item)
        {
            for (int c = 0; c <= 3; c++)
                for (int r = 0; r <= 2; r++)
                    items[c, r].Update(item);
        }

        /// <summary>
        /// Empties all thumbnail items.
        /// </summary>
        public void ClearAll()
        {
            for (int c = 0; c <= 3; c++)
                for (int r = 0; r <= 2; r++)
                    items[c, r].ClearItem();
        }
        #endregion

        /// <summary>
        /// The thumbnail receives the cells' item references and the current color. It assumes
        /// Thumbnail.Items is at least 4 by 3 in size.
        /// </summary>
        public Thumbnail GetThumbnail()
        {
            var t = new Thumbnail();

            for (int c = 0; c <= 3; c++)
                for (int r = 0; r <= 2; r++)
                    t.Items[c, r] = items[c, r].Item;

            t.ColorTag = Color;
            return t;
        }

        public void SetThumbnail(Thumbnail t)
        {
            // A null thumbnail empties all cells and sets the color to transparent, rather than
            // failing.
            if (t == null)
            {
                ClearThumbnail();
                return;
            }

            // Cells are assigned without clearing them first. Any cell whose item in t is null
            // ends up empty.
            for (int c = 0; c <= 3; c++)
                for (int r = 0; r <= 2; r++)
                    items[c, r].Item = t.Items[c, r];

            Color = t.ColorTag;
        }

        /// <summary>
        /// Unlike ClearAll, this sets the color back to transparent and assigns null to every Item
        /// instead of calling ClearItem.
        /// </summary>
        public void ClearThumbnail()
        {
            for (int c = 0; c <= 3; c++)
                for (int r = 0; r <= 2; r++)
                    items[c, r].Item = null;

            Color = Colors.Transparent;
        }
    }
}
