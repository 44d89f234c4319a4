/*
 * Shows a profiling dataset in a grid, with an analysis area (filter panel, settings view and
 * charts) in a row above it, separated by a splitter. Setting CurrentData builds a
 * ProfileDatasetView over the unfiltered source and passes both to the grid, the filter panel and
 * the settings view. Setting AnalysisView loads its layout and filters. Both setters then start an
 * asynchronous sort pass, which swaps DataSet for the view's filtered dataset. Filter panel events
 * come back through handlers that copy the panel's filters into AnalysisView.Filters and rebind
 * the grid. The panel's DataChanged also replaces DataSet, refreshes the analysis and raises this
 * control's DataChanged.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;
using Morph.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Morph.Analysis.Controls
{
    /// <summary>
    /// Presents data in grid view.
    /// <see cref="DataSet"/> property might be null!!.
    /// </summary>
    internal partial class ProfilingDataView : UserControl
    {
        #region Properties

        /// <summary>
        /// Differs from CurrentData: DataSet is replaced by the filtered dataset from the dataset
        /// view or from the filter panel, while CurrentData stays the unfiltered source.
        /// </summary>
        private IDataset _DataSet;
        /// <summary>
        /// The data (source) for the grid view. It can be changed with its filtered version.
        /// </summary>
        public IDataset DataSet { get => _DataSet; private set => _DataSet = value; }

        /// <summary>
        /// The view serving pagination and sorting logic.
        /// </summary>
        private ProfileDatasetView _DatasetView;

        /// <summary>
        /// Passed unchanged to TableMetadataDialog when the metadata dialog is shown.
        /// </summary>
        private LocationAndSize _LocationAndSize;
        /// <summary>
        /// Cannot use the native dataview Top and Right properties, because they are not available if the hosting component is hidden.
        /// (In that case they return double.NaN)
        /// So the hosting window has to update this property whenever the location or size of the dataview changes, which has to retrieved another way.
        /// </summary>
        public LocationAndSize LocationAndSize { get => _LocationAndSize; set => _LocationAndSize = value; }

        /// <summary>
        /// The background task that is currently working on filtering and/or sorting the data.
        /// </summary>
        private CancellationTokenSource DataGetter;

        /// <summary>
        /// Checked in ShowTableMetadata only after CanShowTableMetadata has passed, so the override
        /// never runs without non-empty data.
        /// </summary>
        private Action _ShowTableMetadataOverride;
        /// <summary>
        /// If set, it is invoked instead of showing the table metadata dialog.
        /// </summary>
        public Action ShowTableMetadataOverride { get => _ShowTableMetadataOverride; set => _ShowTableMetadataOverride = value; }

        /// <summary>
        /// Invoked only at the end of a successful FilterPanel_DataChanged, not after the sort pass
        /// in RebindDataViewAsync.
        /// </summary>
        private Action _DataRefreshedCallback;
        /// <summary>
        /// Invoked after the grid and the analysis have been refreshed with changed data.
        /// </summary>
        public Action DataRefreshedCallback { get => _DataRefreshedCallback; set => _DataRefreshedCallback = value; }

        /// <summary>
        /// Resolved from the "ProfileDataView_ContextMenu" resource in InitializeContextMenu;
        /// SetupDataGrid looks up the same resource key for the grid's cell menu.
        /// </summary>
        protected ContextMenu GridContextMenu;
        /// <summary>
        /// These items are found by name in InitializeContextMenu; Event_ContextMenu_Opened sets
        /// their visibility and check marks each time the menu opens.
        /// </summary>
        private MenuItem AddFilterMenuItem;
        private MenuItem RemoveFilterMenuItem;
        private MenuItem AscendingSortingMenuItem;
        private MenuItem DescendingSortingMenuItem;
        private MenuItem NoSortingMenuItem;

        /// <summary>
        /// Assigned only through the CurrentData setter, which also rebuilds _DatasetView, so the
        /// two always refer to the same source.
        /// </summary>
        private Dataset _CurrentData;

        /// <summary>
        /// The height of the analysis row, restored when it becomes visible again.
        /// </summary>
        private double Height_AfterLayoutChange;

        /// <summary>
        /// Reads from and writes to the chart control; the setter goes through SetCustomColors
        /// rather than a property assignment.
        /// </summary>
        public ColorPalette CustomColors
        {
            get => AnalysisControl.ChartControl.CustomColors;
            set => AnalysisControl.ChartControl.SetCustomColors(value);
        }

        public bool ShowRowNumbers
        {
            get => ProfileDataGrid.ShowRowNumbers;
            set => ProfileDataGrid.ShowRowNumbers = value;
        }

        /// <summary>
        /// Read straight from the grid's current selection each time; nothing is cached in this
        /// control.
        /// </summary>
        public Cell SelectedCell => ProfileDataGrid.SelectedCell;

        public ColumnFormat SelectedColumnFormat => ProfileDataGrid.SelectedColumnFormat;

        public GridDisplaySettings DisplaySettings
        {
            get => ProfileDataGrid.DisplaySettings;
            set => ProfileDataGrid.DisplaySettings = value;
        }

        /// <summary>
        /// Both gates require loaded, non-empty source data. The filter panel queries them through
        /// callbacks, and AddRemoveFilters and ShowTableMetadata return early when they are false.
        /// </summary>
        public bool CanAddRemoveFilters => CurrentData != null && !CurrentData.IsEmpty;

        public bool CanShowTableMetadata => CurrentData != null && !CurrentData.IsEmpty;

        #endregion

        #region Events

        /// <summary>
        /// Raised from the grid's filter callbacks set up in SetupDataGrid; the filter panel's own
        /// FilterAdded goes to FilterPanel_FilterAdded, which does not re-raise it.
        /// </summary>
        public event EventHandler FilterAdded;

        public event EventHandler FilterRemoved;

        /// <summary>
        /// Can be used by other controls (whose DataContainer they both are inside) to do something when the data view is changed and refreshed.
        /// Use it like this:
        /// var dataView = WpfUtil.FindChildByType<ProfilingDataView>(this);
        /// if (dataView != null)
        /// {
        ///     dataView.DataChanged += (sender, e) => { ... };
        /// }
        /// </summary>
        public event ObjectEventHandler<IDataset> DataChanged;

        /// <summary>
        /// Can be used by other controls (whose DataContainer they both are inside) to do something when the layout mode changes.
        /// <see cref="DataChanged"/> for usage hint.
        /// </summary>
        public event EventHandler LayoutModeChanged;

        /// <summary>
        /// Called only at the end of FilterPanel_DataChanged, which passes the DataSet it assigned
        /// even when the refresh failed.
        /// </summary>
        protected void OnDataChanged(ObjectEventArgs<IDataset> e)
        {
            DataChanged?.Invoke(this, e);
        }

        protected void OnFilterAdded(EventArgs e)
        {
            FilterAdded?.Invoke(this, e);
        }

        /// <summary>
        /// This parameterless overload fits the Action signature that SetFilterRemovedCallback
        /// expects.
        /// </summary>
        protected void OnFilterRemoved()
        {
            OnFilterRemoved(EventArgs.Empty);
        }

        protected void OnFilterRemoved(EventArgs e)
        {
            FilterRemoved?.Invoke(this, e);
        }

        protected void OnLayoutModeChanged(EventArgs e)
        {
            LayoutModeChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// For external exception handling.
        /// </summary>
        public static Action<Exception, string, string> ExceptionCallback { get; set; }

        /// <summary>
        /// InitializeComponent must run first, because the named elements used below
        /// (AnalysisControl, RemovalDropZone, ProfileDataGrid) are created there.
        /// </summary>
        public ProfilingDataView()
        {
            InitializeComponent();
            // The filter panel gets this control's drop zone element, so dropping a filter there
            // removes it.
            AnalysisControl.FilterPanel.RemovalDropZone = RemovalDropZone;
            // The gates are passed as lambdas, so the panel re-evaluates CanAddRemoveFilters and
            // CanShowTableMetadata on every query instead of keeping a snapshot.
            AnalysisControl.FilterPanel.CanAddRemoveFiltersCallback = () => CanAddRemoveFilters;
            AnalysisControl.FilterPanel.AddRemoveFiltersCallback = AddRemoveFilters;
            AnalysisControl.FilterPanel.CanShowTableMetadataCallback = () => CanShowTableMetadata;
            AnalysisControl.FilterPanel.ShowTableMetadataCallback = ShowTableMetadata;
            AnalysisControl.FilterPanel.DataChanged += FilterPanel_DataChanged;
            AnalysisControl.FilterPanel.FilterAdded += FilterPanel_FilterAdded;
            AnalysisControl.FilterPanel.FilterRemoved += FilterPanel_FilterRemoved;
            // Clearing all filters is handled like a single removal: the filters are saved into
            // AnalysisView, then the column highlights are redrawn.
            AnalysisControl.FilterPanel.AllFiltersRemoved += (sender, e) => { SaveFilters(false); RebindDataView(); };
            AnalysisControl.FilterPanel.SelectedFilterChanged += FilterPanel_SelectedFilterChanged;
            AnalysisControl.FilterPanel.FilterResized += FilterPanel_FilterResized;
            AnalysisControl.FilterPanel.FilterSortChanged += FilterPanel_FilterSortChanged;
            AnalysisControl.FilterPanel.FilterMoved += FilterPanel_FilterMoved;

            InitializeContextMenu();
            SetupDataGrid();
        }

        /// <summary>
        /// Caps the analysis row so the table row keeps its minimum height. Example: new height
        /// 800, splitter 5, table minimum 150 gives a cap of 645, so an analysis row 700 high is
        /// shrunk to 645. Math.Max keeps the cap at 0 when the control is smaller than splitter
        /// plus table minimum.
        /// </summary>
        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double maxAllowedHeight = Math.Max(0, e.NewSize.Height - SplitterRow.ActualHeight - TableRow.MinHeight);
            AnalysisRow.MaxHeight = maxAllowedHeight;
            if (AnalysisRow.ActualHeight > maxAllowedHeight)
            {
                AnalysisRow.Height = new GridLength(maxAllowedHeight);
            }
        }

        /// <summary>
        /// Connects the datagrid with the filters and extends its context menu.
        /// </summary>
        private void SetupDataGrid()
        {
            // Filter changes made from the grid itself are re-raised as this control's FilterAdded
            // and FilterRemoved events.
            ProfileDataGrid.SetFilterAddedCallback(() =>
            {
                OnFilterAdded(EventArgs.Empty);
            });
            ProfileDataGrid.SetFilterRemovedCallback(OnFilterRemoved);
            // Adding a column from the grid adds a filter for that field name, or selects the
            // filter if it already exists.
            ProfileDataGrid.SetAddColumnCallback(AddOrSelectColumn);
            // The drop zone is told whether more than one column is being dragged.
            ProfileDataGrid.SetColumnDragStartedCallback(ShowAdditionDropZone);
            ProfileDataGrid.SetColumnDragEndedCallback(HideAdditionDropZone);
            // Grid asks the virtual CanFilterOutColumn, which refuses every column unless a
            // subclass overrides it.
            ProfileDataGrid.SetCanFilterOutColumnCallback(CanFilterOutColumn);

            // storing the width of a resized column
            ProfileDataGrid.SetColumnResizedCallback((columnIndex, width) =>
            {
                // The index is checked inclusively against 0..Fields.Length-1 before indexing. The
                // new width is written into the field's MetaColumn, so it stays with the field's
                // metadata rather than the grid column.
                if (NumberUtil.IsBetween(columnIndex, 0, CurrentData.Fields.Length - 1, true, true))
                {
                    Field field = CurrentData.Fields[columnIndex];
                    if (field != null)
                    {
                        field.MetaColumn.Width = width;
                    }
                }
            });

            ProfileDataGrid.SetCellClickedCallback(() =>
            {
                // The check is for exact equality, so only Ctrl alone gives the inverse filter.
                // Ctrl+Shift+click falls through to the plain distinct value filter.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    InverseDistinctValueFilter();
                }
                else
                {
                    DistinctValueFilter();
                }
            });

            ProfileDataGrid.CellContextMenu = (ContextMenu)FindResource("ProfileDataView_ContextMenu");
            // On every opening, the virtual SetupCellContextMenu gets the current DataSet, which
            // may be the filtered one, plus the selected cell's column and row indices.
            ProfileDataGrid.CellContextMenu.Opened += (sender, e) => SetupCellContextMenu(ProfileDataGrid.CellContextMenu.Items, DataSet, ProfileDataGrid.SelectedColumnIndex, ProfileDataGrid.SelectedRowIndex);
            // These items are appended after the items declared in the resource, behind a
            // separator.
            ProfileDataGrid.CellContextMenu.Items.Add(new Separator());
            ProfileDataGrid.CellContextMenu.Items.Add(MenuItemFactory.Create(Localizer.Localize("Edit sorting and filters..."), (sender, e) => DistinctValueFilter(), null, null));
            ProfileDataGrid.CellContextMenu.Items.Add(MenuItemFactory.Create(Localizer.Localize("Inverse distinct value filter (Ctrl + Click)"), (sender, e) => InverseDistinctValueFilter(), null, null));
        }

        /// <summary>
        /// true - if the view is only diplaying AND by default empty data
        /// </summary>
        public bool IsDisplayingNoData()
        {
            return ProfileDataGrid.IsDisplayingNoData();
        }

        public bool IsDisplayingData()
        {
            return !IsDisplayingNoData();
        }

        public void DisplayUnsavedChangesNotice()
        {
            ProfileDataGrid.DisplayUnsavedChangesNotice(1000);
        }

        private void AddOrSelectColumn(int columnIndex)
        {
            // Indexes into the grid's current dataset, so the column index must refer to the
            // dataset the grid shows.
            AnalysisControl.FilterPanel.AddOrSelect(ProfileDataGrid.Dataset.Fields[columnIndex].Name);
        }

        private void ShowAdditionDropZone()
        {
            // The boolean tells the filter panel whether more than one column is being dragged.
            AnalysisControl.FilterPanel.ShowAdditionDropZone(ProfileDataGrid.DraggedColumns.Count > 1);
        }

        private void HideAdditionDropZone()
        {
            AnalysisControl.FilterPanel.HideAdditionDropZone();
        }

        /// <summary>
        /// Updates the appearance of each column and refreshes the datagrid.
        /// </summary>
        private void RebindDataView()
        {
            // Column highlights are set first, then sort indicators, and only then is the grid
            // refreshed, so the redraw uses both.
            UpdateFilterEntries();
            UpdateSortingEntries();
            ProfileDataGrid.Refresh();
        }

        /// <summary>
        /// Shows sorting indicators in the dataview columns, based on the current sorting settings.
        /// </summary>
        private void UpdateSortingEntries()
        {
            // Only the first sort description is shown. A sort order other than Ascending or
            // Descending sets no indicator.
            if (AnalysisView != null && !CollectionUtil.IsListNullOrEmpty(AnalysisView.SortDescriptions))
            {
                if (AnalysisView.SortDescriptions[0].SortOrder == SortOrder.Ascending)
                {
                    ProfileDataGrid.SetColumnSortDirection(AnalysisView.SortDescriptions[0].SortColumn, ColumnSortDirection.Ascending);
                }
                else if (AnalysisView.SortDescriptions[0].SortOrder == SortOrder.Descending)
                {
                    ProfileDataGrid.SetColumnSortDirection(AnalysisView.SortDescriptions[0].SortColumn, ColumnSortDirection.Descending);
                }
            }
        }

        /// <summary>
        /// Visualizes headers who currently have filters set.
        /// </summary>
        private void UpdateFilterEntries()
        {
            // Before any data is loaded, DataSet is null and no column appearance is touched.
            if (DataSet != null)
            {
                for (int i = 0; i < DataSet.Fields.Length; i++)
                {
                    string fieldName = DataSet.Fields[i].Name;

                    // The selected filter wins over an ordinary filter: a column that is both
                    // selected and filtered gets the Selected highlight with the
                    // TYPE_NUMERIC_COLOR resource.
                    if (AnalysisControl.FilterPanel.SelectedColumnName == fieldName)
                    {
                        ProfileDataGrid.SetColumnAppearance(i, ColumnHighlight.Selected, (Color)FindResource("TYPE_NUMERIC_COLOR"));
                    }
                    else if (AnalysisControl.FilterPanel.FilterExists(fieldName))
                    {
                        ProfileDataGrid.SetColumnAppearance(i, ColumnHighlight.Filtered, (Color)FindResource("TYPE_STRING_COLOR"));
                    }
                    else
                    {
                        // Columns with no filter are reset explicitly, so a column whose filter
                        // was just removed loses its old highlight.
                        ProfileDataGrid.SetColumnAppearance(i, ColumnHighlight.None, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts according to <paramref name="sortOrder"/>.
        /// </summary>
        private void SortWith(SortOrder? sortOrder)
        {
            // The list is cleared and then gets at most one entry, so sorting is by a single
            // column. A null order or an empty selected column name leaves no sorting at all.
            AnalysisView.SortDescriptions.Clear();
            if (!string.IsNullOrEmpty(ProfileDataGrid.SelectedColumnName) && sortOrder.HasValue)
            {
                AnalysisView.SortDescriptions.Add(new SortDescription(ProfileDataGrid.SelectedColumnName, sortOrder.Value));
            }

            // SortDescriptions only records the choice; the data is sorted by the asynchronous
            // pass started here.
            RebindDataViewAsync();
        }

        /// <summary>
        /// Gets a new set of items asynchronously and shows that in the datagrid.
        /// </summary>
        private async void RebindDataViewAsync()
        {
            // Does nothing when there is no source data or the analysis view is empty.
            if (CurrentData != null && !AnalysisView.IsEmpty)
            {
                try
                {
                    // converting sort information to sort format used for profiling
                    FSharpOption<SortInfo> sortInfo = FSharpOption<SortInfo>.None;
                    // The sort column is stored by name and resolved to a field index of
                    // CurrentData here. A name that is not a field stays None, and the pass runs
                    // without sorting.
                    if (AnalysisView != null && !CollectionUtil.IsListNullOrEmpty(AnalysisView.SortDescriptions))
                    {
                        var columnIndex = CurrentData.FindFieldIndex(AnalysisView.SortDescriptions[0].SortColumn);
                        if (OptionExt.IsSome(columnIndex))
                        {
                            sortInfo = FSharpOption<SortInfo>.Some(new SortInfo(columnIndex.Value,
                                SortDescription.SortOrderToProfilingSortOrder(AnalysisView.SortDescriptions[0].SortOrder)));
                        }
                    }

                    // Starting a new pass cancels the token of any earlier one, so only the latest
                    // request goes on. A cancelled pass ends in the OperationCanceledException
                    // branch.
                    Mouse.OverrideCursor = Cursors.Wait;
                    DataGetter?.Cancel();
                    DataGetter = new CancellationTokenSource();
                    // The busy indicator gets the token source, so it can cancel the pass.
                    BusyIndicator.Show("Filtering and/or sorting", DataGetter, Window.GetWindow(this), 500);
                    // When the sort completes, the dataset view's FilteredDataset holds the
                    // filtered and sorted result that is read below.
                    await _DatasetView.Sort(sortInfo, DataGetter.Token);
                    // The wait cursor and busy indicator are cleared before the grid is rebound
                    // and the analysis refreshed.
                    ResetBusyState();

                    // The grid and the settings view get the same filtered dataset instance that
                    // DataSet now holds.
                    DataSet = _DatasetView.FilteredDataset;
                    ProfileDataGrid.SetDataset(DataSet);
                    AnalysisControl.SettingsView.SetDataset(DataSet);
                    RebindDataView();
                    // Unlike FilterPanel_DataChanged, this path raises neither DataChanged nor
                    // DataRefreshedCallback.
                    await AnalysisControl.RefreshAsync();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is silent; only the busy state is reset.
                    ResetBusyState();
                }
                catch (Exception ex)
                {
                    ResetBusyState();
                    // An exception that wraps a cancellation is treated like a direct
                    // cancellation. Any other error is reported through ExceptionCallback, if one
                    // is set.
                    if (!(ex.InnerException is OperationCanceledException))
                    {
                        ExceptionCallback?.Invoke(ex, "Could not sort data.", string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the filters of the filter panel in the analysis view.
        /// </summary>
        public void SaveFilters(bool clearFilters)
        {
            // Copies the filter panel's filters into AnalysisView.Filters. Every caller in this
            // control passes false for clearFilters.
            if (AnalysisView != null)
            {
                AnalysisView.Filters = AnalysisControl.FilterPanel.GetFilters(clearFilters);
            }
        }

        /// <summary>
        /// Refuses every column by default; subclasses can override it to allow filtering out
        /// columns.
        /// </summary>
        protected virtual bool CanFilterOutColumn(int columnIndex)
        {
            return false;
        }

        /// <summary>
        /// The AnalysisView setter replaces null with a new empty AnalysisView, so AnalysisView is
        /// not null after Clear. Setting CurrentData to null also drops the dataset view.
        /// </summary>
        public void Clear()
        {
            AnalysisView = null;
            CurrentData = null;
        }

        /// <summary>
        /// Cancels this control's sort pass and any operation running in the filter panel.
        /// </summary>
        public void CancelAsyncOperations()
        {
            DataGetter?.Cancel();
            AnalysisControl.FilterPanel.CancelAsyncOperation();
        }

        public void AddRemoveFilters()
        {
            if (!CanAddRemoveFilters)
            {
                return;
            }

            // The choices are the dataset's field names plus any filter columns the dataset lacks,
            // sorted. Example: fields [B, A] and filters [A, Z] give [A, B, Z].
            List<string> allColumns = CurrentData.FieldNames.ToList();
            List<string> filterColumns = AnalysisControl.FilterPanel.ColumnNames;
            foreach (string column in filterColumns)
            {
                if (!allColumns.Contains(column))
                {
                    allColumns.Add(column);
                }
            }
            allColumns.Sort();

            // filterColumns is passed by reference and holds the user's choice afterwards. A false
            // result means cancel, and nothing changes.
            if (!ListSelectionDialog.Show(allColumns, ref filterColumns, "Filters", "Select the columns to filter by.", false, false, true, Window.GetWindow(this)))
            {
                return;
            }

            // Switches to a layout that shows the filter panel: ChartsAndTable becomes AllVisible
            // and TableOnly becomes BothVisible; other modes are kept. Each change raises
            // LayoutModeChanged.
            if (LayoutMode == AnalysisViewLayoutMode.ChartsAndTable)
            {
                LayoutMode = AnalysisViewLayoutMode.AllVisible;
            }
            else if (LayoutMode == AnalysisViewLayoutMode.TableOnly)
            {
                LayoutMode = AnalysisViewLayoutMode.BothVisible;
            }
            // The panel is updated first, then its filters are copied into AnalysisView so both
            // agree.
            AnalysisControl.FilterPanel.SetFilters(filterColumns);
            SaveFilters(false);
        }

        public void ShowTableMetadata()
        {
            if (!CanShowTableMetadata)
            {
                return;
            }

            // When an override is set, it replaces the dialog entirely, and no filters are changed
            // here.
            if (ShowTableMetadataOverride != null)
            {
                ShowTableMetadataOverride();
                return;
            }

            List<string> filterColumns = AnalysisControl.FilterPanel.ColumnNames;
            // Dialog may change the filter column list and may also return one filter name to add
            // or select.
            if (TableMetadataDialog.ShowTableMetadataDialog(CurrentData, ref filterColumns, out var selectedFilter, LocationAndSize, Window.GetWindow(this)))
            {
                AnalysisControl.FilterPanel.SetFilters(filterColumns);
                if (selectedFilter != null)
                {
                    AnalysisControl.FilterPanel.AddOrSelect(selectedFilter);
                }
                SaveFilters(false);
            }
        }

        /// <summary>
        /// Exceptions are caught inside this async void handler. On failure the grid shows the
        /// message and is cleared, while DataSet keeps the new dataset.
        /// </summary>
        private async void FilterPanel_DataChanged(object sender, ObjectEventArgs<IDataset> e)
        {
            try
            {
                DataSet = e.Object;
                ProfileDataGrid.SetDataset(DataSet);
                AnalysisControl.SettingsView.SetDataset(DataSet);
                RebindDataView();
                await AnalysisControl.RefreshAsync();
                DataRefreshedCallback?.Invoke();
            }
            catch (Exception ex)
            {
                ProfileDataGrid.ShowErrorMessage("Error: " + ex.Message);
                ProfileDataGrid.ClearData();
            }
            // Raised after the try/catch, so listeners are told even when the refresh failed.
            OnDataChanged(new ObjectEventArgs<IDataset>(DataSet));
        }

        /// <summary>
        /// Adding or removing a filter changes column highlights, so these handlers rebind as well
        /// as save. Moving, re-sorting and resizing a filter only save.
        /// </summary>
        private void FilterPanel_FilterAdded(object sender, EventArgs e)
        {
            SaveFilters(false);
            RebindDataView();
        }

        private void FilterPanel_FilterRemoved(object sender, EventArgs e)
        {
            SaveFilters(false);
            RebindDataView();
        }

        private void FilterPanel_FilterMoved(object sender, EventArgs e)
        {
            SaveFilters(false);
        }

        private void FilterPanel_FilterSortChanged(object sender, EventArgs e)
        {
            SaveFilters(false);
        }

        private void FilterPanel_FilterResized(object sender, EventArgs e)
        {
            SaveFilters(false);
        }

        private void FilterPanel_SelectedFilterChanged(object sender, EventArgs e)
        {
            // Changing the selected filter only changes which column is highlighted as selected.
            RebindDataView();
        }

        /// <summary>
        /// Adds filters for the selected columns.
        /// </summary>
        private void AddFilter()
        {
            // Columns that already have a filter are skipped, and the layout is only changed when
            // at least one new filter was added.
            bool anyFilterAdded = false;
            foreach (string column in ProfileDataGrid.SelectedColumnNames)
            {
                if (!AnalysisControl.FilterPanel.FilterExists(column))
                {
                    AnalysisControl.FilterPanel.Add(column);
                    anyFilterAdded = true;
                }
            }
            if (anyFilterAdded && !HelperUtil.IsOneOf(LayoutMode, AnalysisViewLayoutMode.AllVisible, AnalysisViewLayoutMode.BothVisible))
            {
                LayoutMode = AnalysisViewLayoutMode.BothVisible;
            }
        }

        /// <summary>
        /// Removes the filters of the selected columns.
        /// </summary>
        private void RemoveFilter()
        {
            // Only columns that have a filter are removed; the layout is left as it is.
            foreach (string column in ProfileDataGrid.SelectedColumnNames)
            {
                if (AnalysisControl.FilterPanel.FilterExists(column))
                {
                    AnalysisControl.FilterPanel.Remove(column);
                }
            }
        }

        /// <summary>
        /// Filter (with default operator) with this value, and NOT convert this filter to inverse.
        /// </summary>
        private void DistinctValueFilter()
        {
            // The last argument, false here and true in InverseDistinctValueFilter, is the only
            // difference between the two filters.
            AnalysisControl.FilterPanel.AddOrSelectValue(ProfileDataGrid.SelectedColumnName, ProfileDataGrid.SelectedColumnIndex, ProfileDataGrid.SelectedRowIndex, false);
        }

        /// <summary>
        /// Filter (with default operator) with this value, and convert this filter to inverse.
        /// </summary>
        private void InverseDistinctValueFilter()
        {
            AnalysisControl.FilterPanel.AddOrSelectValue(ProfileDataGrid.SelectedColumnName, ProfileDataGrid.SelectedColumnIndex, ProfileDataGrid.SelectedRowIndex, true);
        }

        private void InitializeContextMenu()
        {
            // The menu items are found by their names in the resource's logical tree and kept in
            // fields for Event_ContextMenu_Opened.
            GridContextMenu = (ContextMenu)FindResource("ProfileDataView_ContextMenu");

            // determining MenuItems of the contextmenu
            AddFilterMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(GridContextMenu, "ProfileDataView_ContextMenu_AddFilter");
            RemoveFilterMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(GridContextMenu, "ProfileDataView_ContextMenu_RemoveFilter");
            AscendingSortingMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(GridContextMenu, "ProfileDataView_ContextMenu_AscendingSorting");
            DescendingSortingMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(GridContextMenu, "ProfileDataView_ContextMenu_DescendingSorting");
            NoSortingMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(GridContextMenu, "ProfileDataView_ContextMenu_NoSorting");
        }

        private void ContextMenu_AscendingOrdinal_Click(object sender, RoutedEventArgs e)
        {
            // Ordinal sorting is done by the grid alone and is not recorded in
            // AnalysisView.SortDescriptions.
            ProfileDataGrid.SortAscendingOrdinal();
        }

        private void ContextMenu_DescendingOrdinal_Click(object sender, RoutedEventArgs e)
        {
            ProfileDataGrid.SortDescendingOrdinal();
        }

        private void ContextMenu_AddFilter_Click(object sender, RoutedEventArgs e)
        {
            AddFilter();
        }

        private void ContextMenu_RemoveFilter_Click(object sender, RoutedEventArgs e)
        {
            RemoveFilter();
        }

        private void ContextMenu_AscendingSorting_Click(object sender, RoutedEventArgs e)
        {
            // The three sort commands go through SortWith; null removes sorting.
            SortWith(SortOrder.Ascending);
        }

        private void ContextMenu_DescendingSorting_Click(object sender, RoutedEventArgs e)
        {
            SortWith(SortOrder.Descending);
        }

        private void ContextMenu_NoSorting_Click(object sender, RoutedEventArgs e)
        {
            SortWith(null);
        }

        private void Event_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Without a selected column, the menu items keep their previous state.
            if (!string.IsNullOrEmpty(ProfileDataGrid.SelectedColumnName))
            {
                bool alreadyFiltered = AnalysisControl.FilterPanel.FilterExists(ProfileDataGrid.SelectedColumnName);
                // Exactly one of Add filter and Remove filter is shown, depending on whether the
                // column already has a filter.
                WpfUtil.SetVisibility(!alreadyFiltered, AddFilterMenuItem);
                WpfUtil.SetVisibility(alreadyFiltered, RemoveFilterMenuItem);

                if (AnalysisView != null && !CollectionUtil.IsListNullOrEmpty(AnalysisView.SortDescriptions))
                {
                    // Check marks refer to the clicked column. Example: data sorted by A
                    // ascending, right-click on B: Ascending and Descending are unchecked and No
                    // sorting is checked.
                    AscendingSortingMenuItem.IsChecked = (ProfileDataGrid.SelectedColumnName == AnalysisView.SortDescriptions[0].SortColumn) && (AnalysisView.SortDescriptions[0].SortOrder == SortOrder.Ascending);
                    DescendingSortingMenuItem.IsChecked = (ProfileDataGrid.SelectedColumnName == AnalysisView.SortDescriptions[0].SortColumn) && (AnalysisView.SortDescriptions[0].SortOrder == SortOrder.Descending);
                    NoSortingMenuItem.IsChecked = (ProfileDataGrid.SelectedColumnName != AnalysisView.SortDescriptions[0].SortColumn);
                }
                else
                {
                    AscendingSortingMenuItem.IsChecked = false;
                    DescendingSortingMenuItem.IsChecked = false;
                    NoSortingMenuItem.IsChecked = true;
                }

                // Subclass hook, called after the built-in items are updated, with the current
                // DataSet and the selected column index.
                SetupContextMenu(GridContextMenu.Items, DataSet, ProfileDataGrid.SelectedColumnIndex);
            }
        }

        /// <summary>
        /// Does nothing, only serves as example how to extend the context menu of the dataview.
        /// </summary>
        protected virtual void SetupContextMenu(ItemCollection existingItems, IDataset ds, int columnIndex)
        {
        }

        /// <summary>
        /// Cell-level hook, called each time the cell menu opens, with the cell's row index as
        /// well. It does nothing by default.
        /// </summary>
        protected virtual void SetupCellContextMenu(ItemCollection existingItems, IDataset ds, int columnIndex, int rowIndex)
        {
        }

        /// <summary>
        /// Valid after page load.
        /// </summary>
        public Dataset CurrentData
        {
            // The view is built before anything else because the filter panel receives both the
            // dataset and the view. RebindDataViewAsync is async void, so OnSelectedDataIsSetup
            // runs once the pass reaches its first await, before sorting finishes.
            get => _CurrentData;
            set
            {
                _CurrentData = value;
                // Null data gives a null view, and null is passed on to the grid, the filter panel
                // and the settings view.
                _DatasetView = _CurrentData != null ? new ProfileDatasetView(_CurrentData) : null;
                ProfileDataGrid.SetDataset(_CurrentData);
                AnalysisControl.FilterPanel.SetDataset(_CurrentData, _DatasetView);
                AnalysisControl.SettingsView.SetSourceDataset(_CurrentData);
                RebindDataViewAsync();
                OnSelectedDataIsSetup(_CurrentData);
            }
        }

        protected virtual void OnSelectedDataIsSetup(Dataset data)
        {
        }

        public AnalysisView AnalysisView
        {
            get => AnalysisControl.AnalysisView;
            set
            {
                // The previous mode is captured before the view is replaced, because LayoutMode
                // reads from AnalysisView. An empty new view gets the old mode written into it, so
                // the layout survives loading it.
                AnalysisViewLayoutMode prevLayoutSetting = LayoutMode;
                AnalysisControl.AnalysisView = value ?? new AnalysisView();
                if (!AnalysisView.IsNullOrEmpty(AnalysisControl.AnalysisView))
                {
                    LayoutMode = AnalysisControl.AnalysisView.LayoutMode;
                    SetupLayoutMode(AnalysisControl.AnalysisView.LayoutMode);
                }
                else
                {
                    LayoutMode = prevLayoutSetting; // keeping prev layout mode
                }
                // After the layout, the view's filters go into the panel and the view into the
                // settings view, then a rebind applies its sorting.
                AnalysisControl.FilterPanel.SetFilters(AnalysisControl.AnalysisView.Filters);
                AnalysisControl.SettingsView.SetAnalysisView(AnalysisControl.AnalysisView);
                RebindDataViewAsync();
            }
        }

        /// <summary>
        /// Valid after page load.
        /// </summary>
        public AnalysisViewLayoutMode LayoutMode
        {
            // The mode is stored in AnalysisView. The setter also updates AnalysisControl and the
            // grid rows, then raises LayoutModeChanged.
            get => AnalysisView.LayoutMode;
            set
            {
                AnalysisView.LayoutMode = value;
                AnalysisControl.SetLayoutMode(value);
                SetupLayoutMode(value);
                OnLayoutModeChanged(EventArgs.Empty);
            }
        }

        private void SetupLayoutMode(AnalysisViewLayoutMode layout)
        {
            // depending on the view mode, showing/hiding the analysis parts.
            WpfUtil.SetVisibility(layout != AnalysisViewLayoutMode.TableOnly, AnalysisBorder, AnalysisRowSplitter);

            // TableOnly collapses the analysis row and the splitter to zero and drops the minimum
            // height so zero is possible. Other modes restore Height_AfterLayoutChange with a
            // minimum of 200, which WPF applies when the stored height is smaller.
            if (layout == AnalysisViewLayoutMode.TableOnly)
            {
                AnalysisRow.Height = new GridLength(0);
                AnalysisRow.MinHeight = 0;
                SplitterRow.Height = new GridLength(0);
            }
            else
            {
                AnalysisRow.Height = new GridLength(Height_AfterLayoutChange);
                AnalysisRow.MinHeight = 200;
                SplitterRow.Height = GridLength.Auto;
            }
            // Forces an immediate layout pass so the new row heights take effect at once.
            UpdateLayout();
        }

        public ProfilingSettings Settings
        {
            get => AnalysisControl.Settings;
            set
            {
                AnalysisControl.Settings = value;
                // The restore height is taken from AnalysisControl after the new settings are
                // applied, so it follows the loaded settings.
                Height_AfterLayoutChange = AnalysisControl.CurrentHeight;
            }
        }

        /// <summary>
        /// Keeps the height of the analysis row after resizing, so it can be restored when toggling between layout modes.
        /// </summary>
        private void OnGridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The analysis control's rendered height is recorded before its settings are saved.
            Height_AfterLayoutChange = AnalysisControl.ActualHeight;
            AnalysisControl.SaveSettings();
        }

        /// <summary>
        /// Walks up from the data grid of the first column to the hosting ProfilingDataView. A null
        /// or empty list returns null.
        /// </summary>
        public static ProfilingDataView FindByColumns(List<Morph.Controls.DataGrid.DataGridColumn> columns)
        {
            if (!CollectionUtil.IsListNullOrEmpty(columns))
            {
                return WpfUtil.FindParentByType<ProfilingDataView>(columns[0].DataGrid);
            }
            return null;
        }

        /// <summary>
        /// Static and shared by every exit path of RebindDataViewAsync. It clears the
        /// application-wide wait cursor and hides the busy indicator.
        /// </summary>
        internal static void ResetBusyState()
        {
            Mouse.OverrideCursor = null;
            BusyIndicator.Hide();
        }
    }
}
