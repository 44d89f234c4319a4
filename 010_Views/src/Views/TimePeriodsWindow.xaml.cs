/*
 * Edits a time-period facet on a dataset column. BindAsync binds the base control and, when no
 * facet view is supplied, creates one through the dataset service. It then sets the mode selector,
 * binds the ViewModel grid to the view and column, applies presentation info and refreshes the
 * status tooltip. Mode and search changes disable the grid and status area while the view updates,
 * re-enable them, and then call Apply to refresh the grid. Events raised by child controls are
 * re-raised as this control's own events.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Localization;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for TimePeriodsWindow.xaml
    /// </summary>
    internal sealed partial class TimePeriodsFacetEditor : FacetColumnControl
    {
        public TimePeriodsFacetEditor()
        {
            InitializeComponent();
        }

        public new TimePeriodsFacetView GetFacetView()
        {
            return (TimePeriodsFacetView)base.GetFacetView();
        }

        public override async Task BindAsync(string title,
            int collectionIndex, MetaColumn dataset, FacetViewBase? facetView,
            FacetPresentationInfo filterInfo, DatasetFacetService owner)
        {
            await base.BindAsync(title, collectionIndex,
                dataset, facetView, filterInfo, owner).ConfigureAwait(true);
            if (facetView is null)
            {
                // UpdateView enables controls only while a facet view is present, so here they
                // stay disabled during the awaited creation.
                this.UpdateView();
                // ConfigureAwait(true) resumes on the captured context, which the following calls
                // rely on because they touch WPF controls.
                var tpv = await this.GetDatasetService().CreateTimePeriodsFacetViewAsync(
                    collectionIndex, CancellationToken.None).ConfigureAwait(true);
                this.SetFacetView(tpv);
            }

            // This call runs on both paths, so the controls are re-enabled once a view exists.
            this.UpdateView();
            // GetFacetView casts to TimePeriodsFacetView, so a supplied view of another type
            // throws here.
            this.SetSelectedMode(this.GetFacetView().Mode);
            this.ViewModel.Bind(this.GetFacetView(), dataset);
            this.SetDefaultPresentationInfo(filterInfo);
            this.EnsureProperOkTooltip();
        }

        public override void Apply()
        {
            this.ViewModel.RefreshGrid();
            this.EnsureProperOkTooltip();
        }

        public override void OnActivated()
        {
            base.OnActivated();
            this.ViewModel.ClearGrid();
        }

        public override void Refresh()
        {
            // BeginInvoke queues RefreshNow on the control's dispatcher and returns at once, so
            // the refresh runs later on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(this.RefreshNow));
        }

        public override bool CanApply()
        {
            // CanApply, IsFiltered and HasSelection each forward to a differently named ViewModel
            // query, and callers get exactly that query's answer.
            return this.ViewModel.IsFiltered();
        }

        public override bool IsFiltered()
        {
            return this.ViewModel.HasAppliedSelection();
        }

        public override bool HasSelection()
        {
            return this.ViewModel.HasChanges();
        }

        public TimePeriodsMode GetSelectedMode()
        {
            return this.ModeSelector.SelectedEnumValue<TimePeriodsMode>();
        }

        /// <summary>
        /// Set the currently selected Time Periods Mode.
        /// </summary>
        public void SetSelectedMode(TimePeriodsMode mode)
        {
            this.ModeSelector.Initialize(mode);
        }

        /// <inheritdoc />
        public override string GetTitle()
        {
            // Uses the ViewModel's selection summary as the title. When that is null or empty, a
            // fixed English sentence is returned instead.
            var specialProperties = this.ViewModel.FormatSelectionSummary(
                ResourceStrings.ResolveString(548506833));
            if (!String.IsNullOrEmpty(specialProperties))
            {
                return specialProperties;
            }
            return "Time Periods are used to manipulate time periods.";
        }

        /// <summary>
        /// Ensure that the success/failure tooltip is consistent
        /// with the requirements for the current column/values.
        /// </summary>
        private void EnsureProperOkTooltip()
        {
            // Runs only when a facet view exists and is neither invalid nor updating. Otherwise
            // the status message already shown stays unchanged.
            if (base.GetFacetView() is not null &&
                !base.GetFacetView().IsInvalid && 
                !base.GetFacetView().IsUpdating)
            {
                if (this.IsFiltered())
                {
                    this.StatusPresenter.ShowMessage(
                        this.IsFiltered(), this.HasSelection(),
                        this.ViewModel.FormatSelectionSummary(ResourceStrings.ResolveString(548506852)),
                        null);
                }
                else
                {
                    // Shows one less than the view's Length, floored at zero: a Length of 5 shows
                    // 4, and a Length of 0 gives -1, which becomes 0.
                    var maxVisibleCount = this.GetFacetView().Length - 1;
                    if (maxVisibleCount < 0)
                    {
                        maxVisibleCount = 0;
                    }

                    var bottomTooltip = String.Format(
                        Localizer.Localize("Current display (and therefore number of derived variable(s))\n is limited to {0} members."),
                        maxVisibleCount.ToString());

                    this.StatusPresenter.ShowMessage(
                        this.IsFiltered(), this.HasSelection(),
                        bottomTooltip,
                        null);
                }
            }
        }
        /// <summary>
        /// Enable the controls only while a facet view is present.
        /// </summary>
        private void UpdateView()
        {
            // The enabled state covers the mode selector, the search box and the ViewModel grid
            // together.
            WpfUtil.EnableControls(base.GetFacetView() is not null,
                this.ModeSelector, this.SearchBox, this.ViewModel);
        }

        public override MetaColumn? GetMetaColumn() => base.GetMetaColumn();

        public override void SetMetaColumn(MetaColumn? column)
        {
            base.SetMetaColumn(column);
            this.ViewModel.SetMetaColumn(column);
        }
        
        private async void cob_FunctionMode_SelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            // The grid and status area stay disabled while the mode is changed, and
            // MaxValuesChanged is raised before the change.
            WpfUtil.EnableControls(false, this.ViewModel,
                this.StatusPresenter);
            this.OnMaxValuesChanged(EventArgs.Empty);
            // The null-conditional call skips the mode change when no facet view is bound, but
            // re-enabling, Apply and Collapsed still run.
            this.GetFacetView()?.SetMode(
                this.ModeSelector.SelectedEnumValue<TimePeriodsMode>());
            
            WpfUtil.EnableControls(true, this.ViewModel,
                this.StatusPresenter);

            this.Apply();
            this.OnCollapsed(EventArgs.Empty);
        }

        private async void SearchBox_TextChanged(
            object sender, TextChangedEventArgs e)
        {
            WpfUtil.EnableControls(false, this.ViewModel,
                this.StatusPresenter);
            // The bound facet view is a TimePeriodsFacetView, which derives from the vocabulary
            // view that sets the search string.
            await this.GetFacetView().SetSearchString(
                this.SearchBox.Text, CancellationToken.None);

            WpfUtil.EnableControls(true, this.ViewModel,
                this.StatusPresenter);

            this.Apply();
        }

        private void OnChildValueChanged(object sender, EventArgs e)
        {
            this.OnValueChanged(e);
        }

        private void OnChildSelectionChanged(object sender, EventArgs e)
        {
            this.OnSelectionChanged(e);
        }

        private void OnChildExpanded(object sender, EventArgs e)
        {
            this.OnExpanded(e);
        }

        private void OnChildSaved(object sender, EventArgs e)
        {
            // A save by the child is reported as Saved followed by Collapsed.
            this.OnSaved(e);
            this.OnCollapsed(e);
        }

        private void OnChildContentChanged(object sender, EventArgs e)
        {
            // Content changes only refresh the tooltip and raise no event of their own.
            this.EnsureProperOkTooltip();
        }

        private void OnChildValueCommitted(object sender, EventArgs e)
        {
            this.OnValueChanged(e);
        }

        private void OnChildSelectionCommitted(object sender, EventArgs e)
        {
            this.OnSelectionChanged(e);
        }

        private void OnChildMaxValuesChanged(object sender, EventArgs e)
        {
            // The child's event arguments are dropped and EventArgs.Empty is passed on.
            this.OnMaxValuesChanged(EventArgs.Empty);
        }

        public override FacetPresentationInfo GetDefaultPresentationInfo()
        {
            return this.ViewModel.GetPresentationInfo();
        }

        public override void SetDefaultPresentationInfo(FacetPresentationInfo filterInfo)
        {
            this.ViewModel.ApplyPresentationInfo(filterInfo);
        }

        public override bool IsEnabled()
        {
            return this.ViewModel.HasSelection();
        }

        public override void CopySelectedCells()
        {
            this.ViewModel.ShowSelectedCells();
        }

        private void RefreshNow()
        {
            // Called through the dispatcher from Refresh, so both the grid refresh and the tooltip
            // update run on the UI thread.
            this.ViewModel.Refresh();
            this.EnsureProperOkTooltip();
        }
    }
}
