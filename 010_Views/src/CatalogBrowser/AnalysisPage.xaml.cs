/*
 * Drives an app bar page from a bound AnalysisModel. BindData subscribes to the model's events,
 * RefreshUIState enables, shows and hides toolbar controls from the model's busy flags and
 * capability flags, and button clicks are forwarded to model methods. Two toggle buttons together
 * encode the four view layout modes. Their handlers push a new mode to the model, and
 * RefreshLayoutUI pushes the model's mode back to the toggles without re-triggering those
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Utilities = Morph.Wpf.Common.Utils.WpfUtil;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts;

using Morph.Wpf.Common;

using Path = System.IO.Path;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Thread = System.Threading.Thread;
using System.Threading;
using Morph.CSContracts.Util;

namespace CatalogBrowser
{
    internal sealed partial class AnalysisPage : AppBarBase
    {

        /// <summary>
        /// The bound model. It is null until BindData is called, and every handler below reads it
        /// through the AnalysisModel property.
        /// </summary>
        private AnalysisModel _AnalysisModel;
      
        public AnalysisModel AnalysisModel => _AnalysisModel;

        /// <summary>
        /// Detaches the three handlers from any previous model before attaching them to the new
        /// one, so a replaced model no longer drives this page; passing null just unbinds.
        /// </summary>
        public void BindData(AnalysisModel model)
        {

            if (_AnalysisModel != null)
            {

                _AnalysisModel.StateChanged -= this.OnAnalysisModelStateChanged;
                _AnalysisModel.FilterRowsRequested -= this.OnFilterRowsRequested;
                _AnalysisModel.ViewLayoutChanged -= this.OnViewLayoutChanged;

            }

            _AnalysisModel = model;

            if (_AnalysisModel != null)
            {

                _AnalysisModel.StateChanged += this.OnAnalysisModelStateChanged;
                _AnalysisModel.FilterRowsRequested += this.OnFilterRowsRequested;
                _AnalysisModel.ViewLayoutChanged += this.OnViewLayoutChanged;

            }

        }

        /// <summary>
        /// Hands the current filter list items to the model, then re-evaluates control states and
        /// layout toggles from the model.
        /// </summary>
        public void RefreshFilterData()
        {
            _AnalysisModel?.PassFilterRows(FilterOutputPanel.ListBox.Items);
            RefreshUIState();
        }

        /// <summary>
        /// On load the controls reflect the model's state and the view selector shows the model's
        /// selected view; OnSelectedViewChanged writes later selector changes back.
        /// </summary>
        private void OnAppBarLoaded(object sender, RoutedEventArgs e)
        {
            RefreshUIState();

            if (AnalysisModel != null)
            {
                ViewSelector.SelectedView = AnalysisModel.SelectedView;
            }
        }

        private void OnAnalysisModelStateChanged(object sender, EventArgs e) => RefreshUIState();

        /// <summary>
        /// Answers the model's request with the items currently in the filter output list box.
        /// </summary>
        private void OnFilterRowsRequested(object sender, EventArgs e) => AnalysisModel?.PassFilterRows(FilterOutputPanel.ListBox.Items);

        private void OnViewLayoutChanged(object sender, ObjectEventArgs<AnalysisViewLayout> e) => RefreshLayoutUI();

        /// <summary>
        /// The null-conditional calls make these buttons do nothing when no model is bound.
        /// </summary>
        private void OnOpenRequested(object sender, RoutedEventArgs e) => AnalysisModel?.Open();

        private void OnSaveRequested(object sender, RoutedEventArgs e) => AnalysisModel?.Save();

        private void OnNewRequested(object sender, RoutedEventArgs e) => AnalysisModel?.CreateNew();

        private void OnRunRequested(object sender, RoutedEventArgs e) => AnalysisModel?.Run();

        private void OnStopRequested(object sender, RoutedEventArgs e) => AnalysisModel?.Stop();

        private void OnSelectedViewChanged(object sender, EventArgs e)
        {
            if (AnalysisModel != null)
            {
                AnalysisModel.SelectedView = ViewSelector.SelectedView;
            }
        }

        private void RefreshUIState()
        {

            if (AnalysisModel == null)
            {
                return;
            }

            // Busy branch: while loading, running or saving, editing and dataset controls are
            // disabled, Run is hidden, and Stop is shown only while loading or running, not while
            // saving.
            if (AnalysisModel.IsLoading || AnalysisModel.IsRunning || AnalysisModel.IsSaving)
            {

                Utilities.EnableControls(false, AddStepButton, MoveDownButton, MoveUpButton, RemoveStepButton, ViewWindowLayoutToggle, OptionsWindowLayoutToggle, ExportButton, OptionsButton, EditDatasetButton, DatasetButton, FilterBadgeLite, FilterOutputPanel);
                Utilities.SetVisibility(false, RunButton);
                Utilities.SetVisibility(!AnalysisModel.IsSaving, StopButton);

            }
            else
            {

                // Idle branch: each control is enabled by its own model flag, Run is shown and
                // Stop is hidden.
                Utilities.EnableControls(AnalysisModel.CanEditSteps, AddStepButton, MoveDownButton, MoveUpButton, RemoveStepButton, ViewWindowLayoutToggle, OptionsWindowLayoutToggle);
                Utilities.EnableControls(AnalysisModel.CanPublish, PublishButton);
                Utilities.EnableControls(AnalysisModel.CanExport, ExportButton);
                Utilities.EnableControls(AnalysisModel.CanShowOptions, OptionsButton);
                Utilities.EnableControls(AnalysisModel.Dataset != null, DatasetButton);
                Utilities.EnableControls(AnalysisModel.Result != null, FilterBadgeLite);
                Utilities.EnableControls(AnalysisModel.CanEditDataset, EditDatasetButton);
                Utilities.EnableControls(AnalysisModel.CanRun, RunButton);
                Utilities.EnableControls(AnalysisModel.HasFilters, FilterOutputPanel);
                Utilities.SetVisibility(true, RunButton);
                Utilities.SetVisibility(false, StopButton);

            }

            // The layout toggles are resynced on every state refresh as well as on
            // ViewLayoutChanged.
            RefreshLayoutUI();

        }

        public void RefreshLayoutUI()
        {

            // Unhooks the toggle handlers while setting IsChecked, because those setters raise
            // Checked and Unchecked, and the handlers would otherwise call SetViewLayoutMode again
            // with the model's own mode; the handlers are rehooked afterwards.
            void setOptionButtonAndLayout(AnalysisViewLayoutMode mode)
            {

                ViewWindowLayoutToggle.Checked -= OnOutputPanelLayoutSideBySideChecked;
                ViewWindowLayoutToggle.Unchecked -= OnOutputPanelLayoutSideBySideUnchecked;

                OptionsWindowLayoutToggle.Checked -= OnOutputPanelLayoutVertChecked;
                OptionsWindowLayoutToggle.Unchecked -= OnOutputPanelLayoutStackedUnchecked;

                // ViewWindow checks both toggles, Side_by_side checks only this one, OptionsWindow
                // checks only the options toggle, and Stacked or any other mode checks neither.
                ViewWindowLayoutToggle.IsChecked = AnalysisModel.CurrentViewLayoutMode.IsOneOf(AnalysisViewLayoutMode.ViewWindow, AnalysisViewLayoutMode.Side_by_side);

                OptionsWindowLayoutToggle.IsChecked = AnalysisModel.CurrentViewLayoutMode.IsOneOf(AnalysisViewLayoutMode.ViewWindow, AnalysisViewLayoutMode.OptionsWindow);

                ViewWindowLayoutToggle.Checked += OnOutputPanelLayoutSideBySideChecked;
                ViewWindowLayoutToggle.Unchecked += OnOutputPanelLayoutSideBySideUnchecked;

                OptionsWindowLayoutToggle.Checked += OnOutputPanelLayoutVertChecked;
                OptionsWindowLayoutToggle.Unchecked += OnOutputPanelLayoutStackedUnchecked;

            }

            setOptionButtonAndLayout(AnalysisModel.CurrentViewLayoutMode);

        }

        /// <summary>
        /// Checking the options toggle gives ViewWindow if the view toggle is also checked,
        /// otherwise OptionsWindow; it then always waits for the output panel's WebView2 control to
        /// be ready.
        /// </summary>
        private async void OnOutputPanelLayoutVertChecked(object s, RoutedEventArgs e)
        {

            AnalysisModel.SetViewLayoutMode(ViewWindowLayoutToggle.IsChecked.Value
                ? AnalysisViewLayoutMode.ViewWindow
                : AnalysisViewLayoutMode.OptionsWindow);

            await AnalysisModel.OutputPanel.WebView2Control.EnsureReadyAsync();

        }

        /// <summary>
        /// For example, checking the view toggle while the options toggle is checked gives
        /// ViewWindow and only then waits for the WebView2 control; with the options toggle
        /// unchecked the mode is Side_by_side and there is no wait.
        /// </summary>
        private async void OnOutputPanelLayoutSideBySideChecked(object sender, RoutedEventArgs e)
        {

            AnalysisModel.SetViewLayoutMode(OptionsWindowLayoutToggle.IsChecked.Value
                ? AnalysisViewLayoutMode.ViewWindow
                : AnalysisViewLayoutMode.Side_by_side);

            if (AnalysisModel.CurrentViewLayoutMode == AnalysisViewLayoutMode.ViewWindow)
            {
                await AnalysisModel.OutputPanel.WebView2Control.EnsureReadyAsync();
            }

        }

        /// <summary>
        /// Unchecking the options toggle leaves Side_by_side if the view toggle is still checked,
        /// otherwise Stacked.
        /// </summary>
        private void OnOutputPanelLayoutStackedUnchecked(object sender, RoutedEventArgs e)
        {

            AnalysisModel.SetViewLayoutMode(ViewWindowLayoutToggle.IsChecked.Value
                ? AnalysisViewLayoutMode.Side_by_side
                : AnalysisViewLayoutMode.Stacked);

        }

        /// <summary>
        /// Unchecking the view toggle leaves OptionsWindow if the options toggle is still checked,
        /// otherwise Stacked.
        /// </summary>
        private void OnOutputPanelLayoutSideBySideUnchecked(object sender, RoutedEventArgs e)
        {

            AnalysisModel.SetViewLayoutMode(OptionsWindowLayoutToggle.IsChecked.Value
                ? AnalysisViewLayoutMode.OptionsWindow
                : AnalysisViewLayoutMode.Stacked);

        }

        public AnalysisPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows FilterWindowBadge and FilterBadge together and hides FilterBadgeLite;
        /// ClearChecklistTotals does the reverse, so only one badge style is visible at a time.
        /// </summary>
        public void RefreshChecklistTotals()
        {
            Utilities.SetVisibility(true, FilterWindowBadge, FilterBadge);
            Utilities.SetVisibility(false, FilterBadgeLite);
        }

        public void ClearChecklistTotals()
        {
            Utilities.SetVisibility(false, FilterWindowBadge, FilterBadge);
            Utilities.SetVisibility(true, FilterBadgeLite);
        }

        /// <summary>
        /// These handlers call the model without a null check, so they require BindData to have
        /// been given a model first.
        /// </summary>
        void OnHelpButtonRequested(object sender, RoutedEventArgs e) => AnalysisModel.ShowHelp();

        void OnOptionsRequested(object sender, RoutedEventArgs e) => AnalysisModel.ShowOptions();

        void OnPublishRequested(object sender, RoutedEventArgs e) => AnalysisModel.Publish();

        void OnExportRequested(object sender, RoutedEventArgs e) => AnalysisModel.Export();

        void OnHistoryRequested(object sender, RoutedEventArgs e) => AnalysisModel.ShowHistory();

        void OnBackRequested(object sender, RoutedEventArgs e) => AnalysisModel.Host.Navigator.GoBack();

        void OnRefreshRequested(object sender, RoutedEventArgs e) => AnalysisModel.Refresh();

        void OnCloseRequested(object sender, RoutedEventArgs e) => AnalysisModel.Host.CloseActiveItem();
    }
}
