/*
 * Two WPF controls live here: a text box that holds an optional date as text, and a panel that
 * shows details for the selected columns of a workspace table. SetTable works out the column list
 * from the table's selection or its active column. ChooseBackgroundBy then decides which child
 * controls are visible, and DoHistogramCalculations loads a column profile and suggestions in the
 * background when exactly one column is selected. A shared CancellationTokenSource field lets each
 * new profile run cancel the one before it. The panel registers a profile-algorithm-cleared
 * handler when it is constructed and removes it when it is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Morph.Controls.Workspace;
using Morph.CSContracts;
using Morph.CSContracts.Suggestions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{
    #region Local helper classes
    /// <summary>
    /// Holds an optional date as plain text, reading the value by parsing Text with the current
    /// culture. Listeners added through AddValueChanged are notified only by SetDateValue, not when
    /// the user types.
    /// </summary>
    internal sealed class DateEntryBox : TextBox
    {
        /// <summary>
        /// Backs AddValueChanged and RemoveValueChanged; it stays null until a listener subscribes.
        /// </summary>
        private EventHandler TextBoxTextChanged;

        public DateEntryBox()
        {
            // FindResource throws if no resource named WizardTextBox can be resolved from this
            // element.
            Style = (Style)FindResource("WizardTextBox");
        }

        public override void OnApplyTemplate()
        {
            // A template without this part still works as a plain text box, because of the null
            // check.
            var datePickerButton = (Button)GetTemplateChild("datePickerButton");
            if (datePickerButton != null)
                datePickerButton.Click
                    += new RoutedEventHandler(datePickerButton_Click);

            base.OnApplyTemplate();
        }

        private void datePickerButton_Click(object Sender, RoutedEventArgs e)
        {
            DateTime? dateTime = GetDateValue();
            // The parsed current value is passed by ref for the dialog to edit. It is written back
            // only when Edit returns true, and going through SetDateValue means listeners are
            // notified.
            if (DatePickerDialog.Edit(ref dateTime, Window.GetWindow(this)))
                SetDateValue(dateTime);
        }

        /// <summary>
        /// Returns null both for empty text and for text that TryParse rejects, so callers use
        /// HasInvalidText to tell the two cases apart.
        /// </summary>
        public DateTime? GetDateValue()
        {
            var dateTimeAsResult = default(DateTime?);
            if (!string.IsNullOrEmpty(this.Text))
            {
                var dateTimeAsDateTime = default(DateTime);
                if (DateTime.TryParse(this.Text, out dateTimeAsDateTime))
                    dateTimeAsResult = dateTimeAsDateTime;
            }
            return dateTimeAsResult;
        }

        public void SetDateValue(DateTime? value)
        {
            // Compares against the parsed current text. An equal value leaves the text untouched
            // and raises no event.
            if (value == GetDateValue())
                return;

            if (value != null)
            {
                // Values with milliseconds use the short date plus the long time pattern with
                // fractional seconds appended to the seconds token by the regex; values without
                // them use the default ToString form.
                if (((DateTime)value).Millisecond > 0)
                {
                    // Appends fractional seconds to a doubled seconds token, e.g. "HH:mm:ss"
                    // becomes "HH:mm:ss.fff".
                    var format = Regex.Replace(DateTimeFormatInfo.CurrentInfo.LongTimePattern, @"(\w)s\b", "$1s.fff");
                    this.Text = ((DateTime)value).ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " " + format);
                }
                else
                    this.Text = ((DateTime)value).ToString();
            }
            else
                this.Text = string.Empty;

            // Raised after both setting and clearing the text.
            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Whitespace-only text counts as empty, not invalid; only non-blank text that fails to
        /// parse returns true.
        /// </summary>
        public bool HasInvalidText()
        {
            if (!string.IsNullOrWhiteSpace(this.Text))
                return GetDateValue() == null;
            return false;
        }

        /// <summary>
        /// With onlyIfNotParseable true, only unparseable text fails; with false, empty text fails
        /// too. On failure the box takes focus and the error message is prefixed with
        /// lifetime_name.
        /// </summary>
        public bool ValidateDate(bool onlyIfNotParseable, string lifetime_name)
        {
            if (HasInvalidText())
            {
                Focus();
                MessageDialogs.Error(lifetime_name + ": Dates must have a specific hour, minute, second and/or millisecond");
                return false;
            }
            if (!onlyIfNotParseable && GetDateValue() == null)
            {
                Focus();
                MessageDialogs.Error(lifetime_name + ": Dates can not be empty", this);
                return false;
            }
            return true;
        }

        public void AddValueChanged(EventHandler value)
        {
            TextBoxTextChanged += value;
        }

        public void RemoveValueChanged(EventHandler value)
        {
            TextBoxTextChanged -= value;
        }

        protected void OnValueChanged(EventArgs e)
        {
            TextBoxTextChanged?.Invoke(this, e);
        }

    }
    #endregion

    internal sealed partial class ColumnDetailsPanel : UserControl
    {
        /// <summary>
        /// The table currently shown; null when no table is set.
        /// </summary>
        private WorkspaceTableControl wtc;
        /// <summary>
        /// Columns taken from wtc; null when there is no table and no selected or active column.
        /// </summary>
        private List<WorkspaceTableColumn> wtcs;
        private ColumnProfile profile;
        private CancellationTokenSource cts;

        public ColumnDetailsPanel()
        {
            InitializeComponent();
            // Paired with the unregister call in WorkspaceUnloadedHandler.
            ColumnStatisticsView.RegisterProfileAlgorithmCleared(Handler);
            Unloaded += WorkspaceUnloadedHandler;
            ChooseBackgroundBy();

        }

        /// <summary>
        /// Picks one of three layouts: no table shows only emptyText; a table without columns shows
        /// only the summary; columns show statistics plus the parts meant for a single column.
        /// </summary>
        private void ChooseBackgroundBy()
        {
            if (!HasColumns() && !HasTable())
            {
                WpfUtil.SetVisibility(true, this.emptyText);
                WpfUtil.SetVisibility(false, this.selectionCountText,
                    this.topDivider, this.summaryPanel, this.summaryDivider,
                    this.statisticsView, this.statisticsDivider,
                    this.dataTypeButton, this.metadataButton, this.middleDivider,
                    this.propertyBox, this.editorDivider, this.errorMenu,
                    this.metricsEditor, this.histogramEditor, this.profileMenu,
                    this.optionsEditor
                    );
                this.Background = (Brush)FindResource("WhiteSmoke");
            }
            else if (!HasColumns())
            {
                WpfUtil.SetVisibility(true, this.summaryPanel, this.summaryDivider);
                WpfUtil.SetVisibility(false, this.emptyText, this.selectionCountText,
                    this.topDivider, this.statisticsView, this.statisticsDivider,
                    this.dataTypeButton, this.metadataButton, this.middleDivider,
                    this.propertyBox, this.editorDivider, this.errorMenu,
                    this.metricsEditor, this.histogramEditor, this.profileMenu,
                    this.optionsEditor
                    );
                this.Background = (Brush)FindResource("WhiteSmoke");
            }
            else
            {
                WpfUtil.SetVisibility(false, this.emptyText);
                WpfUtil.SetVisibility(IsMultipleColumns(), this.selectionCountText, this.topDivider);
                // For example, three selected columns give "3 columns selected".
                if (IsMultipleColumns())
                    this.selectionCountText.Text = string.Format("{0} columns selected", wtcs.Count);
                WpfUtil.SetVisibility(true, this.statisticsView, this.statisticsDivider);
                WpfUtil.SetVisibility(IsSingleColumn(),
                    this.summaryPanel, this.summaryDivider, this.dataTypeButton,
                    this.metadataButton, this.middleDivider, this.propertyBox);
                // The metadata editors need both a single column and the ShowMetadataEditor
                // preference.
                WpfUtil.SetVisibility(IsSingleColumn() && AppContext2.Current().Preferences.ShowMetadataEditor(),
                    this.editorDivider, this.errorMenu, this.metricsEditor,
                    this.histogramEditor, this.profileMenu, this.optionsEditor);
                WpfUtil.SetVisibility(false, this.suggestionBox);
                this.Background = (Brush)FindResource("WhiteSmoke");
                // wtc is non-null here, because SetTable sets columns only when a table exists.
                // The controls are enabled only when the first output is calculated.
                WpfUtil.EnableControls(MetaDataset.IsCalculated(wtc.ActiveAction.FirstOutput),
                    this.statisticsView, this.propertyBox, this.dataTypeButton, this.metadataButton);
            }
        }

        private bool HasTable()
        {
            return wtc != null;

        }

        private bool HasColumns()
        {
            return !CollectionUtil.IsListNullOrEmpty(wtcs);

        }

        private bool IsSingleColumn()
        {
            return HasColumns() && wtcs.Count == 1;

        }

        private bool IsMultipleColumns()
        {
            return HasColumns() && wtcs.Count > 1;

        }

        public void SetTable(WorkspaceTableControl e)
        {
            wtc = e;

            // The order of precedence is selected columns, then the active column alone, then
            // null; e.g. no selection but an active column gives a one-item list.
            if (!HasTable())
                wtcs = null;
            else if (wtc.HasSelectedColumns)
                wtcs = wtc.SelectedTableColumns;
            else if (wtc.ActiveTableColumn != null)
                wtcs = new List<WorkspaceTableColumn>() { wtc.ActiveTableColumn };
            else
                wtcs = null;

            ChooseBackgroundBy();
            this.summaryPanel.SetTable(wtc);

            this.statisticsView.SetTable(wtc);
            this.statisticsView.SetColumns(wtcs);
            // This is async void, so SetTable continues once the first await is reached, and the
            // profile results arrive later.
            DoHistogramCalculations();

            if (IsSingleColumn())
                this.metadataButton.Image = ImageResources.GetImage(wtcs[0].HasDefaultMetadata ? "madCoffee" : "madPen");
        }

        private void OnTableChanged(object sender, EventArgs e)
        {
            // Re-reads the selection from the same table.
            SetTable(wtc);
        }

        private void RequestOpenLifetimeStart(object sender, RoutedEventArgs e)
        {
            // These request handlers dereference wtc, so they rely on a table having been set.
            wtc.WorkArea.WorkCanvasStatusBarObject().columnStatsTabControlObject().QuickProfile_OpenDataCleaningTab();
        }

        private void RequestOpentDatatypeDialog(object sender, RoutedEventArgs e)
        {
            wtc.WorkArea.WorkCanvasStatusBarObject().columnStatsTabControlObject().QuickProfile_OpenDatatypesTab();

        }

        private void RequestSetDefaultMetadata(object sender, RoutedEventArgs e)
        {
            wtc.WorkArea.WorkCanvasStatusBarObject().columnStatsTabControlObject().QuickProfile_OpenDefaultMetadataDialog();
        }

        private void RequestColumnMetadataEdit(object sender, RoutedEventArgs e)
        {
            wtc.WorkArea.WorkCanvasStatusBarObject().columnStatsTabControlObject().QuickProfile_OpenMetadataDialog();
        }

        private void Handler(object sender, EventArgs e)
        {
            if (AppContext2.Current().Preferences.ShowMetadataEditor() && IsSingleColumn())
            {
                // Reloads only under the same condition that makes optionsEditor visible.
                optionsEditor.Reload(true);
            }
        }

        public ColumnOptions GetOptions()
        {
            return optionsEditor.GetOptions();
        }

        public void SetOptions(ColumnOptions e)
        {
            optionsEditor.SetOptions(e);
        }

        private async void DoHistogramCalculations()
        {
            // Cancels any profile run still in flight, so its results are discarded after its
            // await.
            cts?.Cancel();
            profile = null;

            IDataset dataset = null;
            IField field = null;
            if (AppContext2.Current().Preferences.ShowMetadataEditor() && IsSingleColumn())
            {
                // An override dataset takes priority. Otherwise the active action's first output
                // is used, and only if it has been calculated.
                if (wtc.OverrideDataset == null)
                {
                    MetaDataset dc = wtc.ActiveAction.FirstOutput;
                    if (MetaDataset.IsCalculated(dc))
                    {
                        dataset = dc.Dataset;
                        // FindField returns an F# option; field stays null when no field has the
                        // column's name.
                        var found = dataset.FindField(wtcs[0].Name);
                        if (OptionExt.IsSome(found))
                            field = found.Value;
                    }
                }
                else
                {
                    dataset = wtc.OverrideDataset;
                    var found = dataset.FindField(wtcs[0].Name);
                    if (OptionExt.IsSome(found))
                        field = found.Value;
                }
            }

            if (dataset != null && field != null && IsSingleColumn())
            {
                errorMenu.ColumnName = field.Name;
                metricsEditor.ColumnName = field.Name;
                histogramEditor.ColumnName = field.Name;
                profileMenu.ColumnName = field.Name;
                optionsEditor.SetMetaColumn(field.MetaColumn);

                cts = new CancellationTokenSource();

                try
                {
                    cts = new CancellationTokenSource();

                    var token = cts.Token;
                    var columnName = wtcs[0].Name;

                    // GetProfile runs on the thread pool. The await resumes on the captured
                    // dispatcher context, so the control updates below run on the UI thread.
                    FSharpOption<ColumnProfile> result
                        = await Task.Run(() => dataset.GetProfile(columnName, token), token);
                    // If a newer call cancelled this token during the await, this throws, so stale
                    // results never overwrite newer ones.
                    token.ThrowIfCancellationRequested();
                    profile = OptionExt.IsSome(result) ? result.Value : null;

                    errorMenu.UpdateBasedOnProfile(profile);
                    metricsEditor.UpdateBasedOnProfile(profile);
                    histogramEditor.UpdateBasedOnProfile(profile);
                    profileMenu.UpdateBasedOnProfile(profile);
                    optionsEditor.ShowProfile(profile);

                    // Suggestions are analysed only for the concrete Field type; any other IField
                    // hides the suggestion box.
                    var x = field as Field;
                    if (x != null)
                    {
                        await Task.Run(() => SuggestionManager.Analyze(x, token, null));
                        token.ThrowIfCancellationRequested();

                        // Suggestions is an option value, and the box appears only when it holds
                        // at least one entry.
                        if (x.Column.Suggestions != null && x.Column.Suggestions.Value.Length > 0)
                        {
                            suggestionBox.Text = ContractsUtil.QuantityString(x.Column.Suggestions.Value.Length, (string)"suggestion");
                            WpfUtil.SetVisibility(true, this.suggestionBox);
                        }
                        else
                        {
                            suggestionBox.Text = string.Empty;
                            WpfUtil.SetVisibility(false, this.suggestionBox);
                        }
                    }
                    else
                        WpfUtil.SetVisibility(false, this.suggestionBox);
                }
                catch (AggregateException)
                {
                }
                catch (OperationCanceledException)
                {
                }
            }
            else
            {
                // With no single resolvable column, every editor is reset with a null profile and
                // suggestions are hidden.
                errorMenu.UpdateBasedOnProfile(null);
                metricsEditor.UpdateBasedOnProfile(null);
                histogramEditor.UpdateBasedOnProfile(null);
                profileMenu.UpdateBasedOnProfile(null);
                optionsEditor.ShowProfile(null);

                suggestionBox.Text = string.Empty;
                WpfUtil.SetVisibility(false, this.suggestionBox);
            }
        }

        /// <summary>
        /// Recomputes the visibility and the profile without re-reading the table's selection.
        /// </summary>
        public void Refresh()
        {
            ChooseBackgroundBy();
            DoHistogramCalculations();
        }

        private void WorkspaceUnloadedHandler(object sender, RoutedEventArgs e)
        {
            ColumnStatisticsView.UnregisterProfileAlgorithmCleared(Handler);
        }
    }
}
