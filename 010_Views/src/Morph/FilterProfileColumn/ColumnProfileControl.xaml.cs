/*
 * Profiles one column of an action's first output dataset and shows the results as rows of
 * labelled statistics, percentage bars and filter buttons. ShowData cancels any earlier run,
 * clears the grid and computes the profile on a worker thread. It then fills the grid through the
 * Add* helpers, and a progress indicator appears only if the work lasts longer than a short delay.
 * Each filter button is tagged with its row's localized label, so btnFilter_Click can turn that
 * label back into a type, selection or expression filter and then raise FilterApplied.
 */
using Editors;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.FSContracts;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Morph.FilterProfileColumn
{
    internal class ColumnProfileControl : UserControl, IFilterControl
    {
        /// <summary>
        /// {0} takes the column name, so for a column Price this becomes "if(isnumber([Price]),
        /// round([Price], 0) = [Price], false())": 3.0 counts, 3.5 does not, and non-numbers give
        /// false; the non-integer template flips the comparison.
        /// </summary>
        public const string ExprIntegerCount = "if(isnumber([{0}]), round([{0}], 0) = [{0}], false())";
        public const string ExprNonIntegerCount = "if(isnumber([{0}]), round([{0}], 0) != [{0}], false())";
        /// <summary>
        /// Dates are numbers in the range from 1920-01-01 up to, but not including, 2120-01-01;
        /// whole numbers in that range count as dates and fractional ones as date-times, so each
        /// date filter selects a subset of the matching integer or non-integer filter.
        /// </summary>
        public const string ExprDateCount = "if(isnumber([{0}]), [{0}] >= #1920-01-01 and [{0}] < #2120-01-01 and round([{0}], 0) = [{0}], false())";
        public const string ExprDateTimeCount = "if(isnumber([{0}]), [{0}] >= #1920-01-01 and [{0}] < #2120-01-01 and round([{0}], 0) != [{0}], false())";
        /// <summary>
        /// {1} takes the profile's min or max text length, so the two templates can share one
        /// shape; a cell matches when it is not an error, is not empty and has exactly that length.
        /// </summary>
        public const string ExprMinTextLength = "if(not iserror([{0}]), len([{0}]) = {1} and [{0}] != empty(), false())";
        public const string ExprMaxTextLength = "if(not iserror([{0}]), len([{0}]) = {1} and [{0}] != empty(), false())";

        /// <summary>
        /// These localized labels are both the row captions and the filter button tags;
        /// btnFilter_Click matches tags by string equality, so if two labels localized to the same
        /// text, the earlier branch would take both.
        /// </summary>
        readonly string StrTextCount; 
        readonly string StrNumberCount; 
        readonly string StrBooleanCount;
        readonly string StrErrorCount;
        readonly string StrNullCount;
        readonly string StrIntegerCount;
        readonly string StrNonIntegerCount;
        readonly string StrDateCount;
        readonly string StrDateTimeCount;
        readonly string StrMinNumber;
        readonly string StrMaxNumber;
        readonly string StrNumberSum;
        readonly string StrMinTextLength;
        readonly string StrMaxTextLength;

        private readonly ProgressIndicator _ctlProgress;
        private readonly Grid _grid;
        private readonly ActionsScrollViewer _scrollViewer;

        private string _columnName = string.Empty;

        private ColumnProfile _profile;
        /// <summary>
        /// Holds the token source of the latest profiling run; ShowData's finally block also
        /// compares against it to tell whether a newer run has started.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Separate from _cts so that finishing a run can hide the progress indicator without
        /// cancelling the profile it just produced.
        /// </summary>
        private CancellationTokenSource _ctsProgress;

        public ColumnProfileControl()
        {
            _ctlProgress = new ProgressIndicator { Text = Localizer.Localize("NA_Profiling…"), BorderThickness = new Thickness(0.0) };

            StrMaxTextLength = Localizer.Localize("StatisticMaxTextLength");
            StrMinTextLength = Localizer.Localize("StatisticMinTextLength");
            StrNumberSum = Localizer.Localize("StatisticNumberSum");
            StrMaxNumber = Localizer.Localize("StatisticMaxNumber");
            StrMinNumber = Localizer.Localize("StatisticMinNumber");
            StrDateTimeCount = Localizer.Localize("StatisticDateTimeCount");
            StrDateCount = Localizer.Localize("StatisticDateCount");
            StrNonIntegerCount = Localizer.Localize("StatisticNonIntegerCount");
            StrIntegerCount = Localizer.Localize("StatisticIntegerCount");
            StrNullCount = Localizer.Localize("StatisticNullCount");
            StrErrorCount = Localizer.Localize("StatisticErrorCount");
            StrBooleanCount = Localizer.Localize("StatisticBooleanCount");
            StrNumberCount = Localizer.Localize("StatisticNumberCount");
            StrTextCount = Localizer.Localize("StatisticTextCount");

            _grid = new Grid
            {
                Margin = new Thickness(0.0, 5.0, 0.0, 5.0),
            };

            // Columns are label, value, filter button and a star-width column that holds the
            // percentage bar.
            _grid.AddGridColumns(GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));

            // Horizontal scrolling is disabled and vertical scrolling is shown only when needed,
            // so rows wrap to the control's width.
            _scrollViewer = ControlFactory.CreateScrollViewer(_grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            Content = _scrollViewer;
        }

        /// <summary>
        /// Row definitions are removed as well as children, so the next AddGridRow starts again at
        /// row index 0.
        /// </summary>
        public void Clear()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
        }

        void AddItem(string text, string value, bool canFilter = true, int left = 5, string filterButtonToolTip = "Filter")
        {
            // Each helper first appends a row and then places its parts at RowDefinitions.Count -
            // 1, which is the row it just added.
            _grid.AddGridRow(new GridLength(24.0));
            WpfUtil.AddToGrid(ControlFactory.CreateLabel(text.AppendIfNotEndsWith(":"), new Thickness(left, 0.0, 0.0, 0.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), _grid, 0, _grid.RowDefinitions.Count - 1, 1, 1);
            WpfUtil.AddToGrid(ControlFactory.CreateLabel(value, new Thickness(5.0, 0.0, 0.0, 0.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), _grid, 1, _grid.RowDefinitions.Count - 1, 1, 1);

            if (canFilter)
            {
                // The row's label is passed as the button tag, and btnFilter_Click later uses it
                // to pick the filter.
                AddFilterButton(text, filterButtonToolTip);
            }
        }

        /// <summary>
        /// Unlike AddItem, the label and a read-only, right-aligned text box share one nested grid
        /// that spans columns 0 and 1, so long formatted numbers can be selected and copied.
        /// </summary>
        void AddItemWithTextBox(string text, object value, int left = 5, bool addFilterButton = true, string filterButtonToolTip = "Filter")
        {             
            _grid.AddGridRow(new GridLength(24.0));

            var grid = new Grid();
            grid.AddGridColumns(new GridLength(1.0, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddToGrid(ControlFactory.CreateLabel(text.AppendIfNotEndsWith(":"), new Thickness(left, 0.0, 0.0, 0.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), grid, 0, 0, 1, 1);

            var txtValue = ControlFactory.CreateTextBox(value.ToString(), 100.0, 20.0, new Thickness(10.0, 0.0, 0.0, 0.0), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
            txtValue.IsReadOnly = true;
            txtValue.TextAlignment = TextAlignment.Right;
            WpfUtil.AddToGrid(txtValue, grid, 1, 0, 1, 1);

            WpfUtil.AddToGrid(grid, _grid, 0, _grid.RowDefinitions.Count - 1, 2, 1);

            if (addFilterButton)
            {
                AddFilterButton(text, filterButtonToolTip);
            }
        }

        void AddItemWithPercentage(string text, int value, int total, int left = 5, Brush fill = null, string filterButtonToolTip = "Filter")
        {
            AddItem(text, value.ToString("N0"), true, left, filterButtonToolTip);

            // With an empty column (total 0) no bar is drawn, which avoids dividing by zero; for
            // 25 of 200 values the bar gets 12.5 and the tooltip "12.50%".
            if (total > 0)
            {
                var percentage = (double)value / (double)total * 100.0;

                PercentageBar ctlProgress = new PercentageBar
                {
                    Value = percentage,
                    ToolTip = percentage.ToString("n2") + "%",
                    Height = 18.0,
                    Margin = new Thickness(5.0, 1.0, 5.0, 1.0),
                    VerticalAlignment = VerticalAlignment.Center,
                };

			    ctlProgress.SetInnerPadding(new Thickness(0.0));

                if (fill != null)
                {
                    ctlProgress.SetBarFill(fill);
                }

                WpfUtil.AddToGrid(ctlProgress, _grid, 3, _grid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        void AddFilterButton(string tag, string toolTip)
        {
            // toolTip is a localization key here, so callers pass keys such as
            // "FilterColumnProfileTooltip", not display text.
            var btn = ControlFactory.CreateImageButton(Global.GetImageSource(FilterCommandConstants.FilterImageName), Localizer.Localize(toolTip), 24.0, 24.0, 16.0, 16.0, new Thickness(5.0, 0.0, 5.0, 0.0), null, HorizontalAlignment.Center, VerticalAlignment.Center, null, tag, btnFilter_Click);
            btn.ImageMargin = 1.0;
            WpfUtil.AddToGrid(btn, _grid, 2, _grid.RowDefinitions.Count - 1, 1, 1);
        }

        void AddSeparator()
        {
            _grid.AddGridRow(GridLength.Auto);

            var line = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Fill = Brushes.LightGray,
                Height = 1.0,
                Margin = new Thickness(5.0),
            };

            // The line spans all four grid columns.
            WpfUtil.AddToGrid(line, _grid, 0, _grid.RowDefinitions.Count - 1, 4, 1);
        }

        void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            var btn = (ImageButton)sender;
            var tag = (string)btn.Tag;
            
            if (tag == StrTextCount || tag == StrNumberCount || tag == StrBooleanCount || tag == StrErrorCount || tag == StrNullCount)
            {
                // Exactly one of the five flags is true, so the type filter keeps only the kind of
                // value whose row was clicked.
                ActionAccelerator.AddFilterByTypeAction(_columnName, tag == StrTextCount, tag == StrNumberCount, tag == StrBooleanCount, tag == StrErrorCount, tag == StrNullCount, false);
            }
            else if (tag == StrMinNumber)
            {
                // Filters on the exact minimum value from the stored profile, wrapped as a number
                // cell.
                ActionAccelerator.AddSelectionFilterAction(_columnName, Cell.NewNumber(_profile.MinNumber));
            }
            else if (tag == StrMaxNumber)
            {
                ActionAccelerator.AddSelectionFilterAction(_columnName, Cell.NewNumber(_profile.MaxNumber));
            }
            else
            {
                var expr = string.Empty;

                // The remaining tags map to expression templates filled with the column name and,
                // for text lengths, the profiled length.
                if (tag == StrIntegerCount)
                {
                    expr = string.Format(ExprIntegerCount, _columnName);
                }
                else if (tag == StrNonIntegerCount)
                {
                    expr = string.Format(ExprNonIntegerCount, _columnName);
                }
                else if (tag == StrDateCount)
                {
                    expr = string.Format(ExprDateCount, _columnName);
                }
                else if (tag == StrDateTimeCount)
                {
                    expr = string.Format(ExprDateTimeCount, _columnName);
                }
                else if (tag == StrMinTextLength)
                {
                    expr = string.Format(ExprMinTextLength, _columnName, _profile.MinTextLength);
                }
                else if (tag == StrMaxTextLength)
                {
                    expr = string.Format(ExprMaxTextLength, _columnName, _profile.MaxTextLength);
                }

                ActionAccelerator.AddExpressionFilterAction(expr);
            }

            // Raised after every branch, so listeners learn that a filter action has been added.
            OnFilterApplied();
        }

        /// <summary>
        /// Each call replaces any earlier run; because it is async void, exceptions other than
        /// cancellation are not caught here.
        /// </summary>
        public async void ShowData(ActionBase action, string columnName)
        {
            _columnName = columnName;

            // Cancelling before Clear stops an older run from adding rows to the grid after this
            // call has reset it.
            CancelAsync();
            Clear();
            Content = _scrollViewer;

            var dataset = action.FirstOutput;

            // Without a calculated dataset, a column name or a matching field, the method returns
            // and leaves the grid empty.
            if (!MetaDataset.IsCalculated(dataset) || string.IsNullOrEmpty(columnName))
            {
                return;
            }

            var fsField = dataset.Dataset.FindField(columnName);

            if (fsField == FSharpOption<Field>.None)
            {
                return;
            }

            _ctsProgress = new CancellationTokenSource();
            ShowProgressIndicator(_ctsProgress.Token);
            // Kept in a local so the lambda and the finally block use this run's token even after
            // a newer call replaces _cts.
            var cts = new CancellationTokenSource();

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                var field = fsField.Value;

                _cts = cts;

                // GetProfile runs on the thread pool; execution returns to the UI thread after the
                // await, where the grid can be changed.
                var profile = await Task.Run(() => field.GetProfile(cts.Token), cts.Token);
                // A profile that finished after this run was cancelled is thrown away here instead
                // of being drawn over a newer run's grid.
                cts.Token.ThrowIfCancellationRequested();

                _profile = profile;

                var format = field.MetaColumn.Format;

                // All percentages use the field's total length, so the type rows need not add up
                // to 100.
                AddItemWithPercentage(StrTextCount, _profile.TextCount, field.Length, fill: TextCountBrush, filterButtonToolTip: "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrNumberCount, _profile.NumCount, field.Length, fill: NumberCountBrush, filterButtonToolTip: "FilterColumnProfileTooltip");
                // Indents 15 and 30 nest the rows: integer, then date under it, then non-integer,
                // then date-time under that, which matches the subset rules of the date
                // expressions.
                AddItemWithPercentage(StrIntegerCount, _profile.IntegerCount, field.Length, 15, NumberCountBrush, "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrDateCount, _profile.DateCount, field.Length, 30, DateCountBrush, "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrNonIntegerCount, _profile.NonIntegerCount, field.Length, 15, NumberCountBrush, "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrDateTimeCount, _profile.DateTimeCount, field.Length, 30, DateCountBrush, "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrBooleanCount, _profile.BoolCount, field.Length, fill: BoolCountBrush, filterButtonToolTip: "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrErrorCount, _profile.ErrorCount, field.Length, fill: ErrorCountBrush, filterButtonToolTip: "FilterColumnProfileTooltip");
                AddItemWithPercentage(StrNullCount, _profile.NullCount, field.Length, fill: NullCountBrush, filterButtonToolTip: "FilterColumnProfileTooltip");
                AddSeparator();

                // With no text values the length rows show "N/A" and get no filter button, since
                // there is no length to filter on.
                if (_profile.TextCount > 0)
                {
                    AddItem(StrMinTextLength, _profile.MinTextLength.ToString(), true, 5, "FilterColumnProfileTooltip");
                    AddItem(StrMaxTextLength, _profile.MaxTextLength.ToString(), true, 5, "FilterColumnProfileTooltip");
                }
                else
                {
                    AddItem(StrMinTextLength, "N/A", false, 5, "FilterColumnProfileTooltip");
                    AddItem(StrMaxTextLength, "N/A", false, 5, "FilterColumnProfileTooltip");
                }

                AddSeparator();

                if (_profile.NumCount > 0)
                {
                    // Min and max are shown in the column's own number format, and they filter
                    // through the raw profile values.
                    AddItemWithTextBox(StrMinNumber, ContractsUtil.FormatNumber(_profile.MinNumber, format), 5, true, "FilterColumnProfileTooltip");
                    AddItemWithTextBox(StrMaxNumber, ContractsUtil.FormatNumber(_profile.MaxNumber, format), 5, true, "FilterColumnProfileTooltip");
                    // The sum may be absent from the profile and then shows "N/A"; it never gets a
                    // filter button.
                    AddItemWithTextBox(StrNumberSum, _profile.NumSum != null ? ContractsUtil.FormatNumber(_profile.NumSum.Value, format) : "N/A", 5, false, "FilterColumnProfileTooltip");
                }
                else
                {
                    AddItem(StrMinNumber, "N/A", false, 5, "FilterColumnProfileTooltip");
                    AddItem(StrMaxNumber, "N/A", false, 5, "FilterColumnProfileTooltip");
                    AddItem(StrNumberSum, "N/A", false, 5, "FilterColumnProfileTooltip");
                }

                // Cancels the pending delayed display and puts the grid back, in case the
                // indicator had already replaced the content.
                HideProgressIndicator();
                Content = _scrollViewer;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Restore the cursor unless a newer run has taken over, including after cancellation or an exception.
                if (_cts == cts)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        private async void ShowProgressIndicator(CancellationToken token)
        {
            try
            {
                // A profile that completes within 50 ms cancels this token first, so fast runs
                // never flash the indicator.
                await Task.Delay(50, token);

                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[] { _ctlProgress });
                    Content = _ctlProgress;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void HideProgressIndicator()
        {
            // Cancelling here stops ShowProgressIndicator if it has not yet swapped the content.
            _ctsProgress?.Cancel();
            WpfUtil.SetVisibility(false, new UIElement[] { _ctlProgress });
        }

        public void CancelAsync()
        {
            // Cancelling both sources stops the current profile and any pending progress display;
            // the disposed-or-not state of the sources is left as is.
            _cts?.Cancel();
            _ctsProgress?.Cancel();
        }

        public static Brush TextCountBrush { get; } = (Brush)new BrushConverter().ConvertFromString("#C92929");
        public static Brush NumberCountBrush { get; } = (Brush)new BrushConverter().ConvertFromString("#7455B3");
        public static Brush DateCountBrush { get; } = (Brush)new BrushConverter().ConvertFromString("#E09E1F");
        public static Brush BoolCountBrush { get; } = (Brush)new BrushConverter().ConvertFromString("#669D23");
        public static Brush ErrorCountBrush { get; } = (Brush)new BrushConverter().ConvertFromString("#FF0000");
        public static Brush NullCountBrush { get; } = (Brush)new BrushConverter().ConvertFromString("#3F5248");

        /// <summary>
        /// Raised on the UI thread after a filter button has added its action.
        /// </summary>
        public event EventHandler FilterApplied;
        protected virtual void OnFilterApplied() => FilterApplied?.Invoke(this, EventArgs.Empty);
    }
}
