/*
 * Edits the thresholds facet of a dataset column, passing most state and status questions to a
 * view model and keeping an action bar status line up to date. LoadFacetViewAsync prepares the
 * facet view and view model; view updates, refreshes and column changes then keep the view model
 * and action bar current. An edit button swaps the summary grid for a thresholds editor, and
 * leaving that editor with the mouse saves any changed mode or values to the facet view and raises
 * change events. Chart host buttons mostly forward as facet events.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Localization;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class ThresholdsFacetEditor : FacetEditorBase
    {
        public ThresholdsFacetEditor()
        {
            InitializeComponent();
        }

        public ThresholdsFacetView GetThresholdsView()
        {
            return (ThresholdsFacetView)GetFacetView();
        }

        public override async Task LoadFacetViewAsync(string               columnName,
                                                      int                  columnIndex,
                                                      MetaColumn           column,
                                                      FacetViewBase        facetView,
                                                      FacetPresentationInfo presentationInfo,
                                                      DatasetFacetService  facetService)
        {
            // The base call runs first so GetFacetService returns the service passed in.
            await base.LoadFacetViewAsync(columnName, columnIndex, column, facetView, presentationInfo, facetService);

            if (facetView == null)
            {
                // Without a supplied view, a thresholds view is created for the column index, with
                // no way to cancel it.
                SetFacetView(await GetFacetService().CreateThresholdsFacetViewAsync(columnIndex, CancellationToken.None));
            }

            // The view model is loaded from the view first, then presentation info is applied and
            // the status bar updated.
            viewModel.Load(GetThresholdsView(), column);
            SetPresentationInfo(presentationInfo);
            UpdateActionBar();
        }

        public override void RefreshState()
        {
            viewModel.Refresh();
            UpdateActionBar();
        }

        public override void ReleaseFacet()
        {
            base.ReleaseFacet();
            viewModel.Release();
        }

        public override void OnFacetViewUpdated()
        {
            // Updates can arrive off the UI thread, so the view model refresh and status update
            // are queued onto the dispatcher and run later.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                viewModel.Update();
                UpdateActionBar();
            }));
        }

        public override bool HasFirstInput()
        {
            return viewModel.HasFirstInput();
        }

        public override bool HasErrorMessage()
        {
            return viewModel.HasErrorMessage();
        }

        public override bool IsWarningMode()
        {
            return viewModel.IsWarningMode();
        }

        public override string GetStatusText()
        {
            // If the view model gives no text, a fixed resource string is returned.
            string text = viewModel.GetStatusText(ResourceStrings.Get(-1197498003));
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return ResourceStrings.Get(-1197498037);
        }

        private void UpdateActionBar()
        {
            // The status is left untouched while there is no view, or the view is invalid or still
            // updating.
            if (GetFacetView() != null && !GetFacetView().IsInvalid && !GetFacetView().IsUpdating)
            {
                if (HasErrorMessage())
                {
                    // An error message takes the place of the count text.
                    actionBar.SetStatus(HasErrorMessage(), IsWarningMode(), viewModel.GetStatusText(ResourceStrings.Get(-1197498056)), null);
                    return;
                }

                // The count shown is one less than the view's Length, clamped at zero: Length 4
                // shows 3, Length 0 shows 0.
                int count = GetThresholdsView().Length - 1;
                if (count < 0)
                {
                    count = 0;
                }

                string text = string.Format(Localizer.Localize(ResourceStrings.Get(-1197491846)), count.ToString());
                actionBar.SetStatus(HasErrorMessage(), IsWarningMode(), text, null);
            }
        }

        public override MetaColumn GetColumn()
        {
            return base.GetColumn();
        }

        public override void SetColumn(MetaColumn column)
        {
            base.SetColumn(column);
            // The view model receives the same column so its state follows the base class.
            viewModel.SetColumn(column);
        }

        private void EditButton_Click(object          sender,
                                      RoutedEventArgs e)
        {
            // Hide the friendly bar and show the editing panel.
            WpfUtil.SetVisibility(false, rootGrid);
            WpfUtil.SetVisibility(true, thresholdsEditor);

            // Set editing values
            var original = GetThresholdsView().GetThresholds();
            // The editor starts from the view's current values and mode.
            thresholdsEditor.SetThresholdBars(new DecimalCollection(original.Item2));
            thresholdsEditor.SetMode(original.Item1);
        }

        private void EditingPanel_OnMouseLeave(object   sender,
                                               EventArgs e)
        {
            // Restore the friendly bar and collapse editing panel
            WpfUtil.SetVisibility(true, rootGrid);
            WpfUtil.SetVisibility(false, thresholdsEditor);

            var original = GetThresholdsView().GetThresholds();
            var newvalues = thresholdsEditor.GetThresholdBars().ToArray();

            // b1 is true when the values are unchanged, and b2 is true when the mode changed.
            var b1 = original.Item2.SequenceEqual(newvalues);
            var b2 = original.Item1 != thresholdsEditor.GetMode();

            // Check if there were any changes
            if (!b1 || b2)
            {
                // Both change events are raised before SetThresholds stores the new values.
                RaiseFacetPresentationInfoChangedEvent(EventArgs.Empty);
                RaiseFacetContentChangedEvent(EventArgs.Empty);

                // Save values
                var newValues = newvalues.ToList();
                // Values are saved together with the editor's mode, so a mode-only change is
                // stored too.
                GetThresholdsView().SetThresholds(thresholdsEditor.GetMode(), newValues);

                // Refresh the facet
                RefreshState();
            }
        }

        private void ChartHost_RefreshClicked(object   sender,
                                              EventArgs e)
        {
            // A refresh click only recomputes the status line.
            UpdateActionBar();
        }

        private void ChartHost_HelpClicked(object   sender,
                                           EventArgs e)
        {
            // The help click is passed on as the reset facet event.
            RaiseResetFacetButtonClickedEvent(e);
        }

        private void ChartHost_ClearClicked(object   sender,
                                            EventArgs e)
        {
            RaiseClearFacetButtonClickedEvent(e);
            // After clearing, a presentation change is also raised.
            RaiseFacetPresentationInfoChangedEvent(e);
        }

        private void ChartHost_MinMaxClicked(object   sender,
                                             EventArgs e)
        {
            RaiseMinMaxClickedEvent(e);
        }

        private void ChartHost_RandomClicked(object   sender,
                                             EventArgs e)
        {
            RaiseRandomClickedEvent(e);
        }

        private void ChartHost_ContentChanged(object   sender,
                                              EventArgs e)
        {
            // The chart host's own content change is passed on with empty event arguments.
            RaiseFacetContentChangedEvent(EventArgs.Empty);
        }

        public override FacetPresentationInfo GetPresentationInfo()
        {
            return viewModel.GetPresentationInfo();
        }

        public override void SetPresentationInfo(FacetPresentationInfo presentationInfo)
        {
            viewModel.SetPresentationInfo(presentationInfo);
        }

        public override bool IsPresentationReady()
        {
            return viewModel.IsPresentationReady();
        }

        public override void ResetPresentation()
        {
            viewModel.ResetPresentation();
        }
    }
}
