/*
 * Displays one column profile source as charts, a selection count and per-field statistics panels.
 * ShowProfile stores the source in _lastContain, which every visibility predicate reads. It then
 * chooses which controls to show, feeds both charts and starts an asynchronous profile load. The
 * load cancels any earlier one and fetches the field's profile on a worker thread. When it
 * finishes, it passes the result to the five statistics panels unless it was cancelled in the
 * meantime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.FSContracts;
using System.Threading;
using System.Threading.Tasks;

namespace App.Views
{
    sealed partial class ColumnProfilePanel : UserControl
    {
        public ColumnProfilePanel()
        {
            InitializeComponent();
        }

        #region event handlers

        /// <summary>
        /// Re-runs the full ShowProfile pipeline with the source already held.
        /// </summary>
        private void _pnlColEmpty_UpdateContainProfile(object sender, EventArgs e)
        {
            ShowProfile(_lastContain);
        }
        #endregion

        #region ShowProfile
        public void ShowProfile(ColumnProfileSource value)
        {
            // This must be set before _determineVisibility and _updateProfileAsync, because both
            // read only this field.
            _lastContain = value;

            _determineVisibility();

            distributionChart.UpdateChartDataSource(_lastContain);
            histogramView.UpdateChartDataSource(_lastContain);
            _updateProfileAsync();
        }

        private void _determineVisibility()
        {
            // Three states. With no source, only the placeholder shows, on a gray background. With
            // a source but no selection, only the distribution chart and its badge show. With a
            // selection, the controls depend on how many columns are selected.
            if(!_isGoodContain())
            {
                WpfUtil.SetVisibility(true, placeholderText);
                WpfUtil.SetVisibility(false, countText, countBadge, distributionChart, distributionBadge, histogramView, histogramBadge, summaryStats, detailStats, outlierStats, rangeStats, metaEditor);

                Background = (Brush)FindResource("BrushGray");
            }
            else if(!_isSelectionMade())
            {
                WpfUtil.SetVisibility(true, distributionChart, distributionBadge);
                WpfUtil.SetVisibility(false, placeholderText, countText, countBadge, histogramView, histogramBadge, summaryStats, detailStats, outlierStats, rangeStats, metaEditor);

                Background = (Brush)FindResource("BrushExpressEditorBack");
            }
            else
            {
                WpfUtil.SetVisibility(false, placeholderText);
                // For example, three selected positions show the count text formatted with 3, and
                // the distribution chart and stats panels are hidden.
                WpfUtil.SetVisibility(_isMultipleSelected(), countText, countBadge);
                WpfUtil.SetVisibility(true, histogramView, histogramBadge);

                if (_isMultipleSelected())
                    countText.Text = string.Format(Strings.MsgManyColumnsSelected, _lastContain.GetColumnPositions().Count);

                WpfUtil.SetVisibility(_isSingleSelectedOrCouldBeShown(), distributionChart, distributionBadge);
                // The statistics panels also need the profiling preference to be on, which matches
                // the condition _updateProfileAsync uses before looking up the field.
                WpfUtil.SetVisibility(_isSingleSelectedOrCouldBeShown() && AppContext.GetSettings().Preferences.IsProfilingEnabled(), summaryStats, detailStats, outlierStats, rangeStats, metaEditor);

                Background = (Brush)FindResource("BrushExpressEditorBack");
            }
        }

        bool _isGoodContain()
        {
            return _lastContain != null;
        }
        bool _isSelectionMade()
        {
            // A source whose positions are non-empty but whose profile cache row is not -1 is
            // treated as having no selection and falls into the chart-only state.
            return _isGoodContain() && !CollectionUtil.IsEnumerableNullOrEmpty(_lastContain.GetColumnPositions()) && _lastContain.GetProfileCacheRow() == -1;
        }
        bool _isMultipleSelected()
        {
            return _isSelectionMade() && _lastContain.GetColumnPositions().Count > 1;
        }
        /// <summary>
        /// A single column with a field name is selected
        /// </summary>
        bool _isSingleSelectedOrCouldBeShown()
        {
            // Requires exactly one position and a non-empty field name.
            return _isSelectionMade() && _lastContain.GetColumnPositions().Count == 1 && !string.IsNullOrEmpty(_lastContain.GetFieldName());
        }

        /// <summary>
        /// Gets the underlying dataset for this contain
        /// </summary>
        IDataset _getCurrentDataset()
        {
            return _lastContain?.GetDataset();
        }

        /// <summary>
        /// Updates the column profile displays
        /// </summary>
        async void _updateProfileAsync()
        {
            // Cancelling the previous source stops an older, still-running load from writing its
            // result after this call. _profile is cleared at once.
            _tokenSource?.Cancel();
            _profile = null;

            IField field = null;
            // FindField returns an F# option, so field stays null when the name is not found.
            if (AppContext.GetSettings().Preferences.IsProfilingEnabled() && _isSingleSelectedOrCouldBeShown() && _getCurrentDataset() != null)               // get the field profiling information first
            {
                var fOption = _getCurrentDataset().FindField(_lastContain.GetFieldName());
                if (fOption.IsSome())
                    field = fOption.Value;
            }

            // When a field is found, the panels get its name before the profile arrives. Otherwise
            // each panel is cleared with null and the method returns below.
            if (field != null && _isSingleSelectedOrCouldBeShown())
            {
                summaryStats.ColumnName = field.Name;
                detailStats.ColumnName = field.Name;
                outlierStats.ColumnName = field.Name;
                rangeStats.ColumnName = field.Name;
                metaEditor.SetMetaColumn(field.MetaColumn);
            }
            else
            {
                summaryStats.UpdateProfile(null);
                detailStats.UpdateProfile(null);
                outlierStats.UpdateProfile(null);
                rangeStats.UpdateProfile(null);
                metaEditor.UpdateProfile(null);
            }
            if (field == null || !_isSingleSelectedOrCouldBeShown())
                return;

            // Cancellation raised by Task.Run or by GetProfile is caught and ignored, leaving the
            // panels as set above.
            try
            {
                _tokenSource = new CancellationTokenSource();
                var token = _tokenSource.Token;
                // The dataset and field name are captured here, so the worker lambda does not read
                // _lastContain after a later ShowProfile has replaced it.
                var dataset = _getCurrentDataset();
                var fieldName = _lastContain.GetFieldName();

                FSharpOption<ColumnProfile> oCP = await Task.Run(
                    () => dataset.GetProfile(fieldName, token),
                    token);

                // A newer call cancels this token, so a stale result is dropped here even if
                // GetProfile finished without throwing.
                if (token.IsCancellationRequested)
                    return;

                // A None result becomes null, which each panel receives as an empty profile.
                _profile = oCP.IsSome() ? oCP.Value : null;

                summaryStats.UpdateProfile(_profile);
                detailStats.UpdateProfile(_profile);
                outlierStats.UpdateProfile(_profile);
                rangeStats.UpdateProfile(_profile);
                metaEditor.UpdateProfile(_profile);
            }
            catch(OperationCanceledException)
            {

            }
        }

        /// <summary>
        /// Unlike ShowProfile, this keeps the current source and does not update the two charts.
        /// </summary>
        public void Refresh()
        {
            _determineVisibility();
            _updateProfileAsync();
        }

        #endregion

        #region fields
        ColumnProfileSource _lastContain;
        CancellationTokenSource _tokenSource;
        ColumnProfile _profile;
        #endregion
    }
}
