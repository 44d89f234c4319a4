/*
 * Hosts one workspace table as a strip of action buttons above a data grid, and fills the grid
 * from the table's active action: an override dataset if one is set, otherwise the action's
 * output, or its input when only the input is available. Clicks and Shift-clicks on the buttons
 * change the active action and the selected range. That range is kept in SelectedActions and
 * copied onto the buttons by UpdateActionButtons. Drag and drop moves or copies actions between
 * tables through a short-lived ActionDragDropHandler. Context menus are resolved by name in the
 * constructor and registered with the ShortcutManager on Loaded. Three switch handlers then decide
 * each command's enabled state, visibility and execution, mostly by calling the work area or
 * ActionAccelerator.
 */
namespace Morph.Workflow.Workspace
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    using global::Views;

    using Morph.Controls.DataGrid;
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Logging;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Workflow.WorkArea;
    using Morph.Wpf.Common.Utils;

    using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
    using Table = Morph.CSContracts.Table;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    /// <summary>
    /// Interaction logic for TableViewControl.xaml
    /// </summary>
    internal partial class TableViewControl : WorkspaceTableViewBase
    {
        //// ===========================================================
        //// Command name constants ("tag")
        //// ===========================================================
        #region commands

        public const string DeriveTableCommandName = "DeriveTable";
        /// <summary>
        /// Each value in this region is the key under which InitializeCommands registers a menu
        /// element, and the key on which the can-execute, visibility and execution handlers switch.
        /// It is the string value, not the field name, that has to match; SuggestionsCommandName,
        /// for instance, carries the value DatasetInsights.
        /// </summary>
        public const string DeriveTableInNewGroupCommandName = "DeriveTableInNewGroup";
        public const string DeriveChartCommandName = "DeriveChart";
        public const string DeriveChartInNewGroupCommandName = "DeriveChartInNewGroup";
        public const string DeriveCrossTableCommandName = "DeriveCrossTable";
        public const string DeriveCrossTableInNewGroupCommandName = "DeriveCrossTableInNewGroup";
        public const string MergeCommandName = "Merge";
        public const string DeriveFromCommandName = "DeriveFrom";
        public const string CopyTableCommandName = "CopyTable";
        public const string PasteActionCommandName = "PasteAction";
        public const string DisableAllActionsCommandName = "DisableAllActions";
        public const string EnableAllActionsCommandName = "EnableAllActions";
        public const string EnableAllActionsTemporarilyCommandName = "EnableAllActionsTemporarily";
        public const string DisableAllActionsTemporarilyCommandName = "DisableAllActionsTemporarily";
        public const string OpenInAnalysisViewCommandName = "OpenInAnalysisView";
        public const string ShowInDiagramCommandName = "ShowInDiagram";
        public const string RenameCommandName = "Rename";
        public const string FitColumnsCommandName = "FitColumns";
        public const string MoveCommandName = "Move";
        public const string MoveToNewGroupCommandName = "MoveToNewGroup";
        public const string ResultCommandName = "Result";
        public const string RemoveCommandName = "Remove";

        /// <summary>
        /// Plural Actions names act on the whole SelectedActions range and are registered against
        /// items of the multi-selection menu _cmnuActions.
        /// </summary>
        public const string CopyActionsCommandName = "CopyActions";

        public const string DisableActionsCommandName = "DisableActions";
        public const string EnableActionsCommandName = "EnableActions";
        public const string EnableActionsTemporarilyCommandName = "EnableActionsTemporarily";
        public const string DisableActionsTemporarilyCommandName = "DisableActionsTemporarily";
        public const string CopyOutActionsCommandName = "CopyOutActions";
        public const string MoveOutActionsCommandName = "MoveOutActions";
        public const string RemoveActionsCommandName = "RemoveActions";

        /// <summary>
        /// Singular Action names act on the active action only and are registered against items of
        /// _cmnuAction. Their enable and disable checks wrap ActiveAction in a one-element list so
        /// they can reuse the same WorkAreaControl tests as the plural forms.
        /// </summary>
        public const string RunActionCommandName = "RunAction";
        public const string InvalidateActionCommandName = "InvalidateAction";
        public const string DisableActionCommandName = "DisableAction";
        public const string EnableActionCommandName = "EnableAction";
        public const string DisableActionTemporarilyCommandName = "DisableActionTemporarily";
        public const string EnableActionTemporarilyCommandName = "EnableActionTemporarily";
        public const string AnnotateActionCommandName = "AnnotateAction";
        public const string CopyActionCommandName = "CopyAction";
        public const string PasteActionAfterCommandName = "PasteActionAfter";
        public const string CloneActionCommandName = "CloneAction";
        public const string TableMetadataCommandName = "TableMetadata";
        public const string SendSaveCommandName = "SendSave";
        public const string SuggestionsCommandName = "DatasetInsights";
        public const string ActionHelpCommandName = "ActionHelp";
        public const string CollapseCommandName = "Collapse";
        public const string SplitCommandName = "Split";
        public const string RemoveActionsFromCommandName = "RemoveActionsFrom";
        public const string RemoveActionCommandName = "RemoveAction";

        /// <summary>
        /// Cell names work on the grid's active cell. Throughout this class GetFooterRowCount
        /// supplies that cell's column index and GetHeaderRowCount its row index. These commands
        /// are registered against the mnu-prefixed elements rather than underscore fields.
        /// </summary>
        public const string CellSelectUnselectCommandName = "CellSelectUnselect";
        public const string CellCopyCommandName = "CellCopy";
        public const string CellCopyRowCommandName = "CellCopyRow";
        public const string CellProfilerCommandName = "CellProfiler";
        public const string CellFilterCommandName = "CellFilter";
        public const string CellFilterKeepCommandName = "CellFilterKeep";
        public const string CellFilterRemoveCommandName = "CellFilterRemove";
        public const string CellFilterGreaterCommandName = "CellFilterGreater";
        public const string CellFilterLessCommandName = "CellFilterLess";
        public const string CellCleanUpCommandName = "CellCleanUp";
        public const string CellCleanUpKeepCommandName = "CellCleanUpKeep";
        public const string CellCleanUpRemoveCommandName = "CellCleanUpRemove";
        public const string CellReplaceCommandName = "CellReplace";
        public const string CellTrimCommandName = "CellTrim";
        public const string CellTrimAboveRowCommandName = "CellTrimAboveRow";
        public const string CellTrimAboveValueCommandName = "CellTrimAboveValue";
        public const string CellTrimBelowRowCommandName = "CellTrimBelowRow";
        public const string CellTrimBelowValueCommandName = "CellTrimBelowValue";

        /// <summary>
        /// Column names work on the selected columns, which are read as indices from
        /// GetSelectedRows and turned into names by SelectedColumnNames. The unsuffixed Aggregate,
        /// Convert, Modify and Sort names have no case in commandManager_CommandExecuted.
        /// </summary>
        public const string ColumnFilterProfileCommandName = "ColumnFilterProfile";
        public const string ColumnFindCommandName = "ColumnFind";
        public const string ColumnCopyHeadersCommandName = "ColumnCopyHeaders";
        public const string ColumnCopyValuesCommandName = "ColumnCopyValues";
        public const string ColumnInsertCommandName = "ColumnInsert";
        public const string ColumnSelectCommandName = "ColumnSelect";
        public const string ColumnRenameCommandName = "ColumnRename";
        public const string ColumnAggregateCommandName = "ColumnAggregate";
        public const string ColumnAggregateSumCommandName = "ColumnAggregateSum";
        public const string ColumnAggregateCountCommandName = "ColumnAggregateCount";
        public const string ColumnAggregateCountDistinctCommandName = "ColumnAggregateCountDistinct";
        public const string ColumnAggregateAverageCommandName = "ColumnAggregateAverage";
        public const string ColumnAggregateMinCommandName = "ColumnAggregateMin";
        public const string ColumnAggregateMaxCommandName = "ColumnAggregateMax";
        public const string ColumnAggregateAnyCommandName = "ColumnAggregateAny";
        public const string ColumnAggregateConcatenateCommandName = "ColumnAggregateConcatenate";
        public const string ColumnConvertCommandName = "ColumnConvert";
        public const string ColumnConvertTextToDateCommandName = "ColumnConvertTextToDate";
        public const string ColumnConvertTextToNumberCommandName = "ColumnConvertTextToNumber";
        public const string ColumnConvertEverythingToTextCommandName = "ColumnConvertEverythingToText";
        public const string ColumnConvertEmptyToTextOrNumberCommandName = "ColumnConvertEmptyToTextOrNumber";
        public const string ColumnModifyCommandName = "ColumnModify";
        public const string ColumnModifyUppercaseCommandName = "ColumnModifyUppercase";
        public const string ColumnModifyLowercaseCommandName = "ColumnModifyLowercase";
        public const string ColumnModifyProperCaseCommandName = "ColumnModifyProperCase";
        public const string ColumnModifyTrimCommandName = "ColumnModifyTrim";
        public const string ColumnModifyCompactCommandName = "ColumnModifyCompact";
        public const string ColumnModifySanitizeCommandName = "ColumnModifySanitize";
        public const string ColumnModifyRemoveLineBreaksCommandName = "ColumnModifyRemoveLineBreaks";
        public const string ColumnModifyTruncateCommandName = "ColumnModifyTruncate";
        public const string ColumnModifyRoundUpCommandName = "ColumnModifyRoundUp";
        public const string ColumnModifyExpressionCommandName = "ColumnModifyExpression";
        public const string ColumnModifyRuleCommandName = "ColumnModifyRule";
        public const string ColumnSortCommandName = "ColumnSort";
        public const string ColumnSortAscCommandName = "ColumnSortAsc";
        public const string ColumnSortDescCommandName = "ColumnSortDesc";
        public const string ColumnKeepRowsCommandName = "ColumnKeepRows";
        public const string ColumnRemoveRowsCommandName = "ColumnRemoveRows";
        public const string ColumnRemoveCommandName = "ColumnRemove";

        #endregion

        /// <summary>
        /// Title menu and its items, resolved from the cmnuTitle resource by
        /// InitializeTableContextMenu in the constructor. InitializeCommands later registers these
        /// fields, so they must be resolved first.
        /// </summary>
        private ContextMenu _cmnuTitle;
        private MenuItem _mnuTableDerive;
        private MenuItem _mnuTableDeriveInNewGroup;
        private MenuItem _mnuTableDeriveChart;
        private MenuItem _mnuTableDeriveChartInNewGroup;
        private MenuItem _mnuTableDeriveCrossTable;
        private MenuItem _mnuTableDeriveCrossTableInNewGroup;
        private MenuItem _mnuTableMerge;
        private MenuItem _mnuTableDeriveFrom;
        private MenuItem _mnuTableCopy;
        private MenuItem _mnuTablePasteAction;
        private MenuItem _mnuTableDisableAllActions;
        private MenuItem _mnuTableEnableAllActions;
        private MenuItem _mnuTableDisableAllActionsTemporarily;
        private MenuItem _mnuTableEnableAllActionsTemporarily;
        private MenuItem _mnuTableOpenInAnalysisView;
        private MenuItem _mnuTableShowInDiagram;
        private MenuItem _mnuTableRename;
        private MenuItem _mnuTableFitColumns;
        private MenuItem _mnuTableMove;
        private MenuItem _mnuTableMoveToNewGroup;
        private MenuItem _mnuTableResult;
        private MenuItem _mnuTableRemove;
        /// <summary>
        /// Shown only while at least one of the four enable or disable all items is visible;
        /// UpdateCommands recomputes this after every command refresh.
        /// </summary>
        private Separator _sepEnableDisable;

        /// <summary>
        /// Multi-selection menu, opened by OpenMultipleActionsContextMenu when the right-clicked
        /// button belongs to a selection of two or more actions. Its headers are rewritten with the
        /// selection count each time it opens.
        /// </summary>
        private ContextMenu _cmnuActions;
        private MenuItem _mnuActionsCopy;
        private MenuItem _mnuActionsCopyOut;
        private MenuItem _mnuActionsMoveOut;
        private MenuItem _mnuActionsRemove;
        private MenuItem _mnuActionsDisable;
        private MenuItem _mnuActionsEnable;
        private MenuItem _mnuActionsEnableTemporarily;
        private MenuItem _mnuActionsDisableTemporarily;

        /// <summary>
        /// Single-action menu, opened by OpenActionContextMenu after a right click has made one
        /// action active.
        /// </summary>
        private ContextMenu _cmnuAction;
        private MenuItem _mnuActionRun;
        private MenuItem _mnuActionDisable;
        private MenuItem _mnuActionEnable;
        private MenuItem _mnuActionDisableTemporarily;
        private MenuItem _mnuActionEnableTemporarily;
        private MenuItem _mnuActionCopy;
        private MenuItem _mnuActionPaste;
        private MenuItem _mnuActionClone;
        private MenuItem _mnuActionAnnotate;
        private MenuItem _mnuActionHelp;
        private MenuItem _mnuActionInvalidate;
        private MenuItem _mnuActionTableMetadata;
        private MenuItem _mnuActionSuggestions;
        private MenuItem _mnuActionAnalyze;
        private MenuItem _mnuActionSendSave;
        private MenuItem _mnuActionCollapse;
        private MenuItem _mnuActionSplit;
        private MenuItem _mnuActionRemoveFrom;
        private MenuItem _mnuActionRemove;
        /// <summary>
        /// Separator registered together with _mnuActionCollapse under one command name, so both
        /// follow that command's state.
        /// </summary>
        private Separator _sepActionCollapse;

        /// <summary>
        /// Backing value for TableFontSize; the property setter also applies it to the grid through
        /// GridSizeHelper.
        /// </summary>
        private FontSizeSetting _tableFontSize;
        /// <summary>
        /// Anchor of Shift-click range selection. SelectAction always sets it, while
        /// SelectMultipleActions sets it only when it is null. AddActions sets it when new actions
        /// arrive selected. RemoveActions clears it or replaces it with the new active action,
        /// which keeps the anchor an action of this table.
        /// </summary>
        private ActionBase _selStartAction;
        /// <summary>
        /// Exists only while a drag can happen here. It is created by the mouse-move handler or by
        /// ShowActionDropZone, and set back to null after BeginDrag returns or by
        /// HideActionDropZone. For that reason every drag handler reaches it through the
        /// null-conditional operator.
        /// </summary>
        private ActionDragDropHandler _dragDropHelper;

        /// <summary>
        /// Last grid scroll offset recorded for each action. dataGrid_ScrollChanged writes it, and
        /// Update hands it back to the grid when that action is shown again. RemoveActions deletes
        /// the entries of removed actions.
        /// </summary>
        public Dictionary<ActionBase, Point> ActionScrollOffsets { get; set; } = new ();

        /// <summary>
        /// Placeholder shown instead of data when OverrideDataset has zero rows. Left empty, an
        /// empty override still gets its colors, columns and a row count of zero.
        /// </summary>
        public string EmptyOverrideDatasetMessage { get; set; } = string.Empty;

        /// <summary>
        /// Actions highlighted in the toolbar; SelectMultipleActions builds them in table order.
        /// Every assignment to IsTableControlSelected clears the list, and so does SetActiveAction
        /// whenever isSelected is not null.
        /// </summary>
        public List<ActionBase> SelectedActions { get; private set; } = new ();

        /// <summary>
        /// Holds the name-to-menu-element registrations; InitializeCommands fills it on Loaded and
        /// control_Unloaded calls Clear3 on it.
        /// </summary>
        public ShortcutManager CommandManager = new ();

        /// <summary>
        /// The grid's callback slots are filled here, before any Table is known, so each handler
        /// reaches the table and work area only when it runs. The three context-menu initializers
        /// also run here because InitializeCommands, which runs later on Loaded, registers the
        /// fields they fill.
        /// </summary>
        public TableViewControl()
        {
            // InitializeComponent creates the named XAML elements, DataGrid included, so it has to
            // come before anything below touches them.
            this.InitializeComponent();

            this.DataGrid.SetCellStyleProvider(this.GetCellTextAlignmentColor);

            this.DataGrid.SetCellDoubleClickHandler(this.HandleColumnResized);
            this.DataGrid.SetRowSelectedHandler(this.HandleColumnClick);
            this.DataGrid.SetRowActivatedHandler(this.HandleColumnDoubleClick);
            this.DataGrid.SetCellValidator(this.HandleSelectionChanging);
            this.DataGrid.SetBeginEditHandler(this.HandleActiveCellChanged);
            this.DataGrid.SetEndEditHandler(this.HandleSelectedColumnsChanged);

            // The slots given HandleDragStarting and HandleDragCompleted here are the same ones
            // exposed by ColumnsDragStartingCallback and ColumnsDragCompletedCallback. Assigning
            // those properties therefore replaces these two handlers.
            this.DataGrid.SetSortChangedHandler(this.HandleDragStarting);
            this.DataGrid.SetSelectionChangedHandler(this.HandleDragCompleted);
            this.DataGrid.SetColumnsSortHandler(this.HandleColumnsDrop);
            this.DataGrid.SetUnloadedHandler(this.HandleCellDoubleClick);

            this.InitializeTableContextMenu();
            this.InitializeActionsContextMenu();
            this.InitializeActionContextMenu();
        }

        /// <summary>
        /// Optional hook awaited by HandleColumnDoubleClick with the column index. Returning true
        /// ends that handler before it opens the column profile.
        /// </summary>
        public Func<int, Task<bool>> OverrideColumnDoubleClickCallback { get; set; }

        /// <summary>
        /// When set, this dataset replaces the active action's data everywhere.
        /// GetActiveOrOverrideDataset and GetOutputOrOverrideDataset return it first, Update shows
        /// it ahead of any output or input, and its cells take ErrorTextBrush for errors.
        /// </summary>
        public Morph.FSContracts.IDataset OverrideDataset { get; set; }

        /// <summary>
        /// Rebuilds the toolbar from scratch. Buttons are cleared, one is added per action in
        /// Table.Actions order, and then the table's active action, or its source action when none
        /// is active, becomes active. Passing false for isSelected empties SelectedActions. The
        /// grid is refreshed only if the active action or its selection actually changed.
        /// </summary>
        public override void Initialize(WorkspaceTableControl tableControl)
        {
            base.Initialize(tableControl);

            this.tbrActions.Items.Clear();

            foreach (ActionBase action in this.Table.Actions)
            {
                this.AddActionButton(action);
            }

            this.SetActiveAction(this.Table.ActiveAction ?? this.Table.SourceAction, false);
        }

        /// <summary>
        /// Commands are registered each time the control loads and cleared when it unloads, so a
        /// control taken out of the tree and put back re-registers from a Reset state.
        /// </summary>
        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitializeCommands();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            this.CommandManager.Clear3();
        }

        /// <summary>
        /// Applies only when the active action's output is invalid but its input is valid, the case
        /// in which Update may show an info banner above input data. The banner hides when the
        /// control is too short. Example: toolbar 30, RowHeaderWidth 20 and scroll bar 17 give 30 +
        /// 60 + 17 + 10 = 117, so bdrInfo shows only while the new height exceeds 117.
        /// </summary>
        private void control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActiveAction != null && !this.ActiveAction.IsOutputValid && this.ActiveAction.IsInputValid)
            {
                double tbrHeight = this.tbrActions.ActualHeight + (this.DataGrid.RowHeaderWidth * 3) + this.DataGrid.GetScrollBarHeight() + 10;
                WpfUtil.SetVisibility(e.NewSize.Height > tbrHeight, this.bdrInfo);
            }
        }

        /// <summary>
        /// Switches the layout between grid and message. When visible, the grid row takes all star
        /// space and the info row sizes to its content. When hidden, the grid row collapses to zero
        /// and the info row takes the space, so tbInfo can use the full height.
        /// </summary>
        private void SetDataGridVisibility(bool isVisible)
        {
            WpfUtil.SetVisibility(isVisible, this.DataGrid);
            if (isVisible)
            {
                this.rowGrid.Height = new GridLength(1, GridUnitType.Star);
                this.rowInfo.Height = GridLength.Auto;
            }
            else
            {
                this.rowGrid.Height = new GridLength(0);
                this.rowInfo.Height = new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Repaints the grid for the active action and returns a completed task; nothing here
        /// awaits. One source is chosen, in this order: OverrideDataset; else the output when
        /// IsOutputValid; else the input, when it is valid and the active action is not the table's
        /// source action. With no active action, only the placeholder reset and ApplyOptions run.
        /// </summary>
        public override Task Update()
        {
            // The placeholder is cleared first so a message from an earlier update does not linger
            // once data or a different message is set below.
            this.DataGrid.SetPlaceholderText(string.Empty);
            this.DataGrid.ApplyOptions(true, false);

            if (this.ActiveAction != null)
            {
                // tbInfo is rebuilt from empty on every update; the input branch further down
                // appends its note to whatever the state checks wrote.
                this.tbInfo.Text = string.Empty;

                Table table;
                Morph.FSContracts.IDataset dataset;
                Morph.FSContracts.Dataset outputDataset;
                Morph.FSContracts.Dataset inputDataset;
                if (this.OverrideDataset != null)
                {
                    dataset = this.OverrideDataset;
                    // With a message set and a zero-length override, only the placeholder is set;
                    // columns and row count are left untouched in that case.
                    if (!string.IsNullOrEmpty(this.EmptyOverrideDatasetMessage) && dataset.Length == 0)
                    {
                        this.DataGrid.SetPlaceholderText(this.EmptyOverrideDatasetMessage);
                    }
                    else
                    {
                        // In the override and output branches all four grid colors come from one
                        // resource key. The input branch uses a separate key ending in Input so
                        // input data is colored differently.
                        this.DataGrid.SetAlternateRowColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));
                        this.DataGrid.SetReadOnlyColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));
                        this.DataGrid.SetHeaderBackgroundColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));
                        this.DataGrid.SetBorderColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));

                        this.AddColumnsToTable(dataset);
                        this.DataGrid.SetRowCount(dataset.Length);
                    }

                    this.SetDataGridVisibility(true);
                }
                else if (this.ActiveAction.IsOutputValid)
                {
                    this.DataGrid.SetAlternateRowColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));
                    this.DataGrid.SetReadOnlyColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));
                    this.DataGrid.SetHeaderBackgroundColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));
                    this.DataGrid.SetBorderColor((Color)this.FindResource("Morph.Color.BadDataHighlight"));

                    table = this.ActiveAction.Table;
                    // A skipped table shows one of three placeholder texts and no rows. A
                    // DeriveTableAction source gets the auto-run wording, a sandbox the
                    // semi-automatic wording, and any other table the clutter wording. The
                    // DeriveTableAction check wins over the sandbox check.
                    if (table != null && table.IsSkipped)
                    {
                        if (table.SourceAction is DeriveTableAction)
                        {
                            this.DataGrid.SetPlaceholderText(Localizer.Localize("ActionsCannotBeRunDueToAutoRunSettings"));
                        }
                        else if (table.IsSandbox)
                        {
                            this.DataGrid.SetPlaceholderText(Localizer.Localize("ActionsCannotBeRunInSemiAutomaticMode"));
                        }
                        else
                        {
                            this.DataGrid.SetPlaceholderText(Localizer.Localize("TableIsMarkedAsClutterTable"));
                        }
                    }
                    else
                    {
                        // Output data allows filtering and the input branch turns filtering off,
                        // so the flag follows which dataset is on screen in these two branches.
                        outputDataset = this.ActiveAction.FirstOutput.Dataset;

                        this.AddColumnsToTable(outputDataset);
                        this.DataGrid.AllowFiltering = true;
                        this.DataGrid.SetRowCount(outputDataset.Length);
                    }

                    this.SetDataGridVisibility(true);
                }
                else
                {
                    // Only Pending and Running produce a state text. With auto-run on, actions
                    // with side effects get a different hint from those needing manual execution.
                    // With auto-run off, the user is told to switch mode or press play.
                    if (this.ActiveAction.State == ActionState.Pending)
                    {
                        if (this.GetWorkArea().Module.AutoRun)
                        {
                            if (this.ActiveAction.CausesSideEffects)
                            {
                                this.tbInfo.Text = Localizer.Localize("TableOutputHasSideEffectsUsePlayButton");
                            }
                            else
                            {
                                this.tbInfo.Text = Localizer.Localize("TableOutputNeedsManualExecutionUsePlayButton");
                            }
                        }
                        else
                        {
                            this.tbInfo.Text = Localizer.Localize("SwitchToAutoRunExecutionModeOrUsePlayButton");
                        }
                    }
                    else if (this.ActiveAction.State == ActionState.Running)
                    {
                        this.tbInfo.Text = Localizer.Localize("TableOutputCalculationIsOngoing");
                    }

                    // Input is shown only when it is valid and the active action is not the
                    // table's source action. Otherwise the grid is hidden and tbInfo may grow to
                    // any height.
                    if (this.ActiveAction.IsInputValid && this.ActiveAction != this.Table.SourceAction)
                    {
                        inputDataset = this.ActiveAction.FirstInput.Dataset;

                        this.AddColumnsToTable(inputDataset);
                        this.DataGrid.SetAlternateRowColor((Color)this.FindResource("Morph.Color.BadDataHighlightInput"));
                        this.DataGrid.SetReadOnlyColor((Color)this.FindResource("Morph.Color.BadDataHighlightInput"));
                        this.DataGrid.SetHeaderBackgroundColor((Color)this.FindResource("Morph.Color.BadDataHighlightInput"));
                        this.DataGrid.SetBorderColor((Color)this.FindResource("Morph.Color.BadDataHighlightInput"));
                        this.DataGrid.AllowFiltering = false;

                        this.DataGrid.SetRowCount(inputDataset.Length);
                        // The input note is appended after the state text, and the text block is
                        // capped at a height of 40 so the grid below keeps its space.
                        this.tbInfo.Text += Localizer.Localize("InputIsAvailableErrorIsDueToPreviousAction");
                        this.tbInfo.MaxHeight = 40;

                        this.SetDataGridVisibility(true);
                    }
                    else
                    {
                        this.SetDataGridVisibility(false);
                        this.tbInfo.MaxHeight = double.PositiveInfinity;
                    }
                }

                // Hands the grid the offset last recorded for this action, if
                // dataGrid_ScrollChanged stored one.
                if (this.ActionScrollOffsets.TryGetValue(this.ActiveAction, out Point offset))
                {
                    this.DataGrid.HandlePointClick(offset);
                }

                // The banner border follows the final text. An empty tbInfo, as after the override
                // and output branches, hides it.
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.tbInfo.Text), this.bdrInfo);
                this.DataGrid.Refresh();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// When the press targets a different action, or this table is not the selected one, the
        /// delegate from GetRowFilter sees the action first. A true answer marks the press handled,
        /// so the button does not act on it. A missing delegate leaves the event unhandled.
        /// </summary>
        private void btnAction_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ActionBase action = (ActionBase)((SelectableImageTile)sender).Tag;
            if (action != this.ActiveAction || !this.GetTableControl().IsSelected)
            {
                e.Handled = this.GetRowFilter()?.Invoke(action) ?? false;
            }
        }

        /// <summary>
        /// A Control-release runs the workflow up to the clicked action. The modifier comparison is
        /// exact, so Control together with Shift or Alt does nothing here.
        /// </summary>
        private void btnAction_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                ActionBase action = (ActionBase)((SelectableImageTile)sender).Tag;
                this.GetWorkArea().RunUpToAction(action);
            }
        }

        /// <summary>
        /// Right-clicking inside an existing multi-selection keeps that selection and opens the
        /// plural menu. Any other right-click first selects only that action and then opens the
        /// single-action menu. No menu opens while the work area's side bar is open, though the
        /// selection still changes.
        /// </summary>
        private void btnAction_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ActionBase action = (ActionBase)((SelectableImageTile)sender).Tag;
            if (this.SelectedActions.Count > 1 && this.SelectedActions.Contains(action) && !this.GetWorkArea().SideBar.IsOpen)
            {
                this.OpenMultipleActionsContextMenu();
            }
            else
            {
                this.SelectAction(action);

                if (this.ActiveAction != null && !this.GetWorkArea().SideBar.IsOpen)
                {
                    this.OpenActionContextMenu();
                }
            }
        }

        /// <summary>
        /// Shift alone extends the range from the anchor; any other modifier state, including none,
        /// selects just this action.
        /// </summary>
        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            ActionBase action = (ActionBase)((SelectableImageTile)sender).Tag;
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                this.SelectMultipleActions(action);
            }
            else
            {
                this.SelectAction(action);
            }
        }

        /// <summary>
        /// Inserts buttons for the given actions and makes the first one active. With index -1 each
        /// is appended; otherwise they take consecutive slots, e.g. index 2 with three actions
        /// gives positions 2, 3 and 4 in list order. The list must be non-empty because actions[0]
        /// is read. isSelected works as in SetActiveAction, and true also makes the first action
        /// the Shift anchor.
        /// </summary>
        public void AddActions(List<ActionBase> actions, int index = -1, bool? isSelected = null)
        {
            foreach (ActionBase action in actions)
            {
                if (index == -1)
                {
                    this.AddActionButton(action);
                }
                else
                {
                    this.AddActionButton(action, index++);
                }
            }

            this.SetActiveAction(actions[0], isSelected);

            if (isSelected == true)
            {
                this._selStartAction = actions[0];
            }
        }

        /// <summary>
        /// Removes the buttons of actions that are still listed in Table.Actions, because the
        /// replacement is picked from indices in that list. If the active action is removed, the
        /// action after the highest removed index becomes active, else the one before the lowest.
        /// Example: with A, B, C, D, removing B and C while B is active gives min 1, max 2 and
        /// picks D. Removing C and D while D is active picks B.
        /// </summary>
        public void RemoveActions(List<ActionBase> actions)
        {
            SelectableImageTile btn;
            ActionBase newActiveAction = null;

            if (this.ActiveAction != null && actions.Contains(this.ActiveAction))
            {
                int min = actions.Min(a => this.Table.Actions.IndexOf(a));
                int max = actions.Max(a => this.Table.Actions.IndexOf(a));

                if (max < this.Table.Actions.Count - 1)
                {
                    newActiveAction = this.Table.Actions[max + 1];
                }
                else if (min > 0)
                {
                    newActiveAction = this.Table.Actions[min - 1];
                }
            }

            foreach (ActionBase action in actions)
            {
                // Each removed action loses its saved scroll offset, and every handler that
                // AddActionButton attached is detached before the button leaves the toolbar.
                this.ActionScrollOffsets.Remove(action);

                btn = this.FindActionButton(action);
                btn.PreviewMouseDown -= this.btnAction_PreviewMouseDown;
                btn.PreviewMouseLeftButtonUp -= this.btnAction_PreviewMouseLeftButtonUp;
                btn.MouseRightButtonDown -= this.btnAction_MouseRightButtonDown;
                btn.RemoveDragMoved(this.btnAction_BigMouseMove);
                btn.Click -= this.btnAction_Click;
                btn.DragOver -= this.btnAction_DragOver;
                btn.DragEnter -= this.btnAction_DragEnter;
                btn.DragLeave -= this.btnAction_DragLeave;
                btn.Drop -= this.btnAction_Drop;

                this.tbrActions.Items.Remove(btn);

                // An anchor that is being removed is cleared, so a later Shift-click does not look
                // up an action that is gone.
                if (action == this._selStartAction)
                {
                    this._selStartAction = null;
                }
            }

            // The replacement active action also becomes the anchor; passing false here empties
            // SelectedActions.
            if (newActiveAction != null)
            {
                this.SetActiveAction(newActiveAction, false);
                this._selStartAction = newActiveAction;
            }
        }

        /// <summary>
        /// Shifts the block one place left: the target is one before the first action's index, e.g.
        /// first action at 3 gives 2. The list is expected in table order.
        /// </summary>
        public void MoveLeftActions(List<ActionBase> actions)
        {
            int newIndex = this.Table.Actions.IndexOf(actions[0]) - 1;
            this.MoveActions(actions, newIndex);
        }

        /// <summary>
        /// Shifts the block one place right: the target is one past the last action's index, e.g.
        /// last at 4 gives 5. If the last action is already at the end, the target equals Count and
        /// MoveActions appends.
        /// </summary>
        public void MoveRightActions(List<ActionBase> actions)
        {
            int newIndex = this.Table.Actions.IndexOf(actions[actions.Count - 1]) + 1;
            this.MoveActions(actions, newIndex);
        }

        /// <summary>
        /// Reorders only the buttons, and uses newIndex, a position in Table.Actions, directly as a
        /// toolbar index, so both lists must be in the same order. Each button is removed and
        /// reinserted, and when moving left the insert index advances to keep the block's order.
        /// Example: A B C D E, moving B C right to 3 gives A C D B E, then A D B C E. Moving C D
        /// left to 1 gives A C B D E, then A C D B E.
        /// </summary>
        public void MoveActions(List<ActionBase> actions, int newIndex)
        {
            SelectableImageTile btn;
            bool isEnd = newIndex >= this.Table.Actions.Count;
            int oldIndex = this.Table.Actions.IndexOf(actions[0]);
            bool isMovedUp = newIndex < oldIndex;

            foreach (ActionBase action in actions)
            {
                btn = this.FindActionButton(action);
                this.tbrActions.Items.Remove(btn);
                if (isEnd)
                {
                    this.tbrActions.Items.Add(btn);
                }
                else
                {
                    this.tbrActions.Items.Insert(newIndex, btn);
                    if (isMovedUp)
                    {
                        newIndex++;
                    }
                }

                // The start marker depends on whether a button is first, so it is recomputed for
                // every moved button.
                this.SetActionButtonVerticalLineVisibility(btn);
            }
        }

        /// <summary>
        /// Builds one non-focusable, drop-accepting button whose Tag holds the action; every button
        /// handler reads the action back from Tag. An index of -1 appends and any other value
        /// inserts there. This list of attached handlers has to stay in step with the detach list
        /// in RemoveActions.
        /// </summary>
        private void AddActionButton(ActionBase action, int index = -1)
        {
            SelectableImageTile button = new ()
            {
                Image = ActionRegistry.GetActionImage(action),
                Focusable = false,
                AllowDrop = true,
                Tag = action,
            };

            button.PreviewMouseDown += this.btnAction_PreviewMouseDown;
            button.PreviewMouseLeftButtonUp += this.btnAction_PreviewMouseLeftButtonUp;
            button.MouseRightButtonDown += this.btnAction_MouseRightButtonDown;
            button.AddDragMoved(this.btnAction_BigMouseMove);
            button.Click += this.btnAction_Click;
            button.DragOver += this.btnAction_DragOver;
            button.DragEnter += this.btnAction_DragEnter;
            button.DragLeave += this.btnAction_DragLeave;
            button.Drop += this.btnAction_Drop;

            if (index == -1)
            {
                this.tbrActions.Items.Add(button);
            }
            else
            {
                this.tbrActions.Items.Insert(index, button);
            }

            // The start marker is set after the insert because
            // SetActionButtonVerticalLineVisibility reads the button's position in the toolbar.
            WindowHelper.UpdateOverlayImage(button);
            WindowHelper.UpdateNoteIndicator(button);
            this.SetActionButtonVerticalLineVisibility(button);
        }

        /// <summary>
        /// The marker shows only for a start action that is not the first button, so the first
        /// button never shows it. The Count check guards the read of Items[0] on an empty toolbar.
        /// </summary>
        private void SetActionButtonVerticalLineVisibility(SelectableImageTile btn)
        {
            btn.SetIsVisible(this.tbrActions.Items.Count > 0 && btn != this.tbrActions.Items[0] && ((ActionBase)btn.Tag).IsStartAction());
        }

        /// <summary>
        /// Style provider for grid cells. It returns an empty, left-aligned, unbrushed tuple for a
        /// cell outside the dataset or a field without a MetaColumn. Otherwise error text uses
        /// ErrorTextBrush for an override or a calculated output, and ErrorTextBrushInput when only
        /// the input is calculated. The MetaColumn's format then drives text and alignment through
        /// CellFormatting.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellTextAlignmentColor(int col, int row)
        {
            Tuple<string, TextAlignment, Brush, Brush> err = new (string.Empty, TextAlignment.Left, null, null);

            Morph.FSContracts.IDataset dataset = this.GetActiveOrOverrideDataset();
            if (ContractsUtil.IsCellLocationValid(dataset, col, row))
            {
                Brush errForeground = null;
                // The override test comes first so ActiveAction is not read for an override.
                // Without an override, a valid cell location means GetActiveDataset found a
                // dataset, and therefore an active action exists.
                if (this.OverrideDataset != null || MetaDataset.IsCalculated(this.ActiveAction.FirstOutput))
                {
                    errForeground = ErrorTextBrush;
                }
                else if (MetaDataset.IsCalculated(this.ActiveAction.FirstInput))
                {
                    errForeground = ErrorTextBrushInput;
                }

                MetaColumn metaColumn = dataset.Fields[col].MetaColumn;
                if (metaColumn != null)
                {
                    err = CellFormatting.GetCellTextAndAlignmentColorWithFormat(dataset, metaColumn.Format, col, row, NullCellBrush, errForeground);
                }
            }

            return err;
        }

        /// <summary>
        /// Maps a grid column index to the MetaColumn of the displayed field. It returns null when
        /// there is no dataset, no fields or the index is out of range; e.g. width 5 accepts 0 to
        /// 4, and col 5 gives null.
        /// </summary>
        private MetaColumn GetActiveActionMetaColumnByIndex(int col)
        {
            IDataset dataset = this.GetActiveOrOverrideDataset();
            if (dataset != null && dataset.Width > 0 && col.IsBetween(0, dataset.Width - 1))
            {
                return dataset.Fields[col].MetaColumn;
            }

            return null;
        }

        /// <summary>
        /// Picks the data a non-override view shows: the output when calculated, else the input
        /// when calculated, else null. A calculated output wins even when the input is also
        /// calculated.
        /// </summary>
        public Morph.FSContracts.Dataset GetActiveDataset()
        {
            Morph.FSContracts.Dataset ds = null;
            if (this.ActiveAction != null)
            {
                if (MetaDataset.IsCalculated(this.ActiveAction.FirstOutput))
                {
                    ds = this.ActiveAction.FirstOutput.Dataset;
                }
                else if (MetaDataset.IsCalculated(this.ActiveAction.FirstInput))
                {
                    ds = this.ActiveAction.FirstInput.Dataset;
                }
            }

            return ds;
        }

        /// <summary>
        /// Override first, then GetActiveDataset. Dataset, the cell styling and the column lookups
        /// all read through here, so an override replaces the action data for them.
        /// </summary>
        public Morph.FSContracts.IDataset GetActiveOrOverrideDataset()
        {
            Morph.FSContracts.IDataset ds = this.OverrideDataset;
            if (ds == null)
            {
                ds = this.GetActiveDataset();
            }

            return ds;
        }

        /// <summary>
        /// Unlike GetActiveOrOverrideDataset, this returns the active action's first output without
        /// checking that it is calculated. It is null only when there is neither an override nor an
        /// active action.
        /// </summary>
        public Morph.FSContracts.IDataset GetOutputOrOverrideDataset()
        {
            if (this.OverrideDataset != null)
            {
                return this.OverrideDataset;
            }

            if (this.ActiveAction != null)
            {
                return this.ActiveAction.FirstOutput.Dataset;
            }

            return null;
        }

        /// <summary>
        /// False when there is no active action, so commands can be gated on it without a separate
        /// null check.
        /// </summary>
        private bool IsActiveActionOutputValid => this.ActiveAction?.IsOutputValid ?? false;

        /// <summary>
        /// Passes both indices straight to SelectRange; SelectMetaColumn makes the same call with
        /// -1 as the row.
        /// </summary>
        public void ActivateColumnAndRow(int col, int row)
        {
            this.DataGrid.SelectRange(col, row);
        }

        /// <summary>
        /// Writes a new grid column width back to the field's MetaColumn, passes that MetaColumn to
        /// the work area's HandleTableColumnResized, and marks the project changed. Columns without
        /// a MetaColumn are ignored. ResizeColumn does the reverse, pushing a MetaColumn width into
        /// grid columns.
        /// </summary>
        private void HandleColumnResized(int col, int newWidth)
        {
            MetaColumn metaColumn = this.GetActiveActionMetaColumnByIndex(col);
            if (metaColumn != null)
            {
                metaColumn.Width = newWidth;
                this.GetWorkArea().HandleTableColumnResized(metaColumn);
                this.GetWorkArea().Project.IsChanged = true;
            }
        }

        /// <summary>
        /// Only asks the tool window manager to refresh its filter column; the column index is not
        /// used.
        /// </summary>
        private void HandleColumnClick(int col)
        {
            this.GetWorkArea().AppControl.ToolWindowManager.RefreshFilterColumn();
        }

        /// <summary>
        /// async void, so the grid that invokes this does not wait for the callback. The override
        /// is awaited first, and a true result ends the handler. Otherwise the column profile
        /// opens, but only while the active action's output is valid.
        /// </summary>
        private async void HandleColumnDoubleClick(int col)
        {
            if (this.OverrideColumnDoubleClickCallback != null)
            {
                bool handledByOverride = await this.OverrideColumnDoubleClickCallback(col);
                if (handledByOverride)
                {
                    return;
                }
            }

            if (this.ActiveAction != null && this.ActiveAction.IsOutputValid)
            {
                this.GetWorkArea().AppControl.ToolWindowManager.ShowColumnProfile(null);
            }
        }

        /// <summary>
        /// Returns true only when a GetRowFilter delegate exists and answers false for the control,
        /// column and row tuple. A missing delegate gives null, which does not equal false, so the
        /// result is false.
        /// </summary>
        private bool HandleSelectionChanging(int col, int row)
        {
            return this.GetRowFilter()?.Invoke(new Tuple<TableViewControl, int, int>(this, col, row)) == false;
        }

        /// <summary>
        /// Keeps the selection bar, the tool windows and the status line in step with the grid.
        /// </summary>
        private void HandleActiveCellChanged()
        {
            this.GetWorkArea().UpdateSelectionBar(this.GetTableControl());
            this.GetWorkArea().AppControl.ToolWindowManager.RefreshToolWindows();
            this.GetWorkArea().AppControl.ShowStatus(false);
        }

        private void HandleSelectedColumnsChanged()
        {
            this.GetWorkArea().UpdateSelectionBar(this.GetTableControl());

            // The column window is refreshed when it shows a column other than the active
            // one.
            if (this.GetWorkArea().AppControl.ToolWindowManager.FilterColumnWindow() != null && this.ActiveColumnName != this.GetWorkArea().AppControl.ToolWindowManager.FilterColumnWindow().ColumnName)
            {
                this.GetWorkArea().AppControl.ToolWindowManager.RefreshFilterColumn();
            }
        }

        /// <summary>
        /// Turns dropped column headers into a new action. A negative index means first, the last
        /// index means last, and anything else means after the column at that index. Example: with
        /// five columns, 4 gives Last and 2 gives after column 2's name. Control alone adds the
        /// columns with a ColumnPositionRule; otherwise the columns are reordered.
        /// </summary>
        private void HandleColumnsDrop(List<DataGridColumn> columns, int index)
        {
            string afterColumnName = string.Empty;
            ColumnPosition position = ColumnPosition.AfterColumn;

            if (index < 0)
            {
                position = ColumnPosition.First;
            }
            else if (index == this.DataGrid.Columns.Count - 1)
            {
                position = ColumnPosition.Last;
            }
            else
            {
                afterColumnName = this.DataGrid.Columns[index].Name;
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                ActionAccelerator.AddAddColumnsAction(columns.Select(c => c.Name).ToList(), new ColumnPositionRule(false) { Position = position, AfterColumnName = afterColumnName });
            }
            else
            {
                ActionAccelerator.AddReorderColumnsAction(columns.Select(b => b.Name).ToList(), afterColumnName, position);
            }
        }

        /// <summary>
        /// Adds a keep filter for the active cell's value, or a remove filter when exactly Control
        /// is held.
        /// </summary>
        private void HandleCellDoubleClick()
        {
            this.AddFilterBySelectedCell(Keyboard.Modifiers == ModifierKeys.Control);
        }

        /// <summary>
        /// Lowers the whole table control's opacity during a drag; HandleDragCompleted restores
        /// full opacity. The button mouse-move handler calls both around BeginDrag.
        /// </summary>
        private void HandleDragStarting()
        {
            this.GetTableControl().Opacity = 0.8;
        }

        private void HandleDragCompleted()
        {
            this.GetTableControl().Opacity = 1;
        }

        /// <summary>
        /// Re-raised from the grid's scroll bars with this control as sender, so subscribers can
        /// tell which table the press came from.
        /// </summary>
        public event MouseButtonEventHandler HScrollBarPreviewMouseDown;

        public event MouseButtonEventHandler VScrollBarPreviewMouseDown;

        private void dataGrid_HScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnHScrollBarPreviewMouseDown(e);
        }

        private void dataGrid_VScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnVScrollBarPreviewMouseDown(e);
        }

        /// <summary>
        /// Records the scroll position for the active action; Update hands it back the next time
        /// that action is shown. Nothing is stored while no action is active.
        /// </summary>
        private void dataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.ActiveAction != null)
            {
                this.ActionScrollOffsets[this.ActiveAction] = new Point(e.HorizontalOffset, e.VerticalOffset);
            }
        }

        /// <summary>
        /// A press on the cells of an unselected table goes first to the GetRowFilter delegate with
        /// this control; a true answer marks it handled.
        /// </summary>
        private void dataGrid_CellsAreaPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsTableControlSelected)
            {
                e.Handled = this.GetRowFilter()?.Invoke(this) ?? false;
            }
        }

        protected virtual void OnHScrollBarPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.HScrollBarPreviewMouseDown?.Invoke(this, e);
        }

        protected virtual void OnVScrollBarPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.VScrollBarPreviewMouseDown?.Invoke(this, e);
        }

        /// <summary>
        /// Setting the state restyles the grid. Sandbox tables get the sandbox selection color and
        /// a read-only grid, other tables get the table color, and a clutter table hides the grid
        /// entirely. The base value is assigned first because each line below reads it back.
        /// </summary>
        public override TableState State
        {
            get => base.State;
            set
            {
                base.State = value;
                this.DataGrid.SetSelectionBackgroundColor(base.State == TableState.Sandbox ? (Color)this.FindResource("Morph.Color.Sandbox") : (Color)this.FindResource("Morph.Color.Table"));
                this.DataGrid.SetIsReadOnly(base.State == TableState.Sandbox);
                WpfUtil.SetVisibility(base.State != TableState.Clutter, this.DataGrid);
            }
        }

        /// <summary>
        /// Any assignment, even of an unchanged value, clears SelectedActions and restyles the
        /// buttons and grid colors; only the grid redraw is skipped when the value did not change.
        /// A selected table also moves keyboard focus into the grid.
        /// </summary>
        public override bool IsTableControlSelected
        {
            get => base.IsTableControlSelected;
            set
            {
                bool changed = base.IsTableControlSelected != value;
                base.IsTableControlSelected = value;
                this.SelectedActions.Clear();
                this.UpdateActionButtons();
                if (base.IsTableControlSelected)
                {
                    this.DataGrid.SetHoverColor((Color)this.FindResource("Morph.Color.TableViewSelectedText"));
                    this.DataGrid.SetActiveColor((Color)this.FindResource("Morph.Color.TableViewSelectedBg"));
                    this.DataGrid.SetInactiveColor((Color)this.FindResource("Morph.Color.TableViewSelectedActiveCell"));
                    this.DataGrid.SetDisabledColor((Color)this.FindResource("Morph.Color.TableViewSelectedActiveCellSelection"));
                    this.DataGrid.FocusGrid();
                }
                else
                {
                    this.DataGrid.SetHoverColor((Color)this.FindResource("Morph.Color.TableViewNonSelectedText"));
                    this.DataGrid.SetActiveColor((Color)this.FindResource("Morph.Color.TableViewNonSelectedBg"));
                    this.DataGrid.SetInactiveColor((Color)this.FindResource("Morph.Color.TableViewNonSelectedActiveCell"));
                    this.DataGrid.SetDisabledColor((Color)this.FindResource("Morph.Color.TableViewNonSelectedActiveCellSelection"));
                }

                if (changed)
                {
                    this.DataGrid.Refresh();
                }
            }
        }

        /// <summary>
        /// Cell of the displayed dataset at the grid's active position, with GetFooterRowCount as
        /// column and GetHeaderRowCount as row. Null when there is no active action or either index
        /// is negative.
        /// </summary>
        public Morph.FSContracts.Cell ActiveCell
        {
            get
            {
                if (this.ActiveAction != null && this.DataGrid.GetFooterRowCount() >= 0 && this.DataGrid.GetHeaderRowCount() >= 0)
                {
                    return this.GetActiveOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount());
                }

                return null;
            }
        }

        /// <summary>
        /// Hands an offset to the grid through the same call Update uses to restore
        /// ActionScrollOffsets.
        /// </summary>
        public void SetScrollOffset(Point offset)
        {
            this.DataGrid.HandlePointClick(offset);
        }

        /// <summary>
        /// Focus goes to the grid rather than to the user control itself.
        /// </summary>
        public override void Focus()
        {
            this.DataGrid.FocusGrid();
        }

        public override Morph.FSContracts.IDataset Dataset => this.GetActiveOrOverrideDataset();

        /// <summary>
        /// Applies a MetaColumn's width to every displayed column whose field carries that
        /// MetaColumn, redrawing after each one. Fields beyond the grid's column count are skipped.
        /// An exception while setting a width is caught, and the loop moves on to the next field.
        /// </summary>
        public void ResizeColumn(MetaColumn metaColumn)
        {
            Morph.FSContracts.IDataset dataset = this.GetActiveOrOverrideDataset();
            if (dataset != null && this.DataGrid.Columns.Count > 0)
            {
                foreach (Morph.FSContracts.Field field in dataset.Fields.Where(f => f.MetaColumn == metaColumn).Cast<Morph.FSContracts.Field>())
                {
                    int index = Array.IndexOf(dataset.Fields, field);
                    if (index.IsBetween(0, this.DataGrid.Columns.Count - 1))
                    {
                        try
                        {
                            this.DataGrid.Columns[index].Width = metaColumn.Width;
                            this.DataGrid.Refresh();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits the active action's note in a dialog. A confirmed, trimmed text that differs from
        /// the current note is first pushed to the undo stack with old and new values, then stored.
        /// The action is marked Modified only if its state was None. The side bar note and the
        /// button's note indicator are refreshed afterwards. Cancel or an unchanged note does
        /// nothing.
        /// </summary>
        public void EditActionNote()
        {
            ActionBase action = this.ActiveAction;
            if (action == null)
            {
                return;
            }

            string note = action.Note;
            bool result = InputDialog.ShowDialog(ref note, Localizer.Localize("OperationNoteTheUserEditableComment"), 1000, false, true, owner: Window.GetWindow(this));
            if (result)
            {
                note = note.Trim();
                if (action.Note != note)
                {
                    UndoRedoManager.Push(new ObjectDescriptionItem(action, action.Note, note));
                    action.Note = note;
                    if (action.ModificationState == ModificationState.None)
                    {
                        action.ModificationState = ModificationState.Modified;
                    }

                    if (this.GetWorkArea().SideBar.ActionVisible)
                    {
                        this.GetWorkArea().SideBar.ActionProperty.ShowNote();
                    }

                    WindowHelper.UpdateNoteIndicator(this.ActiveActionButton);
                }
            }
        }

        /// <summary>
        /// Smallest height that still shows the action toolbar: its actual height plus the grid
        /// border's top and bottom margins and border thickness. Example: toolbar 30, margins 2 and
        /// 2, borders 1 and 1 give 36.
        /// </summary>
        public int MinContentHeight => (int)(this.tbrActions.ActualHeight + this.bdrGrid.Margin.Top + this.bdrGrid.Margin.Bottom + this.bdrGrid.BorderThickness.Top + this.bdrGrid.BorderThickness.Bottom);

        /// <summary>
        /// Reads and replaces the grid slot the constructor filled with HandleDragStarting, so
        /// assigning a callback removes the default opacity change.
        /// </summary>
        public Action ColumnsDragStartingCallback
        {
            get => this.DataGrid.GetSortChangedHandler();
            set => this.DataGrid.SetSortChangedHandler(value);
        }

        /// <summary>
        /// Reads and replaces the slot the constructor filled with HandleDragCompleted, so
        /// assigning a callback removes the opacity reset.
        /// </summary>
        public Action ColumnsDragCompletedCallback
        {
            get => this.DataGrid.GetSelectionChangedHandler();
            set => this.DataGrid.SetSelectionChangedHandler(value);
        }

        /// <summary>
        /// Setting a size stores it and applies the preset to the grid at once; the getter only
        /// returns the stored value.
        /// </summary>
        public FontSizeSetting TableFontSize
        {
            get => this._tableFontSize;
            set
            {
                this._tableFontSize = value;
                GridSizeHelper.ApplySizePreset(this.DataGrid, this._tableFontSize);
            }
        }

        /// <summary>
        /// The active action is stored on the Table, not on this control. Without a Table the
        /// getter returns null and the setter does nothing.
        /// </summary>
        public ActionBase ActiveAction
        {
            get => this.Table?.ActiveAction;
            set
            {
                if (this.Table != null)
                {
                    this.Table.ActiveAction = value;
                }
            }
        }

        /// <summary>
        /// Makes an action active and optionally changes the selection. A null isSelected keeps
        /// SelectedActions, false empties it, and true leaves only the new active action selected.
        /// The view refreshes only on a change: either a different active action, or the same
        /// action with a non-null isSelected and a different selected state. Example: passing true
        /// for the already active, selected action changes nothing and skips Update.
        /// </summary>
        public void SetActiveAction(ActionBase action, bool? isSelected)
        {
            ActionBase lastActiveAction = this.ActiveAction;
            bool wasActiveActionSelected = this.IsActiveActionSelected;

            this.ActiveAction = action;

            if (isSelected != null)
            {
                this.SelectedActions.Clear();
            }

            if (isSelected == true)
            {
                this.SelectedActions.Add(this.ActiveAction);
            }

            bool changed = lastActiveAction != this.ActiveAction;
            if (!changed && isSelected != null)
            {
                changed = wasActiveActionSelected != isSelected;
            }

            // Buttons are restyled before Update redraws the grid, then the suggestions and the
            // deselect callback follow. Update's task is not awaited, and it completes
            // synchronously.
            if (changed)
            {
                this.UpdateActionButtons();
                this.Update();
                this.GetTableControl().UpdateSuggestions();
                this.GetDeselectAction()?.Invoke();
            }
        }

        /// <summary>
        /// True when at least one action is selected.
        /// </summary>
        public bool HasSelectedActions => !CollectionUtil.IsListNullOrEmpty(this.SelectedActions);

        /// <summary>
        /// Reading tells whether the active action is in SelectedActions. Setting true selects only
        /// the active action, and setting false clears the whole selection. An assignment that
        /// would change nothing returns early, skipping the button refresh and the deselect
        /// callback.
        /// </summary>
        public bool IsActiveActionSelected
        {
            get => this.SelectedActions.Contains(this.ActiveAction);
            set
            {
                if (value)
                {
                    if (this.SelectedActions.Contains(this.ActiveAction))
                    {
                        return;
                    }

                    this.SelectedActions.Clear();
                    this.SelectedActions.Add(this.ActiveAction);
                }
                else
                {
                    if (this.SelectedActions.Count == 0)
                    {
                        return;
                    }

                    this.SelectedActions.Clear();
                }

                this.UpdateActionButtons();

                this.GetDeselectAction()?.Invoke();
            }
        }

        /// <summary>
        /// Plain-click selection. Any title edit in progress is accepted and this table becomes the
        /// workspace's selected table. The clicked action then becomes the Shift anchor and the
        /// only selected, active action.
        /// </summary>
        private void SelectAction(ActionBase action)
        {
            this.GetTableControl().AcceptEditingTitle();
            this.GetWorkspace().SelectedTableControl = this.GetTableControl();
            this._selStartAction = action;
            this.SetActiveAction(action, true);
        }

        /// <summary>
        /// Shift-click selection: every action from the anchor to the clicked one, inclusive, in
        /// table order. Example: anchor at 4 and a click at 1 swap to 1..4, selecting four actions.
        /// Without an anchor the clicked action becomes one, giving a one-action range.
        /// ActiveAction is assigned directly rather than through SetActiveAction, so Update and
        /// UpdateSuggestions are not run here.
        /// </summary>
        private void SelectMultipleActions(ActionBase clickedAction)
        {
            if (this._selStartAction == null)
            {
                this._selStartAction = clickedAction;
            }

            this.GetTableControl().AcceptEditingTitle();
            this.GetWorkspace().SelectedTableControl = this.GetTableControl();

            this.SelectedActions.Clear();

            int startInd = this.Table.Actions.IndexOf(this._selStartAction);
            int endInd = this.Table.Actions.IndexOf(clickedAction);
            if (startInd > endInd)
            {
                HelperUtil.Swap(ref startInd, ref endInd);
            }

            for (int i = startInd; i <= endInd; i++)
            {
                this.SelectedActions.Add(this.Table.Actions[i]);
            }

            if (this.ActiveAction != clickedAction)
            {
                this.ActiveAction = clickedAction;
            }

            this.UpdateActionButtons();

            this.GetDeselectAction()?.Invoke();
        }

        /// <summary>
        /// Aligns every button with SelectedActions and ActiveAction; only the active action's
        /// button is expanded.
        /// </summary>
        private void UpdateActionButtons()
        {
            ActionBase action;
            foreach (SelectableImageTile btn in this.ActionButtons)
            {
                action = (ActionBase)btn.Tag;
                btn.IsSelected = this.SelectedActions.Contains(action);
                btn.SetIsExpanded(action == this.ActiveAction);
            }
        }

        /// <summary>
        /// Null when there is no active action.
        /// </summary>
        public SelectableImageTile ActiveActionButton => this.FindActionButton(this.ActiveAction);

        //// ===========================================================
        //// Action drag and drop
        //// ===========================================================
        #region Action drag and drop

        public void InitializeDragDropHelper()
        {
            // Takes a snapshot of the current buttons as drag targets. It is created anew at each
            // drag start and in ShowActionDropZone.
            this._dragDropHelper = new ActionDragDropHandler(Orientation.Horizontal, this.GetTableControl(), this, this.ActionButtons.Cast<Control>().ToList());
        }

        /// <summary>
        /// Starts a drag when the mouse moves over a button with the left button down. A drag from
        /// inside the selection carries the whole SelectedActions list; otherwise only the pressed
        /// action is dragged. The helper and the lowered opacity last only for the BeginDrag call
        /// and are reset as soon as it returns.
        /// </summary>
        private void btnAction_BigMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!(((SelectableImageTile)sender).Tag is ActionBase action))
                {
                    return;
                }

                this.InitializeDragDropHelper();
                this.HandleDragStarting();

                if (this.SelectedActions.Contains(action))
                {
                    this._dragDropHelper?.BeginDrag((SelectableImageTile)sender, this.SelectedActions);
                }
                else
                {
                    this._dragDropHelper?.BeginDrag((SelectableImageTile)sender, new List<ActionBase>(1) { action });
                }

                this.HandleDragCompleted();
                this._dragDropHelper = null;
            }
        }

        /// <summary>
        /// The button drag handlers forward to the helper and do nothing while no helper exists.
        /// </summary>
        private void btnAction_DragEnter(object sender, DragEventArgs e)
        {
            this._dragDropHelper?.DragEnter((SelectableImageTile)sender, e);
        }

        private void btnAction_DragLeave(object sender, DragEventArgs e)
        {
            this._dragDropHelper?.ResetDropIndicator();
        }

        private void btnAction_DragOver(object sender, DragEventArgs e)
        {
            this._dragDropHelper?.DragOver((SelectableImageTile)sender, e);
        }

        private void btnAction_Drop(object sender, DragEventArgs e)
        {
            this._dragDropHelper?.Drop((SelectableImageTile)sender, e);
        }

        /// <summary>
        /// Dragging an acceptable payload over the grid drop zone shows the insertion marker at the
        /// active action's button, or at the last action's when none is active, and highlights the
        /// zone.
        /// </summary>
        private void dzGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (this.CanDropOnDataGrid(sender, e))
            {
                this._dragDropHelper?.ShowDropIndicator(this.FindActionButton(this.ActiveAction ?? this.Table.Actions.Last()), true);
                this.ActivateActionDropZone(true);
            }
        }

        private void dzGrid_DragLeave(object sender, DragEventArgs e)
        {
            this._dragDropHelper?.HideDropIndicator();
            this.ActivateActionDropZone(false);
        }

        /// <summary>
        /// CanDropOnDataGrid is called here for its setting of e.Effects; its result is discarded.
        /// </summary>
        private void dzGrid_DragOver(object sender, DragEventArgs e)
        {
            _ = this.CanDropOnDataGrid(sender, e);
            e.Handled = true;
        }

        private void dzGrid_Drop(object sender, DragEventArgs e)
        {
            this.DropOnDataGrid(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Decides whether dropped actions may land in this grid and sets the drop effect. It
        /// rejects data without an action list, any sandbox or derive action, and actions from this
        /// same table. Actions with no table are moved in. Actions from another table are copied
        /// when Control is held and moved otherwise. The list is expected non-empty because
        /// actions[0] is read.
        /// </summary>
        private bool CanDropOnDataGrid(object target, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (!e.Data.GetDataPresent(typeof(List<ActionBase>)))
            {
                return false;
            }

            List<ActionBase> actions = (List<ActionBase>)e.Data.GetData(typeof(List<ActionBase>));
            if (actions.Any(TableActions.IsSandboxOrDerive))
            {
                return false;
            }

            Table sourceTable = actions[0].Table;
            if (sourceTable == null)
            {
                e.Effects = DragDropEffects.Move;
                return true;
            }

            if (sourceTable != this.Table)
            {
                bool copyOp = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
                e.Effects = copyOp ? DragDropEffects.Copy : DragDropEffects.Move;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Repeats the check, then inserts right after the active action, e.g. active at index 2
        /// gives 3, or passes -1 when none is active. Actions without a table are added after this
        /// table is made the selected one. With Control held, actions from another table are
        /// copied; in every other case they are moved.
        /// </summary>
        private void DropOnDataGrid(object target, DragEventArgs e)
        {
            if (!this.CanDropOnDataGrid(target, e))
            {
                return;
            }

            this._dragDropHelper?.HideDropIndicator();

            List<ActionBase> actions = (List<ActionBase>)e.Data.GetData(typeof(List<ActionBase>));
            int index = this.ActiveAction != null ? this.Table.ActiveActionIndex + 1 : -1;

            if (actions[0].Table == null)
            {
                this.GetWorkArea().SelectedTableControl = this.GetTableControl();
                this.GetWorkArea().AddActionsToSelectedTable(actions, index);

                return;
            }

            if ((e.KeyStates & DragDropKeyStates.ControlKey) != 0)
            {
                this.GetWorkArea().CopyActionsToTable(actions, this.GetTableControl(), index);
                return;
            }

            this.GetWorkArea().MoveActionsToTable(actions, this.GetTableControl(), index);
        }

        /// <summary>
        /// Shows the grid overlay that takes action drops, worded for one or many actions,
        /// unhighlighted and raised above the grid. A clutter table gets no overlay, though the
        /// helper is still created.
        /// </summary>
        public void ShowActionDropZone(bool multipleActions)
        {
            this.InitializeDragDropHelper();
            if (this.State != TableState.Clutter)
            {
                this.dzGrid.Text = multipleActions ? Localizer.Localize("PutTheActionsOntoThisTablePaletteToDeriveANewTable") : Localizer.Localize("PutTheActionOntoThisTablePaletteToDeriveANewTable");
                this.dzGrid.IsHighlighted = false;
                WpfUtil.SetVisibility(true, this.dzGrid);
                Panel.SetZIndex(this.dzGrid, 1);
            }
        }

        /// <summary>
        /// Hides the overlay and drops the helper, ending the drop-zone mode that
        /// ShowActionDropZone started.
        /// </summary>
        public void HideActionDropZone()
        {
            WpfUtil.SetVisibility(false, this.dzGrid);
            this._dragDropHelper = null;
        }

        private void ActivateActionDropZone(bool isActive)
        {
            this.dzGrid.IsHighlighted = isActive;
        }

        #endregion

        //// ===========================================================
        //// Copy data (from data grid)
        //// ===========================================================
        #region copy data

        public bool CanCopy
        {
            // True as soon as any of the three copy paths applies, checked in the same order Copy
            // uses.
            get
            {
                if (ClipboardActions.CanCopyItem(this.DataGrid))
                {
                    return true;
                }

                if (ClipboardActions.CanCopySelection(this.DataGrid))
                {
                    return true;
                }

                return ClipboardActions.HasCurrentSelection(this.DataGrid);
            }
        }

        /// <summary>
        /// Copies the first thing that applies: the single item, then the selection, then the
        /// selected rows. When none applies nothing happens.
        /// </summary>
        public void Copy()
        {
            if (ClipboardActions.CanCopyItem(this.DataGrid))
            {
                ClipboardActions.CopyItem(this.DataGrid);
            }
            else if (ClipboardActions.CanCopySelection(this.DataGrid))
            {
                ClipboardActions.CopySelection(this.DataGrid, true);
            }
            else if (ClipboardActions.HasCurrentSelection(this.DataGrid))
            {
                ClipboardActions.CopySelectedRows(this.DataGrid);
            }
        }

        #endregion

        //// ===========================================================
        //// Column and cell manipulation
        //// ===========================================================
        #region manipulation

        public List<WorkspaceTableColumn> SelectedTableColumns
        {
            // Null when no columns are selected. Otherwise there is one entry per selected index
            // whose field has a MetaColumn, named after the grid column.
            get
            {
                if (!this.HasSelectedColumns)
                {
                    return null;
                }

                List<WorkspaceTableColumn> cols = new ();
                foreach (int index in this.DataGrid.GetSelectedRows())
                {
                    MetaColumn metaColumn = this.GetActiveActionMetaColumnByIndex(index);
                    if (metaColumn != null)
                    {
                        cols.Add(new WorkspaceTableColumn(this.DataGrid.Columns[index].Name, this.Table, metaColumn));
                    }
                }

                return cols;
            }
        }

        public WorkspaceTableColumn ActiveTableColumn
        {
            // Built from GetFooterRowCount used as the active column index. It is null when that
            // index is -1 or the column has no MetaColumn, and a new object is created on every
            // read.
            get
            {
                if (this.DataGrid.GetFooterRowCount() > -1)
                {
                    MetaColumn metaColumn = this.GetActiveActionMetaColumnByIndex(this.DataGrid.GetFooterRowCount());
                    if (metaColumn != null)
                    {
                        return new WorkspaceTableColumn(this.DataGrid.Columns[this.DataGrid.GetFooterRowCount()].Name, this.Table, metaColumn);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Selects every grid column whose field carries the given MetaColumn, which may be
        /// several. The grid's selection set is cleared and refilled directly. SelectRange then
        /// targets the first match, or the grid is only redrawn when CanSelectRows reports false.
        /// </summary>
        public void SelectMetaColumn(MetaColumn metaColumn)
        {
            IDataset dataset = this.GetActiveOrOverrideDataset();
            if (dataset != null)
            {
                this.DataGrid.GetSelectedRows().Clear();

                for (int i = 0; i <= dataset.Fields.Length - 1; i++)
                {
                    if (dataset.Fields[i].MetaColumn == metaColumn)
                    {
                        this.DataGrid.GetSelectedRows().Add(i);
                    }
                }

                if (this.DataGrid.CanSelectRows())
                {
                    this.DataGrid.SelectRange(this.DataGrid.GetSelectedRows().First(), -1);
                }
                else
                {
                    this.DataGrid.Refresh();
                }
            }
        }

        /// <summary>
        /// NoFormat when there is no active column, otherwise that column's format.
        /// </summary>
        public ColumnFormat ActiveColumnFormat
        {
            get
            {
                if (this.ActiveTableColumn == null)
                {
                    return ColumnFormat.NoFormat;
                }

                return this.ActiveTableColumn.Format;
            }
        }

        /// <summary>
        /// The grid's status text serves as the active column's name for the filter, find, rule and
        /// cleanup commands.
        /// </summary>
        public string ActiveColumnName => this.DataGrid.GetStatusText();

        public bool HasSelectedColumns => this.DataGrid.CanSelectRows();

        /// <summary>
        /// Turns selected column indices into names, and is null when nothing is selected. An index
        /// outside the grid, e.g. 6 with four columns, is logged as a warning. It also clears both
        /// the result and the grid's selection and redraws, giving an empty list rather than null.
        /// </summary>
        private List<string> SelectedColumnNames
        {
            get
            {
                if (this.HasSelectedColumns)
                {
                    List<string> names = new ();
                    foreach (int index in this.DataGrid.GetSelectedRows())
                    {
                        if (index.IsBetween(0, this.DataGrid.Columns.Count - 1))
                        {
                            names.Add(this.DataGrid.Columns[index].Name);
                        }
                        else
                        {
                            string msg = $"Selected column index = {index}, while the table has {this.DataGrid.Columns.Count} columns!";
                            Loggers.Ui.Warning(msg);
                            names.Clear();
                            this.DataGrid.GetSelectedRows().Clear();
                            this.DataGrid.Refresh();
                            break;
                        }
                    }

                    return names;
                }

                return null;
            }
        }

        /// <summary>
        /// Rebuilds the grid columns in field order, taking each field's name and its MetaColumn
        /// width, so every field needs a MetaColumn. Columns added by the active action get a
        /// background highlight and overwritten ones a foreground highlight. ActiveAction must be
        /// non-null, which Update checks before calling.
        /// </summary>
        private void AddColumnsToTable(IDataset ds)
        {
            this.DataGrid.Columns.Clear();
            Lineage lineage;
            for (int i = 0; i < ds.Fields.Length; i++)
            {
                IField field = ds.Fields[i];
                MetaColumn metaColumn = field.MetaColumn;
                DataGridColumn col = new (field.Name, metaColumn.Width);

                lineage = this.ActiveAction.GetLineage(field.MetaColumn);

                if (lineage == Lineage.Added)
                {
                    col.HighlightColor = (Color)this.FindResource("Morph.Color.CalculatedField");
                    col.HighlightType = HighlightKind.Background;
                }
                else if (lineage == Lineage.Overwritten)
                {
                    col.HighlightColor = (Color)this.FindResource("Morph.Color.TemporaryColumnBackground");
                    col.HighlightType = HighlightKind.Foreground;
                }

                this.DataGrid.Columns.Add(col);
            }
        }

        /// <summary>
        /// Toggles the active cell's value in the work area filter: it unselects the value when
        /// that is possible, otherwise adds or selects it. This is async void, so the command
        /// handler that calls it does not wait for the filter change.
        /// </summary>
        private async void SelectUnselectCell()
        {
            if (this.GetWorkArea().CanUnselectFilterValue(this.ActiveColumnName, this.ActiveCell))
            {
                await this.GetWorkArea().UnselectFilterValue(this.ActiveColumnName, this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount());
            }
            else
            {
                await this.GetWorkArea().AddOrSelectFilterValue(this.ActiveColumnName, this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount());
            }
        }

        /// <summary>
        /// Numeric comparison filters need valid output and a number in the active cell; a missing
        /// cell gives null, which counts as false.
        /// </summary>
        private bool CanFilterNumeric => this.IsActiveActionOutputValid && this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount())?.IsNumber == true;

        /// <summary>
        /// Trimming above needs a row above the active one, so active row 0 gives false.
        /// </summary>
        private bool CanTrimAboveRow => this.DataGrid.GetHeaderRowCount() > 0;

        /// <summary>
        /// Trimming below needs a row below the active one: with 10 rows, active row 9 gives false
        /// and 8 gives true.
        /// </summary>
        private bool CanTrimBelowRow => this.DataGrid.GetHeaderRowCount() < this.DataGrid.GetRowCount() - 1;

        /// <summary>
        /// Picks the count from the side nearer to the active row, with row as its one-based
        /// position and rc / 2 an integer split. Example with 10 rows: active row 2 gives row 3,
        /// below 5, so the count is 2, the rows above it. Active row 7 gives row 8, so the count is
        /// 10 - 8 + 1 = 3, the rows from the active one to the end, and both flags are reversed.
        /// </summary>
        private void TrimAboveRow()
        {
            int rc = this.DataGrid.GetRowCount();
            int row = this.DataGrid.GetHeaderRowCount() + 1;

            if (row < rc / 2)
            {
                ActionAccelerator.AddTrimTableAction(row - 1, false, true);
            }
            else
            {
                ActionAccelerator.AddTrimTableAction(rc - row + 1, true, false);
            }
        }

        /// <summary>
        /// The same split for trimming below. With 10 rows, active row 2 gives row 3 and a count of
        /// 3, the rows up to and including the active one. Active row 7 gives row 8 and 10 - 8 = 2,
        /// the rows after it, with both flags set.
        /// </summary>
        private void TrimBelowRow()
        {
            int rc = this.DataGrid.GetRowCount();
            int row = this.DataGrid.GetHeaderRowCount() + 1;

            if (row < rc / 2)
            {
                ActionAccelerator.AddTrimTableAction(row, false, false);
            }
            else
            {
                ActionAccelerator.AddTrimTableAction(rc - row, true, true);
            }
        }

        /// <summary>
        /// True when the active column is part of the column selection; most column commands
        /// require it.
        /// </summary>
        private bool IsActiveColumnSelected => this.HasSelectedColumns && this.DataGrid.GetSelectedRows().Contains(this.DataGrid.GetFooterRowCount());

        /// <summary>
        /// Exactly one selected column is required by the profile, find and rule commands.
        /// </summary>
        private bool IsSingleColumnSelected => this.HasSelectedColumns && this.DataGrid.GetSelectedRows().Count == 1;

        /// <summary>
        /// Both column copy checks also require an active action.
        /// </summary>
        private bool CanCopyColumnHeaders => this.ActiveAction != null && ClipboardActions.HasCurrentSelection(this.DataGrid);

        private bool CanCopyColumnValues => this.ActiveAction != null && ClipboardActions.CanCopySelection(this.DataGrid);

        #endregion

        //// ===========================================================
        //// Action buttons
        //// ===========================================================
        #region action buttons

        public List<SelectableImageTile> ActionButtons => this.tbrActions.Items.OfType<SelectableImageTile>().ToList();

        /// <summary>
        /// ActionButtons builds a new list on every read, so each count, search or loop rescans the
        /// toolbar items.
        /// </summary>
        public int VisibleActionButtonCount => this.ActionButtons.Count(b => b.IsVisible);

        /// <summary>
        /// The overflow toggle of the action toolbar.
        /// </summary>
        public ToggleButton OverflowButton => this.tbrActions.GetToggleButton();

        /// <summary>
        /// Finds a button by the identity of its Tag, returning null for a null action or when
        /// nothing matches. SingleOrDefault expects at most one button per action.
        /// </summary>
        public SelectableImageTile FindActionButton(ActionBase action)
        {
            if (action == null)
            {
                return null;
            }

            return this.ActionButtons.SingleOrDefault(b => b.Tag == action);
        }

        #endregion

        //// ===========================================================
        //// Filter column by selected cell
        //// ===========================================================
        #region filter by selected column

        private void AddFilterBySelectedCell(bool removeValue)
        {
            // A -1 column or row index ends the method without adding a filter.
            if (this.DataGrid.GetFooterRowCount() == -1 || this.DataGrid.GetHeaderRowCount() == -1)
            {
                return;
            }

            // The filter takes the active column's name and the cell from
            // GetOutputOrOverrideDataset; removeValue chooses between keeping and removing that
            // value.
            ActionAccelerator.AddSelectionFilterAction(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()), removeValue);
        }

        /// <summary>
        /// Same guard as above; greater chooses the direction of the numeric comparison.
        /// </summary>
        private void AddComparisonFilterBySelectedNumericCell(bool greater)
        {
            if (this.DataGrid.GetFooterRowCount() == -1 || this.DataGrid.GetHeaderRowCount() == -1)
            {
                return;
            }

            ActionAccelerator.AddComparisonFilterByNumericCell(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()), greater);
        }

        #endregion

        //// ===========================================================
        //// Commands
        //// ===========================================================
        #region command handling

        private void InitializeCommands()
        {
            // Starts from Reset, then ties each command name to the element or elements that show
            // it. OpenInAnalysisView covers one item in the title menu and one in the action menu,
            // while Collapse and CellSelectUnselect also take their separators along. The host and
            // the three handlers are attached last, and UpdateCommands runs once so the menus
            // start with current state.
            this.CommandManager.Reset();
            this.CommandManager.Register(DeriveTableCommandName, this._mnuTableDerive, null);
            this.CommandManager.Register(DeriveTableInNewGroupCommandName, this._mnuTableDeriveInNewGroup, null);
            this.CommandManager.Register(DeriveChartCommandName, this._mnuTableDeriveChart, null);
            this.CommandManager.Register(DeriveChartInNewGroupCommandName, this._mnuTableDeriveChartInNewGroup, null);
            this.CommandManager.Register(DeriveCrossTableCommandName, this._mnuTableDeriveCrossTable, null);
            this.CommandManager.Register(DeriveCrossTableInNewGroupCommandName, this._mnuTableDeriveCrossTableInNewGroup, null);
            this.CommandManager.Register(MergeCommandName, this._mnuTableMerge, null);
            this.CommandManager.Register(DeriveFromCommandName, this._mnuTableDeriveFrom, null);
            this.CommandManager.Register(CopyTableCommandName, this._mnuTableCopy, null);
            this.CommandManager.Register(PasteActionCommandName, this._mnuTablePasteAction, null);
            this.CommandManager.Register(DisableAllActionsCommandName, this._mnuTableDisableAllActions, null);
            this.CommandManager.Register(EnableAllActionsCommandName, this._mnuTableEnableAllActions, null);
            this.CommandManager.Register(DisableAllActionsTemporarilyCommandName, this._mnuTableDisableAllActionsTemporarily, null);
            this.CommandManager.Register(EnableAllActionsTemporarilyCommandName, this._mnuTableEnableAllActionsTemporarily, null);
            this.CommandManager.Register(OpenInAnalysisViewCommandName, new UIElement[] { this._mnuTableOpenInAnalysisView, this._mnuActionAnalyze });
            this.CommandManager.Register(ShowInDiagramCommandName, this._mnuTableShowInDiagram, null);
            this.CommandManager.Register(RenameCommandName, this._mnuTableRename, null);
            this.CommandManager.Register(FitColumnsCommandName, this._mnuTableFitColumns, null);
            this.CommandManager.Register(MoveCommandName, this._mnuTableMove, null);
            this.CommandManager.Register(MoveToNewGroupCommandName, this._mnuTableMoveToNewGroup, null);
            this.CommandManager.Register(ResultCommandName, this._mnuTableResult, null);
            this.CommandManager.Register(RemoveCommandName, this._mnuTableRemove, null);
            this.CommandManager.Register(CopyActionsCommandName, this._mnuActionsCopy, null);
            this.CommandManager.Register(DisableActionsCommandName, this._mnuActionsDisable, null);
            this.CommandManager.Register(EnableActionsCommandName, this._mnuActionsEnable, null);
            this.CommandManager.Register(EnableActionsTemporarilyCommandName, this._mnuActionsEnableTemporarily, null);
            this.CommandManager.Register(DisableActionsTemporarilyCommandName, this._mnuActionsDisableTemporarily, null);
            this.CommandManager.Register(CopyOutActionsCommandName, this._mnuActionsCopyOut, null);
            this.CommandManager.Register(MoveOutActionsCommandName, this._mnuActionsMoveOut, null);
            this.CommandManager.Register(RemoveActionsCommandName, this._mnuActionsRemove, null);
            this.CommandManager.Register(RunActionCommandName, this._mnuActionRun, null);
            this.CommandManager.Register(InvalidateActionCommandName, this._mnuActionInvalidate, null);
            this.CommandManager.Register(DisableActionCommandName, this._mnuActionDisable, null);
            this.CommandManager.Register(EnableActionCommandName, this._mnuActionEnable, null);
            this.CommandManager.Register(DisableActionTemporarilyCommandName, this._mnuActionDisableTemporarily, null);
            this.CommandManager.Register(EnableActionTemporarilyCommandName, this._mnuActionEnableTemporarily, null);
            this.CommandManager.Register(CopyActionCommandName, this._mnuActionCopy, null);
            this.CommandManager.Register(PasteActionAfterCommandName, this._mnuActionPaste, null);
            this.CommandManager.Register(CloneActionCommandName, this._mnuActionClone, null);
            this.CommandManager.Register(AnnotateActionCommandName, this._mnuActionAnnotate, null);
            this.CommandManager.Register(ActionHelpCommandName, this._mnuActionHelp, null);
            this.CommandManager.Register(TableMetadataCommandName, this._mnuActionTableMetadata, null);
            this.CommandManager.Register(SuggestionsCommandName, this._mnuActionSuggestions, null);
            this.CommandManager.Register(SendSaveCommandName, this._mnuActionSendSave, null);
            this.CommandManager.Register(CollapseCommandName, new UIElement[] { this._mnuActionCollapse, this._sepActionCollapse });
            this.CommandManager.Register(SplitCommandName, this._mnuActionSplit, null);
            this.CommandManager.Register(RemoveActionsFromCommandName, this._mnuActionRemoveFrom, null);
            this.CommandManager.Register(RemoveActionCommandName, this._mnuActionRemove, null);
            this.CommandManager.Register(CellSelectUnselectCommandName, new UIElement[] { this.mnuCellSelectUnselect, this.sepCellSelectUnselect });
            this.CommandManager.Register(CellCopyCommandName, this.mnuCellCopy, null);
            this.CommandManager.Register(CellCopyRowCommandName, this.mnuCellCopyRow, null);
            this.CommandManager.Register(CellProfilerCommandName, this.mnuCellProfiler, null);
            this.CommandManager.Register(CellFilterCommandName, this.mnuCellFilter, null);
            this.CommandManager.Register(CellFilterKeepCommandName, this.mnuCellFilterKeep, null);
            this.CommandManager.Register(CellFilterRemoveCommandName, this.mnuCellFilterRemove, null);
            this.CommandManager.Register(CellFilterGreaterCommandName, this.mnuCellFilterGreater, null);
            this.CommandManager.Register(CellFilterLessCommandName, this.mnuCellFilterLess, null);
            this.CommandManager.Register(CellCleanUpCommandName, this.mnuCellCleanUp, null);
            this.CommandManager.Register(CellCleanUpKeepCommandName, this.mnuCellCleanUpKeep, null);
            this.CommandManager.Register(CellCleanUpRemoveCommandName, this.mnuCellCleanUpRemove, null);
            this.CommandManager.Register(CellReplaceCommandName, this.mnuCellReplace, null);
            this.CommandManager.Register(CellTrimCommandName, this.mnuCellTrim, null);
            this.CommandManager.Register(CellTrimAboveRowCommandName, this.mnuCellTrimAboveRow, null);
            this.CommandManager.Register(CellTrimAboveValueCommandName, this.mnuCellTrimAboveValue, null);
            this.CommandManager.Register(CellTrimBelowRowCommandName, this.mnuCellTrimBelowRow, null);
            this.CommandManager.Register(CellTrimBelowValueCommandName, this.mnuCellTrimBelowValue, null);
            this.CommandManager.Register(ColumnFilterProfileCommandName, this.mnuColumnFilterProfile, null);
            this.CommandManager.Register(ColumnFindCommandName, this.mnuColumnFind, null);
            this.CommandManager.Register(ColumnCopyHeadersCommandName, this.mnuColumnCopyHeaders, null);
            this.CommandManager.Register(ColumnCopyValuesCommandName, this.mnuColumnCopyValues, null);
            this.CommandManager.Register(ColumnInsertCommandName, this.mnuColumnInsert, null);
            this.CommandManager.Register(ColumnSelectCommandName, this.mnuColumnSelect, null);
            this.CommandManager.Register(ColumnRenameCommandName, this.mnuColumnRename, null);
            this.CommandManager.Register(ColumnAggregateCommandName, this.mnuColumnAggregate, null);
            this.CommandManager.Register(ColumnAggregateSumCommandName, this.mnuColumnAggregateSum, null);
            this.CommandManager.Register(ColumnAggregateCountCommandName, this.mnuColumnAggregateCount, null);
            this.CommandManager.Register(ColumnAggregateCountDistinctCommandName, this.mnuColumnAggregateCountDistinct, null);
            this.CommandManager.Register(ColumnAggregateAverageCommandName, this.mnuColumnAggregateAverage, null);
            this.CommandManager.Register(ColumnAggregateMinCommandName, this.mnuColumnAggregateMin, null);
            this.CommandManager.Register(ColumnAggregateMaxCommandName, this.mnuColumnAggregateMax, null);
            this.CommandManager.Register(ColumnAggregateAnyCommandName, this.mnuColumnAggregateAny, null);
            this.CommandManager.Register(ColumnAggregateConcatenateCommandName, this.mnuColumnAggregateConcatenate, null);
            this.CommandManager.Register(ColumnConvertCommandName, this.mnuColumnConvert, null);
            this.CommandManager.Register(ColumnConvertTextToDateCommandName, this.mnuColumnConvertTextToDate, null);
            this.CommandManager.Register(ColumnConvertTextToNumberCommandName, this.mnuColumnConvertTextToNumber, null);
            this.CommandManager.Register(ColumnConvertEverythingToTextCommandName, this.mnuColumnConvertEverythingToText, null);
            this.CommandManager.Register(ColumnConvertEmptyToTextOrNumberCommandName, this.mnuColumnConvertEmptyToTextOrNumber, null);
            this.CommandManager.Register(ColumnModifyCommandName, this.mnuColumnModify, null);
            this.CommandManager.Register(ColumnModifyUppercaseCommandName, this.mnuColumnModifyUppercase, null);
            this.CommandManager.Register(ColumnModifyLowercaseCommandName, this.mnuColumnModifyLowercase, null);
            this.CommandManager.Register(ColumnModifyProperCaseCommandName, this.mnuColumnModifyProperCase, null);
            this.CommandManager.Register(ColumnModifyTrimCommandName, this.mnuColumnModifyTrim, null);
            this.CommandManager.Register(ColumnModifyCompactCommandName, this.mnuColumnModifyCompact, null);
            this.CommandManager.Register(ColumnModifySanitizeCommandName, this.mnuColumnModifySanitize, null);
            this.CommandManager.Register(ColumnModifyRemoveLineBreaksCommandName, this.mnuColumnModifyRemoveLineBreaks, null);
            this.CommandManager.Register(ColumnModifyTruncateCommandName, this.mnuColumnModifyTruncate, null);
            this.CommandManager.Register(ColumnModifyRoundUpCommandName, this.mnuColumnModifyRoundUp, null);
            this.CommandManager.Register(ColumnModifyExpressionCommandName, this.mnuColumnModifyExpression, null);
            this.CommandManager.Register(ColumnModifyRuleCommandName, this.mnuColumnModifyRule, null);
            this.CommandManager.Register(ColumnSortCommandName, this.mnuColumnSort, null);
            this.CommandManager.Register(ColumnSortAscCommandName, this.mnuColumnSortAsc, null);
            this.CommandManager.Register(ColumnSortDescCommandName, this.mnuColumnSortDesc, null);
            this.CommandManager.Register(ColumnKeepRowsCommandName, this.mnuColumnKeepRows, null);
            this.CommandManager.Register(ColumnRemoveRowsCommandName, this.mnuColumnRemoveRows, null);
            this.CommandManager.Register(ColumnRemoveCommandName, this.mnuColumnRemove, null);
            this.CommandManager.SetHostElement(this.GetWorkArea());
            // The can-execute, visibility and execution handlers are attached here; all three
            // dispatch on the same name constants.
            this.CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(this.commandManager_CommandCanExecute));
            this.CommandManager.AddDependencyRequestedHandler(new CommandIsVisibleHandler(this.commandManager_CommandIsVisible));
            this.CommandManager.AddTriggeredHandler(new CommandExecutedHandler(this.commandManager_CommandExecuted));
            this.UpdateCommands();
        }

        /// <summary>
        /// Asks every registered command for fresh state, then shows the enable and disable
        /// separator only if one of the four enable or disable all items ended up visible. The
        /// visibility check comes after RequestAll because it reads what that call applied.
        /// </summary>
        public void UpdateCommands()
        {
            this.CommandManager.RequestAll();
            WpfUtil.SetVisibility(
                this._mnuTableDisableAllActions.Visibility == Visibility.Visible
                || this._mnuTableEnableAllActions.Visibility == Visibility.Visible
                || this._mnuTableDisableAllActionsTemporarily.Visibility == Visibility.Visible
                || this._mnuTableEnableAllActionsTemporarily.Visibility == Visibility.Visible,
                this._sepEnableDisable);
        }

        /// <summary>
        /// Decides whether each command is enabled. Work area checks cover table and action
        /// commands, and the single-action enable and disable checks wrap ActiveAction in a
        /// one-item list. Cell commands need valid output, and column commands need valid output
        /// plus the active column in the selection. Names not listed, such as CopyTable, Rename or
        /// RemoveAction, are enabled.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case MergeCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanMergeActions);
                    break;
                case DeriveFromCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanDeriveSelectedTableFrom);
                    break;
                case PasteActionCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanPasteActionsToSelectedTable);
                    break;
                case OpenInAnalysisViewCommandName:
                    e.SetIsHandled(!this.GetWorkArea().AnalysisMode);
                    break;
                case MoveCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanMoveSelectedTableToGroup);
                    break;
                case MoveToNewGroupCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanMoveSelectedTableToNewGroup);
                    break;
                case DisableAllActionsCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableAllActions(this.Table));
                    break;
                case EnableAllActionsCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableAllActions(this.Table));
                    break;
                case DisableAllActionsTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableAllActionsTemporarily(this.Table));
                    break;
                case EnableAllActionsTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableAllActionsTemporarily(this.Table));
                    break;
                case CopyActionsCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanCopySelectedActions);
                    break;
                case MoveOutActionsCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanMoveOutSelectedActions);
                    break;
                case CopyOutActionsCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanCopyOutSelectedActions);
                    break;
                case DisableActionsCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableActions(this.SelectedActions));
                    break;
                case EnableActionsCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableActions(this.SelectedActions));
                    break;
                case DisableActionsTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableActionsTemporarily(this.SelectedActions));
                    break;
                case EnableActionsTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableActionsTemporarily(this.SelectedActions));
                    break;
                case RunActionCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanRunAction);
                    break;
                case InvalidateActionCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanInvalidateAction(this.ActiveAction));
                    break;
                case CopyActionCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanCopySelectedActions);
                    break;
                case PasteActionAfterCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanPasteActionsToSelectedTable);
                    break;
                case TableMetadataCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanShowTableMetadata);
                    break;
                case SuggestionsCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanShowSuggestions);
                    break;
                case RemoveActionsFromCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanRemoveFromActiveAction);
                    break;
                case SplitCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanSplitActions);
                    break;
                case SendSaveCommandName:
                    e.SetIsHandled(this.GetTableControl().CanSendDataset);
                    break;
                // Collapse needs a sandbox table and the work area's own permission.
                case CollapseCommandName:
                    e.SetIsHandled(this.Table.IsSandbox && this.GetWorkArea().CanCollapseSelectedSandbox);
                    break;
                case DisableActionCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableActions(new List<ActionBase> { this.ActiveAction }));
                    break;
                case EnableActionCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableActions(new List<ActionBase> { this.ActiveAction }));
                    break;
                case DisableActionTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanDisableActionsTemporarily(new List<ActionBase> { this.ActiveAction }));
                    break;
                case EnableActionTemporarilyCommandName:
                    e.SetIsHandled(WorkAreaControl.CanEnableActionsTemporarily(new List<ActionBase> { this.ActiveAction }));
                    break;
                case CloneActionCommandName:
                    e.SetIsHandled(this.GetWorkArea().CanCloneSelectedAction);
                    break;
                case CellSelectUnselectCommandName:
                case CellFilterCommandName:
                case CellCleanUpCommandName:
                case CellReplaceCommandName:
                case CellTrimCommandName:
                    e.SetIsHandled(this.IsActiveActionOutputValid);
                    break;
                case CellFilterGreaterCommandName:
                case CellFilterLessCommandName:
                    e.SetIsHandled(this.CanFilterNumeric);
                    break;
                case CellTrimAboveRowCommandName:
                    e.SetIsHandled(this.CanTrimAboveRow);
                    break;
                case CellTrimBelowRowCommandName:
                    e.SetIsHandled(this.CanTrimBelowRow);
                    break;
                // These three act on one column, so they also require exactly one selected column.
                case ColumnFilterProfileCommandName:
                case ColumnFindCommandName:
                case ColumnModifyRuleCommandName:
                    e.SetIsHandled(this.ActiveAction != null && this.ActiveAction.IsOutputValid && this.IsActiveColumnSelected && this.IsSingleColumnSelected);
                    break;
                case ColumnInsertCommandName:
                case ColumnSelectCommandName:
                case ColumnRenameCommandName:
                case ColumnAggregateCommandName:
                case ColumnConvertCommandName:
                case ColumnModifyCommandName:
                case ColumnSortCommandName:
                case ColumnKeepRowsCommandName:
                case ColumnRemoveRowsCommandName:
                case ColumnRemoveCommandName:
                    e.SetIsHandled(this.ActiveAction != null && this.ActiveAction.IsOutputValid && this.IsActiveColumnSelected);
                    break;
                case ColumnCopyHeadersCommandName:
                    e.SetIsHandled(this.CanCopyColumnHeaders);
                    break;
                case ColumnCopyValuesCommandName:
                    e.SetIsHandled(this.CanCopyColumnValues);
                    break;
                default:
                    e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// Decides visibility separately from enabled state. Enable and disable items hide when
        /// they do not apply, and Move items hide when moving is impossible. Collapse shows only on
        /// sandbox tables, and the select or unselect cell item only in analysis mode. Every other
        /// name is visible.
        /// </summary>
        private void commandManager_CommandIsVisible(object sender, MessageEventArgs2 e)
        {
            switch (e.GetMessage())
            {
                case DisableActionsCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableActions(this.SelectedActions));
                    break;
                case EnableActionsCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableActions(this.SelectedActions));
                    break;
                case DisableActionCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableActions(new List<ActionBase> { this.ActiveAction }));
                    break;
                case EnableActionCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableActions(new List<ActionBase> { this.ActiveAction }));
                    break;
                case DisableActionTemporarilyCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableActionsTemporarily(new List<ActionBase> { this.ActiveAction }));
                    break;
                case EnableAllActionsCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableAllActions(this.Table));
                    break;
                case DisableAllActionsCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableAllActions(this.Table));
                    break;
                case EnableActionTemporarilyCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableActionsTemporarily(new List<ActionBase> { this.ActiveAction }));
                    break;
                case DisableAllActionsTemporarilyCommandName:
                    e.SetProceed(WorkAreaControl.CanDisableAllActionsTemporarily(this.Table));
                    break;
                case EnableAllActionsTemporarilyCommandName:
                    e.SetProceed(WorkAreaControl.CanEnableAllActionsTemporarily(this.Table));
                    break;
                case MoveCommandName:
                    e.SetProceed(this.GetWorkArea().CanMoveSelectedTableToGroup);
                    break;
                case MoveToNewGroupCommandName:
                    e.SetProceed(this.GetWorkArea().CanMoveSelectedTableToNewGroup);
                    break;
                case CollapseCommandName:
                    e.SetProceed(this.Table.IsSandbox);
                    break;
                case CellSelectUnselectCommandName:
                    e.SetProceed(this.GetWorkArea().AnalysisMode);
                    break;
                default:
                    e.SetProceed(true);
                    break;
            }
        }

        /// <summary>
        /// Runs a command by name, mostly by calling the work area, the table control or
        /// ActionAccelerator. Names without a case, such as ColumnAggregate, ColumnConvert,
        /// ColumnModify, ColumnSort, ColumnKeepRows, ColumnRemoveRows, CellFilter, CellCleanUp and
        /// CellTrim, do nothing here.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            switch (e.GetName())
            {
                // The six derive commands differ only in the new-group flag and the view mode of
                // the new table.
                case DeriveTableCommandName:
                    this.GetWorkArea().DeriveTable(false, false, TableViewMode.Table);
                    break;
                case DeriveTableInNewGroupCommandName:
                    this.GetWorkArea().DeriveTable(true, false, TableViewMode.Table);
                    break;
                case DeriveChartCommandName:
                    this.GetWorkArea().DeriveTable(false, false, TableViewMode.Chart);
                    break;
                case DeriveChartInNewGroupCommandName:
                    this.GetWorkArea().DeriveTable(true, false, TableViewMode.Chart);
                    break;
                case DeriveCrossTableCommandName:
                    this.GetWorkArea().DeriveTable(false, false, TableViewMode.CrossTable);
                    break;
                case DeriveCrossTableInNewGroupCommandName:
                    this.GetWorkArea().DeriveTable(true, false, TableViewMode.CrossTable);
                    break;
                case MergeCommandName:
                    this.GetWorkArea().MergeActions();
                    break;
                case DeriveFromCommandName:
                    this.GetWorkArea().DeriveSelectedTableFrom();
                    break;
                case CopyTableCommandName:
                    this.GetWorkArea().CopySelectedTable();
                    break;
                // Paste from the title menu passes -1, while paste from the action menu passes the
                // active action's index.
                case PasteActionCommandName:
                    this.GetWorkArea().PasteActionsToSelectedTable(-1);
                    break;
                // The all-actions commands copy Table.Actions with ToList and pass that list,
                // together with the target state, to the work area.
                case DisableAllActionsCommandName:
                    this.GetWorkArea().DisableEnableActions(this.Table.Actions.ToList(), ActionEnabledState.Disabled);
                    break;
                case EnableAllActionsCommandName:
                    this.GetWorkArea().DisableEnableActions(this.Table.Actions.ToList(), ActionEnabledState.Enabled);
                    break;
                case DisableAllActionsTemporarilyCommandName:
                    this.GetWorkArea().DisableEnableActions(this.Table.Actions.ToList(), ActionEnabledState.DisabledTemporarily);
                    break;
                case EnableAllActionsTemporarilyCommandName:
                    this.GetWorkArea().DisableEnableActions(this.Table.Actions.ToList(), ActionEnabledState.EnabledTemporarily);
                    break;
                case OpenInAnalysisViewCommandName:
                    this.GetTableControl().OpenInAnalysisView();
                    break;
                case ShowInDiagramCommandName:
                    this.GetTableControl().ShowInModuleDiagram();
                    break;
                case RenameCommandName:
                    this.GetTableControl().StartEditingTitle();
                    break;
                case FitColumnsCommandName:
                    this.FitColumns();
                    break;
                case MoveCommandName:
                    this.GetWorkArea().MoveSelectedTableToGroup();
                    break;
                case MoveToNewGroupCommandName:
                    this.GetWorkArea().MoveSelectedTableToNewGroup(false);
                    break;
                case ResultCommandName:
                    this.GetWorkArea().ToggleResultTableFlag(this.Table);
                    break;
                case RemoveCommandName:
                    this.GetWorkArea().RemoveSelectedTable();
                    break;
                case CopyActionsCommandName:
                    this.GetWorkArea().CopySelectedActions();
                    break;
                case MoveOutActionsCommandName:
                    this.GetWorkArea().MoveOutSelectedActions(null);
                    break;
                case CopyOutActionsCommandName:
                    this.GetWorkArea().CopyOutSelectedActions(null);
                    break;
                case RemoveActionsCommandName:
                    this.GetWorkArea().RemoveSelectedActions();
                    break;
                case DisableActionsCommandName:
                    this.GetWorkArea().DisableEnableActions(this.SelectedActions, ActionEnabledState.Disabled);
                    break;
                case EnableActionsCommandName:
                    this.GetWorkArea().DisableEnableActions(this.SelectedActions, ActionEnabledState.Enabled);
                    break;
                case DisableActionsTemporarilyCommandName:
                    this.GetWorkArea().DisableEnableActions(this.SelectedActions, ActionEnabledState.DisabledTemporarily);
                    break;
                case EnableActionsTemporarilyCommandName:
                    this.GetWorkArea().DisableEnableActions(this.SelectedActions, ActionEnabledState.EnabledTemporarily);
                    break;
                // Runs up to the active action through the same call that a Control-release on a
                // button makes with the clicked action.
                case RunActionCommandName:
                    this.GetWorkArea().RunUpToAction(this.ActiveAction);
                    break;
                case InvalidateActionCommandName:
                    this.GetWorkArea().InvalidateActionAndAutoRun(this.ActiveAction);
                    break;
                case DisableActionCommandName:
                    this.GetWorkArea().DisableEnableActions(new List<ActionBase> { this.ActiveAction }, ActionEnabledState.Disabled);
                    break;
                case EnableActionCommandName:
                    this.GetWorkArea().DisableEnableActions(new List<ActionBase> { this.ActiveAction }, ActionEnabledState.Enabled);
                    break;
                case DisableActionTemporarilyCommandName:
                    this.GetWorkArea().DisableEnableActions(new List<ActionBase> { this.ActiveAction }, ActionEnabledState.DisabledTemporarily);
                    break;
                case EnableActionTemporarilyCommandName:
                    this.GetWorkArea().DisableEnableActions(new List<ActionBase> { this.ActiveAction }, ActionEnabledState.EnabledTemporarily);
                    break;
                case CopyActionCommandName:
                    this.GetWorkArea().CopySelectedActions();
                    break;
                case PasteActionAfterCommandName:
                    this.GetWorkArea().PasteActionsToSelectedTable(this.Table.ActiveActionIndex);
                    break;
                case CloneActionCommandName:
                    this.GetWorkArea().CloneSelectedAction();
                    break;
                case AnnotateActionCommandName:
                    this.EditActionNote();
                    break;
                case ActionHelpCommandName:
                    Global.OpenActionHelp(ActionRegistry.GetActionCategory(this.ActiveAction));
                    break;
                case TableMetadataCommandName:
                    this.GetWorkArea().ShowTableMetadata();
                    break;
                case SuggestionsCommandName:
                    this.GetWorkArea().ShowSuggestions();
                    break;
                case SendSaveCommandName:
                    this.GetTableControl().ShowSendSaveDialog();
                    break;
                case CollapseCommandName:
                    this.GetWorkArea().CollapseSelectedSandbox();
                    break;
                case SplitCommandName:
                    this.GetWorkArea().SplitActions();
                    break;
                // The single-action remove shares RemoveSelectedActions with the plural remove
                // command.
                case RemoveActionCommandName:
                    this.GetWorkArea().RemoveSelectedActions();
                    break;
                case RemoveActionsFromCommandName:
                    this.GetWorkArea().RemoveFromActiveAction();
                    break;
                case CellSelectUnselectCommandName:
                    this.SelectUnselectCell();
                    break;
                case CellCopyCommandName:
                    ClipboardActions.CopyItem(this.DataGrid);
                    break;
                case CellCopyRowCommandName:
                    ClipboardActions.CopyFocused(this.DataGrid);
                    break;
                case CellProfilerCommandName:
                    this.GetWorkArea().AppControl.ToolWindowManager.ShowProfiler();
                    break;
                case CellFilterKeepCommandName:
                    this.AddFilterBySelectedCell(false);
                    break;
                case CellFilterRemoveCommandName:
                    this.AddFilterBySelectedCell(true);
                    break;
                case CellFilterGreaterCommandName:
                    this.AddComparisonFilterBySelectedNumericCell(true);
                    break;
                case CellFilterLessCommandName:
                    this.AddComparisonFilterBySelectedNumericCell(false);
                    break;
                // Cleanup, replace and trim-by-value read the active cell straight from
                // GetOutputOrOverrideDataset; the boolean picks keep or remove, or the trim
                // direction.
                case CellCleanUpKeepCommandName:
                    ActionAccelerator.AddCleanUpAction(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()), false);
                    break;
                case CellCleanUpRemoveCommandName:
                    ActionAccelerator.AddCleanUpAction(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()), true);
                    break;
                case CellReplaceCommandName:
                    ActionAccelerator.AddReplaceAction(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()));
                    break;
                case CellTrimAboveRowCommandName:
                    this.TrimAboveRow();
                    break;
                case CellTrimAboveValueCommandName:
                    ActionAccelerator.AddTrimByConditionAction(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()), false);
                    break;
                case CellTrimBelowRowCommandName:
                    this.TrimBelowRow();
                    break;
                case CellTrimBelowValueCommandName:
                    ActionAccelerator.AddTrimByConditionAction(this.ActiveColumnName, this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount()), true);
                    break;
                case ColumnFilterProfileCommandName:
                    this.GetWorkArea().AppControl.ToolWindowManager.ShowColumnProfile(null);
                    break;
                case ColumnFindCommandName:
                    this.GetWorkArea().AppControl.ToolWindowManager.ShowFindActions(this.ActiveColumnName);
                    break;
                case ColumnCopyHeadersCommandName:
                    ClipboardActions.CopySelectedRows(this.DataGrid);
                    break;
                case ColumnCopyValuesCommandName:
                    ClipboardActions.CopySelection(this.DataGrid, true);
                    break;
                case ColumnInsertCommandName:
                    ActionAccelerator.AddAddColumnsAction(this.SelectedColumnNames);
                    break;
                case ColumnSelectCommandName:
                    ActionAccelerator.AddSelectColumnsAction(this.SelectedColumnNames);
                    break;
                case ColumnRenameCommandName:
                    ActionAccelerator.AddRenameColumnsAction(this.SelectedColumnNames);
                    break;
                case ColumnAggregateSumCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.Sum);
                    break;
                case ColumnAggregateCountCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.Count);
                    break;
                case ColumnAggregateCountDistinctCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.CountDistinct);
                    break;
                case ColumnAggregateAverageCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.Average);
                    break;
                case ColumnAggregateMinCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.Min);
                    break;
                case ColumnAggregateMaxCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.Max);
                    break;
                case ColumnAggregateAnyCommandName:
                    ActionAccelerator.AddAggregateAction(this.SelectedColumnNames, Aggregation.Any);
                    break;
                case ColumnAggregateConcatenateCommandName:
                    ActionAccelerator.AddConcatenateTextAction(this.SelectedColumnNames);
                    break;
                case ColumnConvertTextToDateCommandName:
                    ActionAccelerator.AddConvertDataTypesAction(this.SelectedColumnNames, DataTypeConversion.TextToDate, ColumnFormat.NoFormat);
                    break;
                case ColumnConvertTextToNumberCommandName:
                    ActionAccelerator.AddConvertDataTypesAction(this.SelectedColumnNames, DataTypeConversion.TextToNumber, ColumnFormat.NoFormat);
                    break;
                case ColumnConvertEverythingToTextCommandName:
                    // Everything to text keeps the active column's format; the other conversions
                    // use no format.
                    ActionAccelerator.AddConvertDataTypesAction(this.SelectedColumnNames, DataTypeConversion.EverythingToText, this.ActiveColumnFormat);
                    break;
                case ColumnConvertEmptyToTextOrNumberCommandName:
                    ActionAccelerator.AddConvertDataTypesAction(this.SelectedColumnNames, DataTypeConversion.EmptyToTextOrNumber, ColumnFormat.NoFormat);
                    break;
                // The Modify entries pass a fixed operation name to AddReplaceColumnsAction; the
                // Expression entry passes null instead.
                case ColumnModifyUppercaseCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "Uppercase");
                    break;
                case ColumnModifyLowercaseCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "Lowercase");
                    break;
                case ColumnModifyProperCaseCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "ProperCase");
                    break;
                case ColumnModifyTrimCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "Trim");
                    break;
                case ColumnModifyCompactCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "Compact");
                    break;
                case ColumnModifySanitizeCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "Sanitize");
                    break;
                case ColumnModifyRemoveLineBreaksCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "RemoveLineBreaks");
                    break;
                case ColumnModifyTruncateCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "Truncate");
                    break;
                case ColumnModifyRoundUpCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, "RoundUp");
                    break;
                case ColumnModifyExpressionCommandName:
                    ActionAccelerator.AddReplaceColumnsAction(this.SelectedColumnNames, null);
                    break;
                // Rule works on the active column only, unlike the other column commands, which
                // use every selected name.
                case ColumnModifyRuleCommandName:
                    ActionAccelerator.AddRuleAction(this.ActiveColumnName);
                    break;
                case ColumnSortAscCommandName:
                    ActionAccelerator.AddSortAction(this.SelectedColumnNames, SortOrder.Ascending);
                    break;
                case ColumnSortDescCommandName:
                    ActionAccelerator.AddSortAction(this.SelectedColumnNames, SortOrder.Descending);
                    break;
                case ColumnRemoveCommandName:
                    ActionAccelerator.AddRemoveColumnsAction(this.SelectedColumnNames);
                    break;
            }
        }

        #endregion

        //// ===========================================================
        //// Context menus
        //// ===========================================================
        #region context menus

        private void dataGrid_CellContextMenuOpened(object sender, RoutedEventArgs e)
        {
            // Refreshes command state, then rewrites the cell menu headers around the active
            // cell's displayed text. With invalid output the headers keep whatever they had
            // before. Non-empty text goes into the keep, remove and replace headers, while empty
            // text switches them to their empty-value wording.
            this.UpdateCommands();
            if (this.IsActiveActionOutputValid)
            {
                Tuple<string, TextAlignment, Brush, Brush> cellText = this.GetCellTextAlignmentColor(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount());
                if (!string.IsNullOrEmpty(cellText.Item1))
                {
                    string value = cellText.Item1;
                    ControlFactory.SetMenuItemHeader(this.mnuCellFilterKeep, Localizer.Localize("Keep"), value, string.Empty, false);
                    ControlFactory.SetMenuItemHeader(this.mnuCellFilterRemove, Localizer.Localize("Remove"), value, string.Empty, false);
                    ControlFactory.SetMenuItemHeader(this.mnuCellCleanUpKeep, Localizer.Localize("Keep"), value, string.Empty, false);
                    ControlFactory.SetMenuItemHeader(this.mnuCellCleanUpRemove, Localizer.Localize("Remove"), value, string.Empty, false);
                    ControlFactory.SetMenuItemHeader(this.mnuCellReplace, Localizer.Localize("Replace"), value, string.Empty, true);
                }
                else
                {
                    this.mnuCellFilterKeep.Header = Localizer.Localize("KeepEmptyValues");
                    this.mnuCellFilterRemove.Header = Localizer.Localize("RemoveEmptyValues");
                    this.mnuCellCleanUpKeep.Header = Localizer.Localize("KeepEmptyValues");
                    this.mnuCellCleanUpRemove.Header = Localizer.Localize("RemoveEmptyValues");
                    this.mnuCellReplace.Header = Localizer.Localize("ReplaceEmptyValues");
                }

                // Greater and less headers include the value only for a numeric cell, tested on
                // the raw cell rather than on the formatted text.
                if (this.GetOutputOrOverrideDataset().GetCell(this.DataGrid.GetFooterRowCount(), this.DataGrid.GetHeaderRowCount())?.IsNumber == true)
                {
                    ControlFactory.SetMenuItemHeader(this.mnuCellFilterGreater, Localizer.Localize("GreaterThan"), cellText.Item1, string.Empty, false);
                    ControlFactory.SetMenuItemHeader(this.mnuCellFilterLess, Localizer.Localize("LessThan"), cellText.Item1, string.Empty, false);
                }
                else
                {
                    this.mnuCellFilterGreater.Header = Localizer.Localize("GreaterThanValue");
                    this.mnuCellFilterLess.Header = Localizer.Localize("LessThanValue");
                }

                // The select or unselect item follows the work area filter: Unselect when the
                // value can be taken out of it, Select otherwise.
                if (this.GetWorkArea().CanUnselectFilterValue(this.ActiveColumnName, this.ActiveCell))
                {
                    this.mnuCellSelectUnselect.Header = Localizer.Localize("Unselect");
                    this.mnuCellSelectUnselect.ToolTip = Localizer.Localize("UnselectValueInFilter");
                    return;
                }

                this.mnuCellSelectUnselect.Header = Localizer.Localize("Select");
                this.mnuCellSelectUnselect.ToolTip = Localizer.Localize("SelectValueInFilter");
            }
        }

        /// <summary>
        /// Loads the title menu resource, attaches it to the control, and resolves its items into
        /// fields for registration and header changes.
        /// </summary>
        private void InitializeTableContextMenu()
        {
            // Each item is looked up by name in the menu's logical tree; the cast throws if a name
            // resolves to an element of another type.
            this._cmnuTitle = (ContextMenu)this.FindResource("cmnuTitle");
            this.SetContextMenu(this._cmnuTitle);
            this._mnuTableDerive = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDerive");
            this._mnuTableDeriveInNewGroup = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDeriveInNewGroup");
            this._mnuTableDeriveChart = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDeriveChart");
            this._mnuTableDeriveChartInNewGroup = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDeriveChartInNewGroup");
            this._mnuTableDeriveCrossTable = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDeriveCrossTable");
            this._mnuTableDeriveCrossTableInNewGroup = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDeriveCrossTableInNewGroup");
            this._mnuTableMerge = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableMerge");
            this._mnuTableDeriveFrom = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDeriveFrom");
            this._mnuTableCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableCopy");
            this._mnuTablePasteAction = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTablePasteAction");
            this._mnuTableDisableAllActions = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDisableAllActions");
            this._mnuTableEnableAllActions = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableEnableAllActions");
            this._mnuTableDisableAllActionsTemporarily = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableDisableAllActionsTemporarily");
            this._mnuTableEnableAllActionsTemporarily = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableEnableAllActionsTemporarily");
            this._sepEnableDisable = (Separator)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "sepEnableDisable");
            this._mnuTableOpenInAnalysisView = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableOpenInAnalysisView");
            this._mnuTableShowInDiagram = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableShowInDiagram");
            this._mnuTableRename = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableRename");
            this._mnuTableFitColumns = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableFitColumns");
            this._mnuTableMove = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableMove");
            this._mnuTableMoveToNewGroup = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableMoveToNewGroup");
            this._mnuTableResult = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableResult");
            this._mnuTableRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuTitle, "mnuTableRemove");
        }

        /// <summary>
        /// Refreshes command state and switches the result item between mark and unmark according
        /// to the module's result-table flag.
        /// </summary>
        private void cmnuTitle_Opened(object sender, RoutedEventArgs e)
        {
            this.UpdateCommands();
            this._mnuTableResult.Header = this.GetWorkArea().Module.IsResultTable(this.Table) ? Localizer.Localize("UnmarkAsResultTable") : Localizer.Localize("MarkAsResultTable");
        }

        /// <summary>
        /// Same lookup for the multi-selection menu, which is not attached to any element and is
        /// opened from code.
        /// </summary>
        private void InitializeActionsContextMenu()
        {
            this._cmnuActions = (ContextMenu)this.FindResource("cmnuActions");
            this._mnuActionsCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsCopy");
            this._mnuActionsCopyOut = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsCopyOut");
            this._mnuActionsMoveOut = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsMoveOut");
            this._mnuActionsRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsRemove");
            this._mnuActionsDisable = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsDisable");
            this._mnuActionsEnable = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsEnable");
            this._mnuActionsEnableTemporarily = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsEnableTemporarily");
            this._mnuActionsDisableTemporarily = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuActions, "mnuActionsDisableTemporarily");
        }

        /// <summary>
        /// Refreshes commands and, for two or more selected actions, writes the count into every
        /// header and opens the menu. Example: three actions give headers such as Copy 3 actions.
        /// These headers are built inline rather than through Localizer.
        /// </summary>
        private void OpenMultipleActionsContextMenu()
        {
            this.UpdateCommands();
            int count = this.SelectedActions.Count;
            if (count < 2)
            {
                return;
            }

            this._mnuActionsCopy.Header = $"Copy {count} actions";
            this._mnuActionsCopyOut.Header = $"Copy {count} actions to new table";
            this._mnuActionsMoveOut.Header = $"Move {count} actions to new table";
            this._mnuActionsEnable.Header = $"Enable {count} actions";
            this._mnuActionsDisable.Header = $"Disable {count} actions";
            this._mnuActionsEnableTemporarily.Header = $"Enable {count} actions temporarily";
            this._mnuActionsDisableTemporarily.Header = $"Disable {count} actions temporarily";
            this._mnuActionsRemove.Header = $"Remove {count} actions";
            this._cmnuActions.IsOpen = true;
        }

        /// <summary>
        /// Same lookup for the single-action menu; its separator is found through WpfHelpers
        /// instead of a cast.
        /// </summary>
        private void InitializeActionContextMenu()
        {
            this._cmnuAction = (ContextMenu)this.FindResource("cmnuAction");
            this._mnuActionRun = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionRun");
            this._mnuActionTableMetadata = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionTableMetadata");
            this._mnuActionSuggestions = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionSuggestions");
            this._mnuActionAnalyze = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionAnalyze");
            this._mnuActionSendSave = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionSendSave");
            this._mnuActionInvalidate = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionInvalidate");
            this._mnuActionDisable = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionDisable");
            this._mnuActionEnable = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionEnable");
            this._mnuActionDisableTemporarily = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionDisableTemporarily");
            this._mnuActionEnableTemporarily = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionEnableTemporarily");
            this._mnuActionCopy = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionCopy");
            this._mnuActionPaste = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionPaste");
            this._mnuActionClone = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionClone");
            this._mnuActionAnnotate = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionAnnotate");
            this._mnuActionHelp = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionHelp");
            this._mnuActionCollapse = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionCollapse");
            this._mnuActionSplit = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionSplit");
            this._mnuActionRemoveFrom = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionRemoveFrom");
            this._mnuActionRemove = (MenuItem)LogicalTreeHelper.FindLogicalNode(this._cmnuAction, "mnuActionRemove");
            this._sepActionCollapse = WpfHelpers.FindSeparator(this._cmnuAction, "sepActionCollapse");
        }

        /// <summary>
        /// The annotate item reads EditNote when the active action already has a note. ActiveAction
        /// must be non-null, which the right-click handler checks before calling.
        /// </summary>
        private void OpenActionContextMenu()
        {
            this.UpdateCommands();
            this._mnuActionAnnotate.Header = !string.IsNullOrEmpty(this.ActiveAction.Note) ? Localizer.Localize("EditNote") : Localizer.Localize("OperationNoteTheUserEditableComment");
            this._cmnuAction.IsOpen = true;
        }

        /// <summary>
        /// Insert, Select and Remove headers show how many columns are selected.
        /// </summary>
        private void mnuColumn_Opened(object sender, RoutedEventArgs e)
        {
            this.UpdateCommands();
            this.SetMultiColumnMenuHeader(this.mnuColumnInsert, Localizer.Localize("Insert"));
            this.SetMultiColumnMenuHeader(this.mnuColumnSelect, Localizer.Localize("Select"));
            this.SetMultiColumnMenuHeader(this.mnuColumnRemove, Localizer.Localize("Remove"));
        }

        /// <summary>
        /// The clicked item's header is passed on as text; the as cast gives null when the header
        /// is not a string.
        /// </summary>
        private void mnuColumnKeep_Click(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddKeepAction(this.SelectedColumnNames, (sender as MenuItem).Header as string);
        }

        private void mnuColumnRemove_Click(object sender, RoutedEventArgs e)
        {
            ActionAccelerator.AddRemoveAction(this.SelectedColumnNames, (sender as MenuItem).Header as string);
        }

        /// <summary>
        /// With more than one selected column the header becomes a TextBlock holding the text, the
        /// count in bold and a localized suffix, e.g. Insert 3 followed by that suffix. Otherwise
        /// it is the localized single-column format filled with the text.
        /// </summary>
        private void SetMultiColumnMenuHeader(MenuItem menuItem, string text)
        {
            List<string> names = this.SelectedColumnNames;
            if (names != null && names.Count > 1)
            {
                TextBlock header = new ();
                header.Inlines.Add(text + " ");
                header.Inlines.Add(new Run(names.Count.ToString()) { FontWeight = FontWeights.Bold });
                header.Inlines.Add(Localizer.Localize("ColumnsSuffix"));
                menuItem.Header = header;
                return;
            }

            menuItem.Header = string.Format(Localizer.Localize("SingleColumnFormat"), text);
        }

        #endregion

        /// <summary>
        /// True when the grid has any column.
        /// </summary>
        public bool CanFitColumns => !CollectionUtil.IsListNullOrEmpty(this.DataGrid.Columns);

        public void FitColumns()
        {
            this.DataGrid.SetCurrentRow(1000, null);
        }

        /// <summary>
        /// A brush is fetched from ThemeBrushes on each read; GetCellTextAlignmentColor hands it to
        /// CellFormatting as the brush for null cells.
        /// </summary>
        public static Brush NullCellBrush => ThemeBrushes.GetBrush();

        public static Brush ErrorTextBrush { get; }

        public static Brush ErrorTextBrushInput { get; }
    }
}
