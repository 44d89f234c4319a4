/*
 * Builds a scrollable four-column grid that summarizes one column's values: counts by value type
 * with percentage bars, the shortest and longest text lengths, and the number minimum, maximum and
 * sum. ShowData cancels any earlier run and computes the profile on a background task. It then
 * appends rows through AddItem, AddItemWithPercentage and AddItemWithTextBox, and each of these
 * may add a filter button. Every filter button carries its localized row label as its tag.
 * btnFilter_Click matches that tag against the same label fields to choose a type, selection or
 * expression filter, then raises FilterApplied. The click handler reads _profile and _columnName,
 * which the last completed ShowData run set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Workflow.FilterProfileColumn
{
    /// <summary>
    /// User control displaying profile statistics for a selected column.
    /// </summary>
    internal class ColumnProfileControl : UserControl, IFilterHost
    {
        #region Fields

        /// <summary>
        /// Expression templates in which {0} is the column name in brackets. The isnumber guard
        /// makes every non-number evaluate to false, and round(x, 0) = x separates whole numbers
        /// from fractional ones.
        /// </summary>
        public const string ExprIntegerCount = "if(isnumber([{0}]), round([{0}], 0) = [{0}], false())";
        public const string ExprNonIntegerCount = "if(isnumber([{0}]), round([{0}], 0) != [{0}], false())";
        /// <summary>
        /// Date rows count whole numbers inside the fixed range written here, and date-time rows
        /// count fractional numbers in that range. So date values are a subset of integers, and
        /// date-time values a subset of non-integers.
        /// </summary>
        public const string ExprDateCount = "if(isnumber([{0}]), [{0}] >= #1920-01-01 and [{0}] < #2120-01-01 and round([{0}], 0) = [{0}], false())";
        public const string ExprDateTimeCount = "if(isnumber([{0}]), [{0}] >= #1920-01-01 and [{0}] < #2120-01-01 and round([{0}], 0) != [{0}], false())";
        /// <summary>
        /// {1} is a text length taken from the profile. The filter keeps non-error, non-empty cells
        /// whose length equals exactly that value.
        /// </summary>
        public const string ExprMinTextLength = "if(not iserror([{0}]), len([{0}]) = {1} and [{0}] != empty(), false())";
        public const string ExprMaxTextLength = "if(not iserror([{0}]), len([{0}]) = {1} and [{0}] != empty(), false())";

        /// <summary>
        /// Localized row labels. They also serve as the filter buttons' tags, so each label must
        /// stay distinct for btnFilter_Click to tell the rows apart.
        /// </summary>
        private readonly string StrTextCount;
        private readonly string StrNumberCount;
        private readonly string StrBooleanCount;
        private readonly string StrErrorCount;
        private readonly string StrNullCount;
        private readonly string StrIntegerCount;
        private readonly string StrNonIntegerCount;
        private readonly string StrDateCount;
        private readonly string StrDateTimeCount;
        private readonly string StrMinNumber;
        private readonly string StrMaxNumber;
        private readonly string StrNumberSum;
        private readonly string StrMinTextLength;
        private readonly string StrMaxTextLength;

        private readonly ProgressIndicator _ctlProgress;
        private readonly Grid _grid;
        private readonly ScrollHost _scrollViewer;

        /// <summary>
        /// Profile from the last completed run. The click handler reads its min and max values.
        /// </summary>
        private ColumnProfile? _profile;
        /// <summary>
        /// Token source of the current profile run. The finally block in ShowData compares against
        /// it to detect whether a newer run has taken over.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Cancels the delayed display of the progress indicator.
        /// </summary>
        private CancellationTokenSource? _ctsProgress;
        private string _columnName = string.Empty;

        #endregion

        #region Public interface

        public ColumnProfileControl()
        {
			_ctlProgress = new ProgressIndicator() { Text = Localizer.Localize("Loading..."), BorderThickness = new Thickness(0) };

			StrMaxTextLength = Localizer.Localize("Max. Text Length");
			StrMinTextLength = Localizer.Localize("Min. Text Length");
            StrNumberSum = Localizer.Localize("Number Sum");
			StrMaxNumber = Localizer.Localize("Max. Number");
			StrMinNumber = Localizer.Localize("Min. Number");
			StrDateTimeCount = Localizer.Localize("Date time count");
			StrDateCount = Localizer.Localize("Date count");
			StrNonIntegerCount = Localizer.Localize("Non-integer count");
			StrIntegerCount = Localizer.Localize("Integer count");
			StrNullCount = Localizer.Localize("Empty count");
			StrErrorCount = Localizer.Localize("Error count");
			StrBooleanCount = Localizer.Localize("Boolean count");
			StrNumberCount = Localizer.Localize("Number count");
			StrTextCount = Localizer.Localize("Text count");

            _grid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
			// Grid columns hold, in order: the label, the value, the filter button, and the
			// percentage bar, which takes the remaining width.
			WpfUtil.AddGridColumns(_grid, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));

			_scrollViewer = ControlFactory.CreateContentScroller(_grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            Content = _scrollViewer;
        }

		/// <summary>
		/// Removes all rows and their controls so that the next profile starts from an empty grid.
		/// </summary>
		public void Clear()
		{
			_grid.Children.Clear();
			_grid.RowDefinitions.Clear();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Appends one 24-pixel row with a label and a value. A colon is added to the label only if
        /// it lacks one. The row index is always the last row just added, so the filter button
        /// lands on the same row. The left parameter indents the label to show nesting.
        /// </summary>
        private void AddItem(string text, string value, bool canFilter = true, int left = 5, string filterButtonToolTip = "Filter")
        {
			WpfUtil.AddGridRow(_grid, new GridLength(24));
			WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(StringUtil.AppendIfNotEndsWith(text, ":"), new Thickness(left, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
				_grid, 0, _grid.RowDefinitions.Count - 1, 1, 1);
			WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(value, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
				_grid, 1, _grid.RowDefinitions.Count - 1, 1, 1);

			if (canFilter)
			{
                AddFilterButton(text, filterButtonToolTip);
            }
        }

        /// <summary>
        /// The label and a read-only, right-aligned text box share an inner grid that spans columns
        /// 0 and 1. Users can select and copy the number from the text box.
        /// </summary>
        private void AddItemWithTextBox(string text, object value, int left = 5, bool addFilterButton = true, string filterButtonToolTip = "Filter")
        {
            WpfUtil.AddGridRow(_grid, new GridLength(24));

            var innerGrid = new Grid();
            WpfUtil.AddGridColumns(innerGrid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(StringUtil.AppendIfNotEndsWith(text, ":"), new Thickness(left, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null),
                innerGrid, 0, 0, 1, 1);

            var txtValue = ControlFactory.CreateTextBox(value.ToString(), 100, 20, new Thickness(10, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
            txtValue.IsReadOnly = true;
            txtValue.TextAlignment = TextAlignment.Right;
            WpfUtil.AddToGrid(txtValue, innerGrid, 1, 0, 1, 1);
            WpfUtil.AddToGrid(innerGrid, _grid, 0, _grid.RowDefinitions.Count - 1, 2, 1);

            if (addFilterButton)
            {
                AddFilterButton(text, filterButtonToolTip);
            }
        }

		/// <summary>
		/// The bar shows value as a percentage of total. For example, 25 of 200 gives 12.5, with
		/// the tooltip "12.5%".
		/// </summary>
		private void AddItemWithPercentage(string text, int value, int total, int left = 5, Brush fill = null, string filterButtonToolTip = "Filter")
		{
			AddItem(text, value.ToString("n0"), true, left, filterButtonToolTip);

			// With no rows there is no bar, which also avoids dividing by zero.
			if (total > 0)
			{
				var val = ((double)value / total) * 100;
				var progBar = new BarIndicator
				{
					Value = val,
					ToolTip = val.ToString("0.##") + "%",
					Height = 18,
					Margin = new Thickness(5, 1, 5, 1),
					VerticalAlignment = VerticalAlignment.Center
                };
				progBar.SetBorderThickness(new Thickness(0));

				if (fill != null)
				{
					progBar.SetFillBrush(fill);
				}

				WpfUtil.AddToGrid(progBar, _grid, 3, _grid.RowDefinitions.Count - 1, 1, 1);
			}
		}

        /// <summary>
        /// The button goes into column 2 of the newest row. The untranslated text it receives
        /// serves as its tag, so btnFilter_Click can compare it against the label fields.
        /// </summary>
        private void AddFilterButton(string tag, string toolTip)
        {
			var img = Global.GetImageSource("Filter.png");
			var btnFilter = ControlFactory.CreateImageButton(img, Localizer.Localize(toolTip), 24, 24, 16, 16,
				new Thickness(5, 0, 5, 0), null, null, true, HorizontalAlignment.Center, VerticalAlignment.Center, null, tag, btnFilter_Click);
			btnFilter.ImageMargin = 1;

			WpfUtil.AddToGrid(btnFilter, _grid, 2, _grid.RowDefinitions.Count - 1, 1, 1);
		}

		private void AddSeparator()
		{
            WpfUtil.AddGridRow(_grid, GridLength.Auto);

			var separator = new Rectangle();
			separator.HorizontalAlignment = HorizontalAlignment.Stretch;
			separator.Fill = Brushes.LightGray;
			separator.Height = 1;
			separator.Margin = new Thickness(5);

            // Spans all four columns as a thin horizontal divider.
            WpfUtil.AddToGrid(separator, _grid, 0, _grid.RowDefinitions.Count - 1, 4, 1);
        }

		private void btnFilter_Click(object sender, RoutedEventArgs e)
		{
			var tag = ((ImageButton)sender).Tag as string;
			string expr;

			// Type-count rows map to a filter by value type. Exactly one of the five flags is
			// true, matching the clicked row.
			if (tag == StrTextCount || tag == StrNumberCount || tag == StrBooleanCount || tag == StrErrorCount || tag == StrNullCount)
			{
				ActionAccelerator.AddFilterByTypeAction(_columnName, tag == StrTextCount, tag == StrNumberCount, tag == StrBooleanCount, tag == StrErrorCount, tag == StrNullCount);
			}
			else if (tag == StrMinNumber)
			{
				// Min and max number rows filter on cells equal to the profiled value.
				ActionAccelerator.AddSelectionFilterAction(_columnName, Cell.NewNumber(_profile.MinNumber));
			}
			else if (tag == StrMaxNumber)
			{
				ActionAccelerator.AddSelectionFilterAction(_columnName, Cell.NewNumber(_profile.MaxNumber));
			}
			else
			{
				// The remaining rows build a text expression from the templates. Each template
				// receives the column name, and the text length rows also receive the length from
				// the profile.
				expr = string.Empty;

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

			// Raised after any of the three filter actions is added.
			OnFilterApplied();
		}

		/// <summary>
		/// The method is async void and runs on the UI thread. Only cancellation is caught here.
		/// </summary>
		public async void ShowData(ActionBase action, string columnName)
        {
			_columnName = columnName;
            // Stops any previous profile run and its pending progress display before the grid is
            // rebuilt.
            Cancel();
            this.Clear();
            // Restores the scroller in case a previous run's progress indicator replaced the
            // content.
            this.Content = _scrollViewer;

            var firstOutput = action.FirstOutput;

			// Nothing is shown for an output that has not been calculated, or when no column name
			// was given.
			if (!MetaDataset.IsCalculated(firstOutput) || string.IsNullOrEmpty(columnName))
			{
				return;
			}

            var field = firstOutput.Dataset.FindField(columnName);

			if (field == Microsoft.FSharp.Core.FSharpOption<Field>.None)
			{
				return;
			}

            // The indicator appears only if the profile takes longer than the short delay in
            // ShowProgressIndicator.
            _ctsProgress = new CancellationTokenSource();
			ShowProgressIndicator(_ctsProgress.Token);
			var cts = new CancellationTokenSource();

            try
            {
				Mouse.OverrideCursor = Cursors.Wait;

				var column = field.Value;
				// Publishing this run's source lets the next call to Cancel stop it.
				_cts = cts;
                var profile = await Task.Run(() => column.GetProfile(cts.Token), cts.Token);
                // A run cancelled after Task.Run finished must not add rows to a grid that a newer
                // run now owns.
                cts.Token.ThrowIfCancellationRequested();
                _profile = profile;
                var format = column.MetaColumn.Format;

                AddItemWithPercentage(StrTextCount, _profile.TextCount, column.Length, fill: TextCountBrush);
                AddItemWithPercentage(StrNumberCount, _profile.NumCount, column.Length, fill: NumberCountBrush);
                // Integer and non-integer counts are indented under the number count. Date and
                // date-time counts are indented one level further, under the integer and
                // non-integer rows they belong to.
                AddItemWithPercentage(StrIntegerCount, _profile.IntegerCount, column.Length, 15, fill: NumberCountBrush);
                AddItemWithPercentage(StrDateCount, _profile.DateCount, column.Length, 30, fill: DateCountBrush);
                AddItemWithPercentage(StrNonIntegerCount, _profile.NonIntegerCount, column.Length, 15, fill: NumberCountBrush);
                AddItemWithPercentage(StrDateTimeCount, _profile.DateTimeCount, column.Length, 30, fill: DateCountBrush);
                AddItemWithPercentage(StrBooleanCount, _profile.BoolCount, column.Length, fill: BoolCountBrush);
                AddItemWithPercentage(StrErrorCount, _profile.ErrorCount, column.Length, fill: ErrorCountBrush);
                AddItemWithPercentage(StrNullCount, _profile.NullCount, column.Length, fill: NullCountBrush);

                this.AddSeparator();

                // Without text values, the length extremes carry no meaning, so dashes are shown
                // and no filter button is added.
                if (_profile.TextCount > 0)
                {
                    AddItem(StrMinTextLength, _profile.MinTextLength.ToString(), true);
                    AddItem(StrMaxTextLength, _profile.MaxTextLength.ToString(), true);
                }
                else
                {
                    AddItem(StrMinTextLength, "-", false);
                    AddItem(StrMaxTextLength, "-", false);
                }

                this.AddSeparator();

                if (_profile.NumCount > 0)
                {
                    AddItemWithTextBox(StrMinNumber, _profile.MinNumber.FormatNumber(format));
                    AddItemWithTextBox(StrMaxNumber, _profile.MaxNumber.FormatNumber(format));
                    // The sum is nullable and falls back to a dash. The sum row never gets a
                    // filter button, because btnFilter_Click has no branch for it.
                    AddItemWithTextBox(StrNumberSum, _profile.NumSum?.FormatNumber(format) ?? "-", addFilterButton: false);
                }
                else
                {
                    AddItem(StrMinNumber, "-", false);
                    AddItem(StrMaxNumber, "-", false);
                    AddItem(StrNumberSum, "-", false);
                }

                // Cancels a pending delayed show and hides the indicator, then puts the results
                // back as the content.
                HideProgressIndicator();
                this.Content = _scrollViewer;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The wait cursor is reset on every path, including cancellation, unless a newer
                // run has taken over.
                if (_cts == cts)
                {
                    Mouse.OverrideCursor = null;
                }
            }
		}

        /// <summary>
        /// The short delay keeps fast profiles from flashing the indicator. The cancellation check
        /// after the delay stops a finished or superseded run from replacing the results.
        /// </summary>
        private async void ShowProgressIndicator(CancellationToken token)
        {
            try
            {
                await Task.Delay(50, token);

                if (!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, _ctlProgress);
                    this.Content = _ctlProgress;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Cancelling the token first keeps a pending ShowProgressIndicator from showing the
        /// indicator after this call.
        /// </summary>
        private void HideProgressIndicator()
        {
            _ctsProgress?.Cancel();
            WpfUtil.SetVisibility(false, _ctlProgress);
        }

        /// <summary>
        /// Cancels both the profile computation and the delayed progress display of the current
        /// run.
        /// </summary>
        public void Cancel()
        {
            _cts?.Cancel();
            _ctsProgress?.Cancel();
        }

        #endregion

        #region Brushes

        /// <summary>
        /// Fill colours for the percentage bars. Related counts share a colour, so the number,
        /// integer and non-integer bars match.
        /// </summary>
        public static Brush TextCountBrush { get; } = Brushes.LightSkyBlue;
        public static Brush NumberCountBrush { get; } = Brushes.LightSalmon;
        public static Brush DateCountBrush { get; } = Brushes.Khaki;
        public static Brush BoolCountBrush { get; } = Brushes.PaleVioletRed;
        public static Brush ErrorCountBrush { get; } = Brushes.DarkSalmon;
        public static Brush NullCountBrush { get; } = Brushes.Thistle;

        #endregion

        #region Events

        /// <summary>
        /// Raised after a filter button adds a filter action.
        /// </summary>
        public event EventHandler? FilterApplied;

		/// <summary>
		/// Raises the <see cref="FilterApplied" /> event.
		/// </summary>
		protected virtual void OnFilterApplied()
		{
			FilterApplied?.Invoke(this, EventArgs.Empty);
		}

        #endregion
    }
}
