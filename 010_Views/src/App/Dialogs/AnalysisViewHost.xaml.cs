/*
 * Runs a toolbar panel for an analysis view. It forwards button clicks to an AnalysisPresenter and
 * copies the presenter's state into each control's enabled, visible and checked state.
 * SetPresenter moves the event subscriptions from the old presenter to the new one. State changes
 * then rerun UpdateControls, dataset changes refill the dataset menu, and view-item changes resync
 * the layout toggles. The table and chart toggles together encode four layout modes: both checked
 * is Split, table only is TableOnly, chart only is ChartOnly, and neither is Collapsed.
 * UpdateControls and several handlers use the presenter without a null check, so it has to be set
 * before the panel loads.
 */
namespace App.Dialogs
{
    #region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

#endregion

    #region AnalysisViewPanel

    /// <summary>
    /// Interaction logic for AnalysisViewPanel.
    /// </summary>
    internal sealed partial class AnalysisViewPanel : StackPanel
    {
        #region Private Fields

        /// <summary>
        /// Replaced only through SetPresenter, which keeps the event subscriptions in step with it.
        /// </summary>
        private AnalysisPresenter _presenter;

        #endregion

        #region Constructors

        public AnalysisViewPanel()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Controls are updated first. Then the view state held by the presenter is pushed into the
        /// ViewState control, which is the reverse of OnViewStateChanged.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();

            if (GetPresenter() != null)
            {
                ViewState.SetState(GetPresenter().GetViewState());
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void OnDatasetsChanged(object sender, EventArgs e)
        {
            GetPresenter()?.FillDatasetMenu(DatasetMenu.Menu.Items);
        }

        private void OnViewItemChanged(object sender, ObjectEventArgs<ViewItem> e)
        {
            SyncViewToggles();
        }

        private void OnCopy(object sender, RoutedEventArgs e)
        {
            GetPresenter()?.Copy();
        }

        private void OnExport(object sender, RoutedEventArgs e)
        {
            GetPresenter()?.Export();
        }

        private void OnRecompute(object sender, RoutedEventArgs e)
        {
            GetPresenter()?.Recompute();
        }

        private void OnHide(object sender, RoutedEventArgs e)
        {
            GetPresenter()?.Hide();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            GetPresenter()?.Cancel();
        }

        /// <summary>
        /// Copies the ViewState control's current state back into the presenter.
        /// </summary>
        private void OnViewStateChanged(object sender, EventArgs e)
        {
            if (GetPresenter() != null)
            {
                GetPresenter().SetViewState(ViewState.GetState());
            }
        }

        /// <summary>
        /// While the presenter is calculating, printing or saving, the action controls are disabled
        /// and HideButton is hidden. InfoButton is not in that list, so it keeps whatever enabled
        /// state it had. Otherwise each control is enabled by its own presenter query, HideButton
        /// is shown and ShowDataButton is hidden.
        /// </summary>
        private void UpdateControls()
        {
            if ((GetPresenter().IsCalculating()) || (GetPresenter().IsPrinting()) || (GetPresenter().IsSaving()))
            {
                WpfUtil.EnableControls(false, new UIElement[] { OpenButton, CopyButton, RefreshButton, ExportButton, TableViewToggle, ChartViewToggle, ReportButton, TableButton, EditDatasetButton, FilterButton, SortButton, DatasetMenu });
                WpfUtil.SetVisibility(false, new UIElement[] { HideButton });
                // ShowDataButton is visible during calculating or printing, but hidden while
                // saving.
                WpfUtil.SetVisibility(!GetPresenter().IsSaving(), new UIElement[] { ShowDataButton });
            }
            else
            {
                WpfUtil.EnableControls(GetPresenter().CanSwitchLayoutMode(), new UIElement[] { OpenButton, CopyButton, RefreshButton, ExportButton, TableViewToggle, ChartViewToggle });
                WpfUtil.EnableControls(GetPresenter().CanShowInfo(), new UIElement[] { InfoButton });
                WpfUtil.EnableControls(GetPresenter().CanShowReport(), new UIElement[] { ReportButton });
                WpfUtil.EnableControls(GetPresenter().CanShowTable(), new UIElement[] { TableButton });
                // Filter and sort are enabled only when the presenter reports a filter or a sort
                // column.
                WpfUtil.EnableControls(GetPresenter().GetFilter() != null, new UIElement[] { FilterButton });
                WpfUtil.EnableControls(GetPresenter().GetSortColumn() != null, new UIElement[] { SortButton });
                WpfUtil.EnableControls(GetPresenter().CanEditDataset, new UIElement[] { EditDatasetButton });
                WpfUtil.EnableControls(GetPresenter().CanHide(), new UIElement[] { HideButton });
                WpfUtil.EnableControls(GetPresenter().CanSelectDataset(), new UIElement[] { DatasetMenu });
                WpfUtil.SetVisibility(true, new UIElement[] { HideButton });
                WpfUtil.SetVisibility(false, new UIElement[] { ShowDataButton });
            }

            // Runs in both branches, so the toggles always match the presenter's layout mode after
            // an update.
            SyncViewToggles();
        }

        public void Refresh()
        {
            GetPresenter()?.FillDatasetMenu(DatasetMenu.Menu.Items);
            UpdateControls();
        }

        public AnalysisPresenter GetPresenter()
        {
            return _presenter;
        }

        /// <summary>
        /// The handlers are detached from the old presenter before the field changes, so events
        /// from a replaced presenter no longer reach this panel. Passing null only detaches.
        /// </summary>
        public void SetPresenter(AnalysisPresenter value)
        {
            if (_presenter != null)
            {
                _presenter.StateChanged -= new EventHandler(OnStateChanged);
                _presenter.RemoveDatasetsChanged(new EventHandler(OnDatasetsChanged));
                _presenter.RemoveViewItemChanged(new ObjectEventHandler<ViewItem>(OnViewItemChanged));
            }

            _presenter = value;
            if (_presenter != null)
            {
                _presenter.StateChanged += new EventHandler(OnStateChanged);
                _presenter.AddDatasetsChanged(new EventHandler(OnDatasetsChanged));
                _presenter.AddViewItemChanged(new ObjectEventHandler<ViewItem>(OnViewItemChanged));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Reads the chart toggle to choose the mode: chart checked gives Split, unchecked gives
        /// TableOnly. The analysis view is regenerated only in Split, because TableOnly shows no
        /// chart.
        /// </summary>
        private async void OnTableViewChecked(object sender, RoutedEventArgs e)
        {
            GetPresenter().SetLayoutMode(ChartViewToggle.IsChecked.Value ? AnalysisViewLayoutMode.Split : AnalysisViewLayoutMode.TableOnly);

            if (GetPresenter().GetLayoutMode() == AnalysisViewLayoutMode.Split)
            {
                await GetPresenter().GetTable().GetAnalysisView().RegenerateAsync();
            }
        }

        /// <summary>
        /// With the table toggle off, the chart toggle decides between ChartOnly and Collapsed.
        /// </summary>
        private void OnTableViewUnchecked(object sender, RoutedEventArgs e)
        {
            GetPresenter().SetLayoutMode(ChartViewToggle.IsChecked.Value ? AnalysisViewLayoutMode.ChartOnly : AnalysisViewLayoutMode.Collapsed);
        }

        /// <summary>
        /// Both possible results, Split and ChartOnly, show the chart, so regeneration always
        /// follows.
        /// </summary>
        private async void OnChartViewChecked(object sender, RoutedEventArgs e)
        {
            GetPresenter().SetLayoutMode(TableViewToggle.IsChecked.Value ? AnalysisViewLayoutMode.Split : AnalysisViewLayoutMode.ChartOnly);

            await GetPresenter().GetTable().GetAnalysisView().RegenerateAsync();
        }

        /// <summary>
        /// With the chart toggle off, the table toggle decides between TableOnly and Collapsed.
        /// </summary>
        private void OnChartViewUnchecked(object sender, RoutedEventArgs e)
        {
            GetPresenter().SetLayoutMode(TableViewToggle.IsChecked.Value ? AnalysisViewLayoutMode.TableOnly : AnalysisViewLayoutMode.Collapsed);
        }

        /// <summary>
        /// The four handlers are detached while IsChecked is set, so these programmatic changes do
        /// not raise Checked or Unchecked. Otherwise they would call SetLayoutMode again and could
        /// start a regeneration. For example, Split checks both toggles, while Collapsed clears
        /// both.
        /// </summary>
        public void SyncViewToggles()
        {
            TableViewToggle.Checked -= new RoutedEventHandler(OnTableViewChecked);
            TableViewToggle.Unchecked -= new RoutedEventHandler(OnTableViewUnchecked);
            ChartViewToggle.Checked -= new RoutedEventHandler(OnChartViewChecked);
            ChartViewToggle.Unchecked -= new RoutedEventHandler(OnChartViewUnchecked);

            TableViewToggle.IsChecked = new bool?(HelperUtil.IsOneOf(GetPresenter().GetLayoutMode(), new object[] { AnalysisViewLayoutMode.Split, AnalysisViewLayoutMode.TableOnly }));
            ChartViewToggle.IsChecked = new bool?(HelperUtil.IsOneOf(GetPresenter().GetLayoutMode(), new object[] { AnalysisViewLayoutMode.Split, AnalysisViewLayoutMode.ChartOnly }));

            TableViewToggle.Checked += new RoutedEventHandler(OnTableViewChecked);
            TableViewToggle.Unchecked += new RoutedEventHandler(OnTableViewUnchecked);
            ChartViewToggle.Checked += new RoutedEventHandler(OnChartViewChecked);
            ChartViewToggle.Unchecked += new RoutedEventHandler(OnChartViewUnchecked);
        }

        private void OnShowOptions(object sender, RoutedEventArgs e)
        {
            GetPresenter().ShowOptions();
        }

        private void OnShowTable(object sender, RoutedEventArgs e)
        {
            GetPresenter().ShowTable();
        }

        private void OnShowInfo(object sender, RoutedEventArgs e)
        {
            GetPresenter().ShowInfo();
        }

        private void OnShowReport(object sender, RoutedEventArgs e)
        {
            GetPresenter().ShowReport();
        }

        private void OnSort(object sender, RoutedEventArgs e)
        {
            GetPresenter().Sort();
        }

        private void OnShowMsgLog(object sender, RoutedEventArgs e)
        {
            // The message log is reached through the presenter's work area, not through this
            // panel.
            GetPresenter().GetWorkArea().GetMessageLog().Show();
        }

        private void OnEditDataset(object sender, RoutedEventArgs e)
        {
            GetPresenter().EditDataset();
        }

        #endregion
    }
    #endregion
}
