/*
 * Shows a dataset's column profile and lets the user filter, highlight and sort its columns. The
 * layout holds a ColumnsGrid, a FilterPanel and a ColumnAnalysisView whose view model keeps the
 * selected column, the highlighted columns and the filters. The constructor runs
 * InitializeComponent first, and Connect assigns the named parts while the XAML loads. Only then
 * does the constructor pass the filter panel and callbacks to the view model, subscribe to its
 * events, find the context menu items and wire the grid callbacks. SetDataset keeps the caller's
 * dataset and builds a ProfileDatasetView on it. View-model updates and sorts replace
 * currentDataset, the data the grid actually shows, and then Redraw repaints highlights and the
 * sort arrow. Filter changes are copied into the AnalysisView, and three events report dataset,
 * refresh and column changes to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;
using Morph.FSContracts.Profiling;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;
namespace App.Views {
    /// <summary>
    /// Dataset表示UserControl。
    /// </summary>
    internal sealed class ProfileDatasetPage : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        #region 非公開フィールド
        /// <summary>
        /// Data the grid currently shows, as produced by a view-model update or a sort; it is null
        /// until the first of these, and the highlight loop walks its Fields.
        /// </summary>
        private global::Morph.FSContracts.IDataset currentDataset;
        /// <summary>
        /// Created from dataset in SetDataset and null when dataset is null; ApplySort calls Sort
        /// on it and reads back its FilteredDataset.
        /// </summary>
        private global::Morph.FSContracts.Profiling.Views.ProfileDatasetView profileView;
        /// <summary>
        /// The context menu and the five items below are filled in by InitializeMenu; the menu's
        /// Opened handler in Connect shows, hides and checks the items.
        /// </summary>
        private global::System.Windows.Controls.ContextMenu contextMenu;
        private global::System.Windows.Controls.MenuItem highlightMenuItem;
        private global::System.Windows.Controls.MenuItem unhighlightMenuItem;
        private global::System.Windows.Controls.MenuItem sortAscendingMenuItem;
        private global::System.Windows.Controls.MenuItem sortDescendingMenuItem;
        private global::System.Windows.Controls.MenuItem noSortMenuItem;
        /// <summary>
        /// Source dataset given by the caller; EditFilters and HasNonEmptyDataset read this one,
        /// not currentDataset.
        /// </summary>
        private Dataset dataset;
        /// <summary>
        /// Starts as an empty AnalysisView, and SetAnalysisView replaces null with a new one, so
        /// the assignments here and there keep this field non-null.
        /// </summary>
        private global::Morph.CSContracts.Analysis.AnalysisView analysisView = new global::Morph.CSContracts.Analysis.AnalysisView();
        /// <summary>
        /// Invocation lists for the three public events; the Add and Remove methods swap them
        /// atomically.
        /// </summary>
        private ObjectEventHandler<global::Morph.FSContracts.IDataset> datasetChanged;
        private global::System.EventHandler refreshed;
        private global::System.EventHandler columnsChanged;
        /// <summary>
        /// Profile row height kept while ViewMode.None collapses the row, so it can be restored
        /// later; it starts as one star unit.
        /// </summary>
        private global::System.Windows.GridLength savedProfileRowHeight = new global::System.Windows.GridLength(1, GridUnitType.Star);
        /// <summary>
        /// Named layout parts; Connect assigns them, cases 10 to 18, while the XAML loads.
        /// </summary>
        internal global::System.Windows.Controls.Border RootBorder;
        internal global::System.Windows.Controls.RowDefinition ProfileRow;
        internal global::System.Windows.Controls.RowDefinition SplitterRow;
        internal global::System.Windows.Controls.RowDefinition AnalysisRow;
        internal global::System.Windows.Controls.Border DetailBorder;
        internal ColumnAnalysisView columnViewModel;
        internal global::System.Windows.Controls.GridSplitter RowSplitter;
        internal FilterPanel filterPanel;
        internal ColumnsGrid profileGrid;
        /// <summary>
        /// Set by InitializeComponent so the XAML is loaded only once per instance.
        /// </summary>
        private bool contentLoaded;
        #endregion 非公開フィールド
        #region コンストラクタ
        /// <summary>
        /// コントロールを生成する。
        /// </summary>
        public ProfileDatasetPage()
        {
            // Must come first: columnViewModel, filterPanel and profileGrid are null until loading
            // the XAML runs Connect.
            this.InitializeComponent();
            // The view model gets the filter panel and a predicate that allows filter editing only
            // when the source dataset is non-empty.
            this.columnViewModel.GetViewModel().SetFilterPanel(this.filterPanel);
            this.columnViewModel.GetViewModel().SetCanEditFilters(new global::System.Func<bool>(this.CanEditFilters));
            this.columnViewModel.GetViewModel().SetEditFiltersAction(new global::System.Action(this.EditFilters));
            // A dataset published by the view model becomes the grid's data through
            // OnDatasetUpdated.
            this.columnViewModel.GetViewModel().AddDatasetUpdatedHandler(new global::Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset>(this.OnDatasetUpdated));
            // Each filter event copies the filters into the AnalysisView; added, removed and
            // changed filters also trigger Redraw.
            this.columnViewModel.GetViewModel().AddFiltersChangedHandler(new global::System.EventHandler(this.OnFiltersChanged));
            this.columnViewModel.GetViewModel().AddFilterAddedHandler(new global::System.EventHandler(this.OnFilterAdded));
            this.columnViewModel.GetViewModel().AddFilterRemovedHandler(new global::System.EventHandler(this.OnFilterRemoved));
            this.columnViewModel.GetViewModel().AddHighlightChangedHandler(new global::System.EventHandler(this.OnHighlightChanged));
            this.columnViewModel.GetViewModel().AddFilterConditionChangedHandler(new global::System.EventHandler(this.OnFilterConditionChanged));
            this.columnViewModel.GetViewModel().AddFilterEnabledChangedHandler(new global::System.EventHandler(this.OnFilterEnabledChanged));
            this.columnViewModel.GetViewModel().AddFilterOrderChangedHandler(new global::System.EventHandler(this.OnFilterOrderChanged));
            // The menu is looked up after the XAML has loaded, because FindResource needs the
            // resources that the load provides.
            this.InitializeMenu();
            this.WireGrid();
        }
        #endregion コンストラクタ
        #region 非公開プロパティ
        public global::Morph.FSContracts.IDataset GetCurrentDataset()
        {
            return this.currentDataset;
        }
        #endregion 非公開プロパティ
        #region 非公開メソッド
        /// <summary>
        /// 現在のデータセットを設定する。
        /// </summary>
        private void SetCurrentDataset(global::Morph.FSContracts.IDataset e)
        {
            this.currentDataset = e;
        }
        /// <summary>
        /// UI プロパティに対するアプリケーション ロジックの関連付けを行う。
        /// </summary>
        private void WireGrid()
        {
            // A column change in the grid is passed on to this control's subscribers as
            // ColumnsChanged with empty arguments.
            this.profileGrid.SetColumnsChangedCallback(new global::System.Action(() => {
            this.RaiseColumnsChanged(global::System.EventArgs.Empty);
        }));
            // The parameterless RaiseRefreshed overload exists so it fits the grid's Action
            // callback.
            this.profileGrid.SetRefreshedCallback(new global::System.Action(this.RaiseRefreshed));
            this.profileGrid.SetColumnSelectedCallback(new global::System.Action<int>(this.OnColumnSelected));
            this.profileGrid.SetSelectionChangedCallback(new global::System.Action(this.OnSelectionChanged));
            // A right-click in the grid is handled by the view model, not here.
            this.profileGrid.SetRightClickCallback(new global::System.Action(() => {
            this.columnViewModel.GetViewModel().HandleGridRightClick();
        }));
            // Uses the same resource key as InitializeMenu, so the grid opens the menu whose items
            // InitializeMenu looked up.
            this.profileGrid.SetContextMenu(((global::System.Windows.Controls.ContextMenu)(this.FindResource(StringLookup.Get(-1811234021)))));
        }
        /// <summary>
        /// 再表示を予約する。
        /// </summary>
        public void ScheduleRefresh()
        {
            // Passes a delay argument of 1000 to the grid, which performs the refresh later
            // instead of at once.
            this.profileGrid.ScheduleRefresh(1000);
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnColumnSelected(int e)
        {
            // The index is resolved against the grid's own dataset, and only the column name
            // reaches the view model.
            this.columnViewModel.GetViewModel().SelectColumn(this.profileGrid.GetDataset().Fields[e].Name);
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnSelectionChanged()
        {
            // Multiple selection means more than one column: 2 selected columns give true, and 1
            // or 0 give false.
            this.columnViewModel.GetViewModel().SetMultipleSelection((this.profileGrid.GetSelectedColumnIndexes().Count > 1));
        }
        /// <summary>
        /// 再表示を行う。
        /// </summary>
        private void Redraw()
        {
            // Highlights and the sort arrow are both set before the single Refresh, so one repaint
            // shows both.
            this.ApplyColumnHighlights();
            this.ShowSortArrow();
            this.profileGrid.Refresh();
        }
        /// <summary>
        /// 現在のソート情報を元に、画面上の列にソートの矢印を表示する。
        /// </summary>
        private void ShowSortArrow()
        {
            // Only the first sort description is shown, and nothing is drawn when there is none.
            if (((this.GetAnalysisView() != null) 
                        && (CollectionUtil.IsListNullOrEmpty(((global::System.Collections.IList)(this.GetAnalysisView().SortDescriptions))) == false)))
            {
                // An order that is neither Ascending nor Descending falls through both branches
                // and draws no arrow.
                if ((this.GetAnalysisView().SortDescriptions[0].SortOrder == Morph.CSContracts.SortOrder.Ascending))
                {
                    this.profileGrid.ShowSortArrow(this.GetAnalysisView().SortDescriptions[0].SortColumn, SortDirection.Ascending);
                }
                else
                {
                    if ((this.GetAnalysisView().SortDescriptions[0].SortOrder == Morph.CSContracts.SortOrder.Descending))
                    {
                        this.profileGrid.ShowSortArrow(this.GetAnalysisView().SortDescriptions[0].SortColumn, SortDirection.Descending);
                    }
                }
            }
        }
        /// <summary>
        /// 現在の選択情報、フィルタ情報をもとに、外観をセットする。
        /// </summary>
        private void ApplyColumnHighlights()
        {
            // Without a current dataset there are no columns to colour, so nothing happens.
            if ((this.GetCurrentDataset() != null))
            {
                // Visits every field index from 0 to Length - 1; the selected colour wins over the
                // filtered one, so a column that is both selected and highlighted gets the
                // Selected colour.
                for (int column = 0; (column <= (this.GetCurrentDataset().Fields.Length - 1)); column = (column + 1))
                {
                    string columnName = this.GetCurrentDataset().Fields[column].Name;
                    if ((this.columnViewModel.GetViewModel().GetSelectedColumn() == columnName))
                    {
                        this.profileGrid.SetColumnHighlight(column, HighlightKind.Selected, ((global::System.Windows.Media.Color)(this.FindResource(StringLookup.Get(-1811234044)))));
                    }
                    else
                    {
                        if (this.columnViewModel.GetViewModel().IsHighlighted(columnName))
                        {
                            this.profileGrid.SetColumnHighlight(column, HighlightKind.Filtered, ((global::System.Windows.Media.Color)(this.FindResource(StringLookup.Get(-1811233955)))));
                        }
                        else
                        {
                            // HighlightKind.None with a null colour removes any earlier highlight
                            // from the column.
                            this.profileGrid.SetColumnHighlight(column, HighlightKind.None, default(global::System.Windows.Media.Color?));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// ソートを設定する。
        /// </summary>
        private async void ApplySort(Morph.CSContracts.SortOrder? e)
        {
            // The method is async void, so no caller can observe its exceptions; every failure has
            // to be handled in the catch blocks below.
            try
            {
                // Existing sort descriptions are cleared first, so a missing column or a null
                // order leaves the view unsorted.
                this.GetAnalysisView().SortDescriptions.Clear();
                FSharpOption<global::Morph.FSContracts.Profiling.Domain.SortInfo> ss;
                // A sort is applied only when the grid has a current column and an order is given;
                // OnClearSortClick passes null, which leads to None.
                if (((string.IsNullOrEmpty(this.profileGrid.GetCurrentColumnName()) == false) 
                            && e.HasValue))
                {
                    // The profiling SortInfo refers to the column by the grid's current column
                    // value, while the AnalysisView's SortDescription stores the column name.
                    ss = FSharpOption<global::Morph.FSContracts.Profiling.Domain.SortInfo>.Some(new global::Morph.FSContracts.Profiling.Domain.SortInfo(this.profileGrid.GetCurrentColumn(), global::Morph.CSContracts.SortDescription.SortOrderToProfilingSortOrder(e)));
                    this.GetAnalysisView().SortDescriptions.Add(new global::Morph.CSContracts.SortDescription(this.profileGrid.GetCurrentColumnName(), e.Value));
                }
                else
                {
                    ss = FSharpOption<global::Morph.FSContracts.Profiling.Domain.SortInfo>.None;
                }
                // The wait cursor and busy indicator stay up until ResetBusyState; the indicator
                // gets the token source so it can cancel the sort, and it also receives the value
                // 500.
                global::System.Windows.Input.Mouse.OverrideCursor = global::System.Windows.Input.Cursors.Wait;
                global::System.Threading.CancellationTokenSource rmg = new global::System.Threading.CancellationTokenSource();
                BusyIndicator.Show(StringLookup.Get(-1811233814), rmg, global::System.Windows.Window.GetWindow(this), 500);
                // The continuation resumes on the UI thread's context, so the grid and dataset
                // updates that follow run on the UI thread.
                await this.profileView.Sort(ss, rmg.Token);
                // The sorted and filtered result from the profile view replaces currentDataset and
                // is what the grid shows.
                this.SetCurrentDataset(this.profileView.FilteredDataset);
                this.profileGrid.SetDataset(this.GetCurrentDataset());
                this.Redraw();
                // Each exit path, whether success, cancellation or error, restores the cursor and
                // closes the indicator.
                ProfileDatasetPage.ResetBusyState();
            }
            catch (global::System.OperationCanceledException)
            {
                // A cancelled sort only clears the busy state and shows no error.
                ProfileDatasetPage.ResetBusyState();
            }
            catch (global::System.Exception ex)
            {
                ProfileDatasetPage.ResetBusyState();
                // A cancellation wrapped as an inner exception is also kept quiet, and every other
                // error is reported to the user.
                if ((ex.InnerException is global::System.OperationCanceledException) == false)
                {
                    AppShell.ShowError(ex, StringLookup.Get(-1811256786));
                }
            }
        }
        /// <summary>
        /// カラムフィルタを設定する。
        /// </summary>
        private void UpdateFilters()
        {
            if ((this.GetAnalysisView() != null))
            {
                // Replaces the AnalysisView's filters with the view model's current list, so the
                // AnalysisView follows the view model and not the other way round.
                this.GetAnalysisView().Filters = this.columnViewModel.GetViewModel().GetFilters(false);
            }
        }
        /// <summary>
        /// データセットが空でないか判定する。
        /// </summary>
        public bool HasNonEmptyDataset()
        {
            // False when the source dataset is null or reports IsEmpty.
            return ((this.GetDataset() != null) 
                        && (this.GetDataset().IsEmpty == false));
        }
        /// <summary>
        /// 表示列選択。
        /// </summary>
        public void EditFilters()
        {
            // データセットが空なら何もしない。
            if ((this.HasNonEmptyDataset() == false))
            {
                return;
            }
            // 選択済み表示列名のリストを取得。
            List<string> profilingColumnNames = this.columnViewModel.GetViewModel().GetFilterColumnNames();
            // 列選択ダイアログ(フィルタ付き)を表示して、選択内容を取得。
            ColumnChange selectionInfo;
            // The dialog edits profilingColumnNames in place through ref, and its true result is
            // the only case that applies the changes; it also receives the saved dialog placement
            // and the owner window.
            if (ColumnSelectionDialog.SelectColumns(this.GetDataset(), ref profilingColumnNames, out selectionInfo, AppShell.GetSettings().TableMetadataDialogLocationAndSize, global::System.Windows.Window.GetWindow(this)))
            {
                // The edited names become the filters; selectionInfo, when present, also selects a
                // column; the filters are then copied into the AnalysisView.
                this.columnViewModel.GetViewModel().SetFilters(profilingColumnNames);
                if ((selectionInfo != null))
                {
                    this.columnViewModel.GetViewModel().SelectColumn(selectionInfo);
                }
                this.UpdateFilters();
            }
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnDatasetUpdated(object sender, global::Morph.CSContracts.ObjectEventArgs<global::Morph.FSContracts.IDataset> e)
        {
            try
            {
                // currentDataset is set before any call that can throw, so the event below carries
                // the new dataset even if the grid update fails.
                this.SetCurrentDataset(e.Object);
                this.profileGrid.SetDataset(this.GetCurrentDataset());
                this.Redraw();
            }
            catch (global::System.Exception ex)
            {
                // On failure the grid shows a message made of a looked-up prefix and the exception
                // text, instead of the data.
                this.profileGrid.SetMessage((StringLookup.Get(-1811233928) + ex.Message));
                this.profileGrid.ShowMessage();
            }
            // Raised on success and after a handled failure alike.
            this.RaiseDatasetChanged(new ObjectEventArgs<global::Morph.FSContracts.IDataset>(this.GetCurrentDataset()));
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnFiltersChanged(object sender, global::System.EventArgs e)
        {
            // Added, removed and changed filters can alter highlights, so after copying the
            // filters the grid is redrawn.
            this.UpdateFilters();
            this.Redraw();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnFilterAdded(object sender, global::System.EventArgs e)
        {
            this.UpdateFilters();
            this.Redraw();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnFilterRemoved(object sender, global::System.EventArgs e)
        {
            this.UpdateFilters();
            this.Redraw();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnFilterOrderChanged(object sender, global::System.EventArgs e)
        {
            // Order, enabled state and condition changes only copy the filters into the
            // AnalysisView and do not redraw.
            this.UpdateFilters();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnFilterEnabledChanged(object sender, global::System.EventArgs e)
        {
            this.UpdateFilters();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnFilterConditionChanged(object sender, global::System.EventArgs e)
        {
            this.UpdateFilters();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnHighlightChanged(object sender, global::System.EventArgs e)
        {
            // A highlight change leaves the filters as they are and only repaints.
            this.Redraw();
        }
        /// <summary>
        /// 列のハイライトを行う。
        /// </summary>
        private void HighlightSelectedColumns()
        {
            foreach (string name in this.profileGrid.GetSelectedColumnNames())
            {
                // Only columns that are not yet highlighted are added, so a name is never added
                // twice.
                if ((this.columnViewModel.GetViewModel().IsHighlighted(name) == false))
                {
                    this.columnViewModel.GetViewModel().AddHighlight(name);
                }
            }
        }
        /// <summary>
        /// 列のハイライトを解除する。
        /// </summary>
        private void UnhighlightSelectedColumns()
        {
            foreach (string name in this.profileGrid.GetSelectedColumnNames())
            {
                // Only highlighted columns are removed; selected columns without a highlight are
                // skipped.
                if (this.columnViewModel.GetViewModel().IsHighlighted(name))
                {
                    this.columnViewModel.GetViewModel().RemoveHighlight(name);
                }
            }
        }
        /// <summary>
        /// メニューを初期化する。
        /// </summary>
        private void InitializeMenu()
        {
            // Same resource key as in WireGrid; the items are found by name in this menu's logical
            // tree.
            this.contextMenu = ((global::System.Windows.Controls.ContextMenu)(this.FindResource(StringLookup.Get(-1811234021))));
            this.highlightMenuItem = ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(this.contextMenu, StringLookup.Get(-1811231588))));
            this.unhighlightMenuItem = ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(this.contextMenu, StringLookup.Get(-1811231601))));
            this.sortAscendingMenuItem = ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(this.contextMenu, StringLookup.Get(-1811231563))));
            this.sortDescendingMenuItem = ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(this.contextMenu, StringLookup.Get(-1811231578))));
            this.noSortMenuItem = ((global::System.Windows.Controls.MenuItem)(global::System.Windows.LogicalTreeHelper.FindLogicalNode(this.contextMenu, StringLookup.Get(-1811231536))));
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnCopyColumnNamesClick(
            object sender, 
            RoutedEventArgs e)
        {
            ClipboardService.CopyColumnNames(this.profileGrid.GetSelectedColumnNames());
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnCopyColumnsClick(
            object sender, 
            RoutedEventArgs e)
        {
            // The selected indexes are copied to a list before being passed on with the grid's
            // dataset and the owner window.
            ClipboardService.CopyColumns(this.profileGrid.GetDataset(), global::System.Linq.Enumerable.ToList<int>(this.profileGrid.GetSelectedColumnIndexes()), global::System.Windows.Window.GetWindow(this));
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnHighlightClick(
            object sender, 
            RoutedEventArgs e)
        {
            this.HighlightSelectedColumns();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnUnhighlightClick(
            object sender, 
            RoutedEventArgs e)
        {
            this.UnhighlightSelectedColumns();
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnSortAscendingClick(
            object sender, 
            RoutedEventArgs e)
        {
            // ApplySort is async void, so these menu handlers return before the sort finishes.
            this.ApplySort(Morph.CSContracts.SortOrder.Ascending);
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnSortDescendingClick(
            object sender, 
            RoutedEventArgs e)
        {
            this.ApplySort(Morph.CSContracts.SortOrder.Descending);
        }
        /// <summary>
        /// イベントハンドラ。
        /// </summary>
        private void OnClearSortClick(
            object sender, 
            RoutedEventArgs e)
        {
            this.ApplySort(null);
        }
        #endregion 非公開メソッド
        #region 公開プロパティ
        /// <summary>
        /// テーブル。
        /// </summary>
        public global::Morph.FSContracts.Dataset GetDataset()
        {
            return this.dataset;
        }
        public void SetDataset(Morph.FSContracts.Dataset e)
        {
            this.dataset = e;
            // A new ProfileDatasetView is built for each dataset, and a null dataset leaves none.
            this.profileView = ((this.dataset != null) 
                        ? new global::Morph.FSContracts.Profiling.Views.ProfileDatasetView(this.dataset) : null);
            this.profileGrid.SetDataset(this.dataset);
            // The view model receives both the source dataset and its profile view.
            this.columnViewModel.GetViewModel().SetDataset(this.dataset, this.profileView);
        }
        /// <summary>
        /// 分析ビュー。
        /// </summary>
        public global::Morph.CSContracts.Analysis.AnalysisView GetAnalysisView()
        {
            return this.analysisView;
        }
        public void SetAnalysisView(Morph.CSContracts.Analysis.AnalysisView e)
        {
            // null is replaced with a fresh AnalysisView.
            this.analysisView = ((e != null) 
                        ? e : new global::Morph.CSContracts.Analysis.AnalysisView());
            // Loads the view model's filters from the AnalysisView, the opposite direction to
            // UpdateFilters.
            this.columnViewModel.GetViewModel().SetFilters(this.analysisView.Filters);
        }
        /// <summary>
        /// 表示モード。
        /// </summary>
        public ViewMode GetDisplayMode()
        {
            // The display mode itself is held by the ColumnAnalysisView; this control only adjusts
            // its own layout around it.
            return this.columnViewModel.GetDisplayMode();
        }
        public void SetDisplayMode(ViewMode e)
        {
            // The rows are rearranged first, and then the mode is passed to the analysis view.
            this.ApplyDisplayMode(e);
            this.columnViewModel.SetDisplayMode(e);
        }
        private void ApplyDisplayMode(ViewMode e)
        {
            // The detail area and the splitter are shown for any mode other than None.
            Morph.CSContracts.Util.WpfUtil.SetVisibility((e != ViewMode.None), this.DetailBorder, this.RowSplitter);
            if ((e == ViewMode.None))
            {
                // The current height is saved only when the row is not already collapsed to an
                // absolute 0, so calling None twice keeps the earlier height; for example, a saved
                // 1* survives a second call that finds 0.
                if ((this.ProfileRow.Height.IsAbsolute && (this.ProfileRow.Height.Value == 0)) == false)
                {
                    this.savedProfileRowHeight = this.ProfileRow.Height;
                }
                // Collapsing the profile and splitter rows leaves the analysis row with the whole
                // height.
                this.ProfileRow.Height = new global::System.Windows.GridLength(0);
                this.ProfileRow.MinHeight = 0;
                this.SplitterRow.Height = new global::System.Windows.GridLength(0);
            }
            else
            {
                // The minimum of 200 also feeds the profile row cap that the SizeChanged handler
                // in Connect computes.
                this.AnalysisRow.MinHeight = 200;
                this.ProfileRow.Height = this.savedProfileRowHeight;
                this.SplitterRow.Height = global::System.Windows.GridLength.Auto;
            }
        }
        #endregion 公開プロパティ
        #region 公開イベント登録
        /// <summary>
        /// データ設定完了ハンドラを登録する。
        /// </summary>
        public void AddDatasetChangedHandler(Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> value)
        {
            // Lock-free add: the handler is combined with the list that was read, and
            // CompareExchange stores the result only if no other thread changed the field in
            // between; otherwise the loop retries with the newer list.
            Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> efn;
            Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> @as = this.datasetChanged;
            do
            {
                efn = @as;
                global::Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> pbg = ((global::Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset>)(global::System.Delegate.Combine(efn, value)));
                @as = global::System.Threading.Interlocked.CompareExchange(ref this.datasetChanged, pbg, efn);
            }
            while ((object.ReferenceEquals(@as, efn) == false));
        }
        /// <summary>
        /// データ設定完了ハンドラを解除する。
        /// </summary>
        public void RemoveDatasetChangedHandler(Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> value)
        {
            // Same compare-and-swap loop as for adding, using Delegate.Remove; removing a handler
            // that is not in the list leaves the list as it was.
            Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> efn;
            Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> @as = this.datasetChanged;
            do
            {
                efn = @as;
                global::Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> pbg = ((global::Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset>)(global::System.Delegate.Remove(efn, value)));
                @as = global::System.Threading.Interlocked.CompareExchange(ref this.datasetChanged, pbg, efn);
            }
            while ((object.ReferenceEquals(@as, efn) == false));
        }
        /// <summary>
        /// 再表示完了ハンドラを登録する。
        /// </summary>
        public void AddRefreshedHandler(global::System.EventHandler value)
        {
            // Same retry loop, applied to the refreshed list.
            global::System.EventHandler efn;
            global::System.EventHandler @as = this.refreshed;
            do
            {
                efn = @as;
                global::System.EventHandler pbg = ((global::System.EventHandler)(global::System.Delegate.Combine(efn, value)));
                @as = global::System.Threading.Interlocked.CompareExchange(ref this.refreshed, pbg, efn);
            }
            while ((object.ReferenceEquals(@as, efn) == false));
        }
        /// <summary>
        /// 再表示完了ハンドラを解除する。
        /// </summary>
        public void RemoveRefreshedHandler(global::System.EventHandler value)
        {
            // Removes from the refreshed list with the same retry loop.
            global::System.EventHandler efn;
            global::System.EventHandler @as = this.refreshed;
            do
            {
                efn = @as;
                global::System.EventHandler pbg = ((global::System.EventHandler)(global::System.Delegate.Remove(efn, value)));
                @as = global::System.Threading.Interlocked.CompareExchange(ref this.refreshed, pbg, efn);
            }
            while ((object.ReferenceEquals(@as, efn) == false));
        }
        /// <summary>
        /// 列変更ハンドラを登録する。
        /// </summary>
        public void AddColumnsChangedHandler(global::System.EventHandler value)
        {
            // Same retry loop, applied to the columnsChanged list.
            global::System.EventHandler efn;
            global::System.EventHandler @as = this.columnsChanged;
            do
            {
                efn = @as;
                global::System.EventHandler pbg = ((global::System.EventHandler)(global::System.Delegate.Combine(efn, value)));
                @as = global::System.Threading.Interlocked.CompareExchange(ref this.columnsChanged, pbg, efn);
            }
            while ((object.ReferenceEquals(@as, efn) == false));
        }
        /// <summary>
        /// 列変更ハンドラを解除する。
        /// </summary>
        public void RemoveColumnsChangedHandler(global::System.EventHandler value)
        {
            // Removes from the columnsChanged list with the same retry loop.
            global::System.EventHandler efn;
            global::System.EventHandler @as = this.columnsChanged;
            do
            {
                efn = @as;
                global::System.EventHandler pbg = ((global::System.EventHandler)(global::System.Delegate.Remove(efn, value)));
                @as = global::System.Threading.Interlocked.CompareExchange(ref this.columnsChanged, pbg, efn);
            }
            while ((object.ReferenceEquals(@as, efn) == false));
        }
        #endregion 公開イベント登録
        #region 保護メソッド
        /// <summary>
        /// データ設定完了時の処理を行う。
        /// </summary>
        protected void RaiseDatasetChanged(Morph.CSContracts.ObjectEventArgs<Morph.FSContracts.IDataset> e)
        {
            // The list is copied to a local first, so a removal on another thread between the null
            // check and Invoke cannot turn it into null.
            global::Morph.CSContracts.ObjectEventHandler<global::Morph.FSContracts.IDataset> tne = this.datasetChanged;
            if ((tne != null))
            {
                tne.Invoke(this, e);
            }
        }
        /// <summary>
        /// 再表示完了時の処理を行う。
        /// </summary>
        protected void RaiseRefreshed(global::System.EventArgs e)
        {
            global::System.EventHandler tne = this.refreshed;
            if ((tne != null))
            {
                tne.Invoke(this, e);
            }
        }
        /// <summary>
        /// Parameterless form, passed to the grid as its refresh callback.
        /// </summary>
        protected void RaiseRefreshed()
        {
            this.RaiseRefreshed(global::System.EventArgs.Empty);
        }
        /// <summary>
        /// 列変更時の処理を行う。
        /// </summary>
        protected void RaiseColumnsChanged(global::System.EventArgs e)
        {
            global::System.EventHandler tne = this.columnsChanged;
            if ((tne != null))
            {
                tne.Invoke(this, e);
            }
        }
        #endregion 保護メソッド
        #region 実装済みインターフェース
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }
            this.contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri(StringLookup.Get(-1811231550), global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// ハンドラ用のデリゲートを生成する。
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate CreateHandlerDelegate(Type delegateType, string handler)
        {
        // Binds the instance method named by handler on this control to the requested delegate
        // type.
        return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void global::System.Windows.Markup.IComponentConnector.Connect(
            int connectionId, 
            object target)
        {
            // Called by the XAML loader once for each connection id, either to attach an event
            // handler or to store a named element.
            switch (connectionId)
            {
            case 1:
            ((ProfileDatasetPage)(target)).SizeChanged += new global::System.Windows.SizeChangedEventHandler((object sender, global::System.Windows.SizeChangedEventArgs e) =>
                    {
                        // The cap is the root height minus the splitter and the analysis minimum,
                        // never below 0; for example, 600 - 5 - 200 gives 395.
                        double maxHeight = global::System.Math.Max(0d, this.RootBorder.ActualHeight - this.SplitterRow.ActualHeight - this.AnalysisRow.MinHeight);
                            this.ProfileRow.MaxHeight = maxHeight;
                            // When the new height cannot hold the profile row, the splitter and
                            // the analysis minimum (e.g. 400 < 300 + 5 + 200), the profile row is
                            // set to the computed cap.
                            if ((e.NewSize.Height < ((this.ProfileRow.ActualHeight + this.SplitterRow.ActualHeight) 
                                        + this.AnalysisRow.MinHeight)))
                            {
                                this.ProfileRow.Height = new global::System.Windows.GridLength(maxHeight);
                            }
                    });
            return;
            case 2:
                ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler((object ds, RoutedEventArgs ev) =>
                {
                    // With no current column the items keep whatever visibility and checks they
                    // had from the last opening.
                    if ((string.IsNullOrEmpty(this.profileGrid.GetCurrentColumnName()) == false))
                    {
                        // Exactly one of Highlight and Unhighlight is visible, depending on
                        // whether the current column is already highlighted.
                        bool rs = this.columnViewModel.GetViewModel().IsHighlighted(this.profileGrid.GetCurrentColumnName());
                        Morph.CSContracts.Util.WpfUtil.SetVisibility((rs == false), this.highlightMenuItem);
                        Morph.CSContracts.Util.WpfUtil.SetVisibility(rs, this.unhighlightMenuItem);
                        if (((this.GetAnalysisView() != null) 
                                    && (CollectionUtil.IsListNullOrEmpty(((global::System.Collections.IList)(this.GetAnalysisView().SortDescriptions))) == false)))
                        {
                            // The checks compare against the first sort description only; with a
                            // sort on column A ascending and the menu opened on column B,
                            // Ascending and Descending are unchecked and No sort is checked.
                            this.sortAscendingMenuItem.IsChecked = ((this.profileGrid.GetCurrentColumnName() == this.GetAnalysisView().SortDescriptions[0].SortColumn) 
                                        && (this.GetAnalysisView().SortDescriptions[0].SortOrder == Morph.CSContracts.SortOrder.Ascending));
                            this.sortDescendingMenuItem.IsChecked = ((this.profileGrid.GetCurrentColumnName() == this.GetAnalysisView().SortDescriptions[0].SortColumn) 
                                        && (this.GetAnalysisView().SortDescriptions[0].SortOrder == Morph.CSContracts.SortOrder.Descending));
                            this.noSortMenuItem.IsChecked = (this.profileGrid.GetCurrentColumnName() != this.GetAnalysisView().SortDescriptions[0].SortColumn);
                        }
                        else
                        {
                            // Without any sort description, only No sort is checked.
                            this.sortAscendingMenuItem.IsChecked = false;
                            this.sortDescendingMenuItem.IsChecked = false;
                            this.noSortMenuItem.IsChecked = true;
                        }
                    }
                });
                return;
            case 3:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCopyColumnNamesClick);
                return;
            case 4:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnCopyColumnsClick);
                return;
            case 5:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnHighlightClick);
                return;
            case 6:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnUnhighlightClick);
                return;
            case 7:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSortAscendingClick);
                return;
            case 8:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnSortDescendingClick);
                return;
            case 9:
                ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnClearSortClick);
                return;
            case 10:
                // The cases from here on store the named elements that the constructor and the
                // event handlers use.
                this.RootBorder = ((System.Windows.Controls.Border)(target));
                return;
            case 11:
                this.ProfileRow = ((System.Windows.Controls.RowDefinition)(target));
                return;
            case 12:
                this.SplitterRow = ((System.Windows.Controls.RowDefinition)(target));
                return;
            case 13:
                this.AnalysisRow = ((System.Windows.Controls.RowDefinition)(target));
                return;
            case 14:
                this.DetailBorder = ((System.Windows.Controls.Border)(target));
                return;
            case 15:
                this.columnViewModel = ((ColumnAnalysisView)(target));
                return;
            case 16:
                this.RowSplitter = ((System.Windows.Controls.GridSplitter)(target));
                return;
            case 17:
                this.filterPanel = ((FilterPanel)(target));
                return;
            case 18:
                this.profileGrid = ((ColumnsGrid)(target));
                return;
            }
            // Only a connection id outside 1 to 18 gets here, and it sets contentLoaded.
            this.contentLoaded = true;
        }
        #endregion 実装済みインターフェース
        #region 補助メソッド
        /// <summary>
        /// Passed to the view model as a Func, so it is checked each time it is called.
        /// </summary>
        private bool CanEditFilters()
        {
            return this.HasNonEmptyDataset();
        }
        internal static void ResetBusyState()
        {
            // Static so that every exit path of ApplySort can clear the wait cursor and close the
            // busy indicator the same way.
            global::System.Windows.Input.Mouse.OverrideCursor = null;
            BusyIndicator.Close();
        }
        #endregion
    }
}
