/*
 * Shows a statistical profile of one column as a grid of labelled rows, with percentage bars for
 * type counts, text length and number ranges, and eye buttons that filter the main view.
 * ShowProfile cancels earlier work, computes the profile on a worker task, then fills the grid
 * through AddProgressBar, AddRowHeader, AddDoubleColumn and AddRowSeperator, each of which appends
 * one row. A separate 50 ms timer swaps in a placeholder label if computing is slow, and
 * HideNoValuesLabel stops it. The computed profile and column name are kept in fields so that
 * viewIcon_Click can turn a row's Tag into a filter request and raise ViewChanged.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using Morph.FSContracts;
using Morph.CSContracts;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Controls;
using System.Windows.Input;

namespace Views
{
	internal sealed class ExtraPanel : UserControl, IFilterHost
	{
		#region private members

		private TextBlockView _novaluesLabel;
		private Grid _profileGrid;
		private AutoScrollViewer _mainScrollViewer;
		/// <summary>
		/// Last computed profile; viewIcon_Click reads its min and max values from here, so it is
		/// assigned before any icon rows are built.
		/// </summary>
		private ColumnProfile _colProfile;
        /// <summary>
        /// Column being profiled; set at the start of ShowProfile and used in every filter request
        /// a view icon sends.
        /// </summary>
        private string _colName = string.Empty;
        private Brush _blueColor = WpfUtil.BrushFromString("#1982D2");
        private Brush _greenColor = WpfUtil.BrushFromString("#00CD68");
        private Brush _pinkColor = WpfUtil.BrushFromString("#FA2A55");
        private Brush _redColor = WpfUtil.BrushFromString("#E41B17");
        private Brush _yellowColor = WpfUtil.BrushFromString("#FFC600");
        private Brush _grayColor = WpfUtil.BrushFromString("#999999");

		/// <summary>
		/// Source for the running profile computation; replaced on each ShowProfile call and
		/// compared in its finally block to tell whether that call is still the latest one.
		/// </summary>
		private CancellationTokenSource _profileComputeCancelToken;
		/// <summary>
		/// Source for the delayed placeholder; cancelling it before 50 ms have passed keeps the
		/// placeholder from appearing at all.
		/// </summary>
		private CancellationTokenSource _fakeTimeoutToken;

		#endregion

		#region public events

		/// <summary>
		/// Raised after a view icon click has sent its filter request.
		/// </summary>
		public event EventHandler ViewChanged;

		#endregion

		public ExtraPanel()
		{
			this._novaluesLabel = new TextBlockView {
				Text = "No Values Yet... Compute your Profile in the Data Tab",
				BorderThickness = new Thickness(0)
			};

			// Four columns: label, value, view icon, and a star-sized column that the percentage
			// bars stretch across.
			this._profileGrid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
			WpfUtil.AddGridColumns(this._profileGrid, new GridLength[] {
				GridLength.Auto,
				GridLength.Auto,
				GridLength.Auto,
				new GridLength(1, GridUnitType.Star)
			});

			// The scroll viewer wrapping the grid is the panel's normal content; DelayWork may
			// swap it for the placeholder label.
			this._mainScrollViewer = ControlFactory.gju(this._profileGrid, false, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
			this.Content = this._mainScrollViewer;
		}

		/// <summary>
		/// Removes row definitions as well as children, because every Add method places its element
		/// at RowDefinitions.Count - 1; leftover definitions would push new rows below empty space.
		/// </summary>
		public void ClearMainGrid()
		{
			this._profileGrid.Children.Clear();
			this._profileGrid.RowDefinitions.Clear();
		}

		/// <summary>
		/// Appends a 24-pixel row with the name, given a trailing colon if it lacks one, in column
		/// 0 and the value text in column 1. The optional icon keeps the undecorated name as its
		/// Tag, which is what viewIcon_Click matches on.
		/// </summary>
		private void AddRowHeader(string name, String value, bool viewIcon, int leftMargin, string viewIconToolTip)
		{
			this._profileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
            WpfUtil.AddToGrid(ControlFactory.gjr(StringUtil.AppendIfNotEndsWith(name, ":", false), new Thickness(leftMargin, 0, 0, 0)
				, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false), this._profileGrid, 0, this._profileGrid.RowDefinitions.Count - 1, 1, 1);
			WpfUtil.AddToGrid(ControlFactory.gjr(value, new Thickness(5, 0, 0, 0)
				, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false), this._profileGrid, 1, this._profileGrid.RowDefinitions.Count - 1, 1, 1);

			if (viewIcon)
			{
				this.AddRowViewIcon(name, viewIconToolTip);
			}
		}

		/// <summary>
		/// Appends one row whose label and read-only right-aligned box span columns 0 and 1 through
		/// an inner grid; the label takes the remaining width so the fixed 100-pixel boxes line up.
		/// Needs the uiTextBox style to be reachable through FindResource.
		/// </summary>
		private void AddDoubleColumn(string name, object value, int leftMargin, bool viewIcon, string viewIconToolTip)
		{
			this._profileGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(24) });
			Grid upGrid = new Grid();
			WpfUtil.AddGridColumns(upGrid, new GridLength[]
			{
				new GridLength(1, GridUnitType.Star),
				GridLength.Auto,
			});
            WpfUtil.AddToGrid(ControlFactory.gjr(StringUtil.AppendIfNotEndsWith(name, ":", false)
                , new Thickness(leftMargin, 0, 0, 0)
				, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false), upGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(new System.Windows.Controls.TextBox {
				Text = value.ToString(),
				Margin = new Thickness(10, 0, 0, 0),
				VerticalAlignment = VerticalAlignment.Center,
				Width = 100,
				Height = 20,
				IsReadOnly = true,
				TextAlignment = TextAlignment.Right,
				Style = (Style)this.FindResource("uiTextBox")
			}, upGrid, 1, 0, 1, 1);
			WpfUtil.AddToGrid(upGrid, this._profileGrid, 0, this._profileGrid.RowDefinitions.Count - 1, 2, 1);

			if (viewIcon)
			{
				this.AddRowViewIcon(name, viewIconToolTip);
			}
		}

		/// <summary>
		/// Adds the header row with its count formatted with thousands separators, then a bar in
		/// column 3 showing count as a share of total. For count 25 and total 200 the bar value is
		/// 12.5 and its tooltip reads 12.50% (total values). With total 0 no bar is added, which
		/// avoids dividing by zero.
		/// </summary>
		private void AddProgressBar(string name, int count, int total, int barLeftMargin, Brush foreColor, string countText)
		{
			this.AddRowHeader(name, count.ToString("N0"), true, barLeftMargin, countText);

			if (total > 0)
			{
				double prc = (double)count / (double)total * 100;

				PercentageBar bar = new PercentageBar {
					Value = prc,
					ToolTip = prc.ToString("N2") + "% (total values)",
					Height = 18,
					Margin = new Thickness(5, 1, 5, 1),
					VerticalAlignment = VerticalAlignment.Center,
				};
				bar.SetBorderThickness(new Thickness(0));

				PercentageBar fgbar = bar;
				// A null brush leaves the bar with its own fill.
				if (foreColor != null)
				{
					fgbar.SetFillBrush(foreColor);
				}

				WpfUtil.AddToGrid(fgbar, this._profileGrid, 3, this._profileGrid.RowDefinitions.Count - 1, 1, 1);
			}
		}

		/// <summary>
		/// Puts an eye button in column 2 of the newest row; the Tag carries the row name, so the
		/// name strings passed in here and those tested in viewIcon_Click must match exactly.
		/// </summary>
		private void AddRowViewIcon(string name, string toolTip)
		{
            ImageButton viewIcon = new ImageButton {
				ToolTip = toolTip,
				Image = AppServices.gqx("eyeGray16.png"),
				Width = 24,
				Height = 24,
				ImageWidth = 16,
				ImageHeight = 16,
				ImageMargin = 1,
				Tag = name,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
				VerticalAlignment = System.Windows.VerticalAlignment.Center,
				Margin = new Thickness(5, 0, 5, 0)
			};

			viewIcon.Click += new System.Windows.RoutedEventHandler(this.viewIcon_Click);
			WpfUtil.AddToGrid(viewIcon, this._profileGrid, 2, this._profileGrid.RowDefinitions.Count - 1, 1, 1);
		}

		/// <summary>
		/// Adds an auto-height row holding a thin grey line across all four columns to split
		/// sections.
		/// </summary>
		private void AddRowSeperator()
		{
			this._profileGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			Rectangle rect = new Rectangle {
				HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
				Fill = Brushes.LightGray,
				Height = 1,
				Margin = new Thickness(5)
			};

			WpfUtil.AddToGrid(rect, this._profileGrid, 0, this._profileGrid.RowDefinitions.Count - 1, 4, 1);
		}

		/// <summary>
		/// Chooses a filter by the clicked row's name. The five type counts go to kgs with their
		/// one flag set, the min and max numbers go to kfy as number cells, and other names build a
		/// text filter for kgb. For column City with a shortest text of 3 characters, the
		/// min-length icon sends: column name City AND char = 3 AND type is text.
		/// </summary>
		private void viewIcon_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			string columnName = (string)((ImageButton)sender).Tag;

			bool isText = columnName == "Text Values Count";
			bool isNumeric = columnName == "Numeric Values Count";
			bool isBool = columnName == "Boolean Values Count";
			bool isErr = columnName == "Error Values Count";
			bool isNull = columnName == "Null Values Count";

            if (isText || isNumeric || isBool || isErr || isNull)
            {
                AppServices.gqg().kgs(this._colName, isText, isNumeric, isBool, isErr, isNull);
            }
            else if (columnName == "Min Number")
            {
                AppServices.gqg().kfy(this._colName, Cell.NewNumber(this._colProfile.MinNumber), false);
            }
            else if (columnName == "Max Number")
            {
                AppServices.gqg().kfy(this._colName, Cell.NewNumber(this._colProfile.MaxNumber), false);
            }
            else
            {
                string filter = string.Empty;

				if (columnName == "Integer Values Count")
				{
					filter = string.Format("column name {0} AND type is integer", this._colName);
				}
				else if (columnName == "Non Integer Values Count")
				{
					filter = string.Format("column name {0} AND type is double", this._colName);
				}
				else if (columnName == "Date Values Count")
				{
					filter = string.Format("column name {0} AND type is date", this._colName);
				}
				else if (columnName == "Date Time Values Count")
				{
					filter = string.Format("column name {0} AND type is date time", this._colName);
				}
                else if (columnName == "Min Character Length")
                {
                    filter = string.Format("column name {0} AND char = {1} AND type is text", this._colName, this._colProfile.MinTextLength);
                }
                else if (columnName == "Max Character Length")
                {
                    filter = string.Format("column name {0} AND char = {1} AND type is text", this._colName, this._colProfile.MaxTextLength);
                }

				AppServices.gqg().kgb(filter);
            }

            // Raised after every click, whichever branch ran.
            this.OnViewChanged();
		}

        /// <summary>
        /// Runs on the UI thread as async void, so callers cannot await it; a newer call stops this
        /// one through CancelWork. Returns with an empty grid when the dataset is not calculated,
        /// the name is empty, or the field is not found.
        /// </summary>
        public async void ShowProfile(Table tbl, MetaDataset shadow, string colName)
        {
            this._colName = colName;

            this.CancelWork();
            this.ClearMainGrid();
            // Restores the grid view in case an earlier call left the placeholder label showing.
            this.Content = this._mainScrollViewer;

            if (!MetaDataset.IsCalculated(shadow) || String.IsNullOrEmpty(this._colName))
            {
                return;
            }

            FSharpOption<Field> f = shadow.Dataset.FindField(this._colName);
            if (f == FSharpOption<Field>.None)
            {
                return;
            }

            //cancel token for spinner animation
            this._fakeTimeoutToken = new CancellationTokenSource();
            // Not awaited: the placeholder appears after 50 ms unless HideNoValuesLabel cancels it
            // first.
            this.DelayWork(this._fakeTimeoutToken.Token);
            var cts = new CancellationTokenSource();

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Field field = f.Value;
                // Stored so that CancelWork from a later call can stop this computation.
                this._profileComputeCancelToken = cts;
                // The profile is computed off the UI thread; the continuation after the await
                // resumes on the UI thread, which the grid updates below need.
                ColumnProfile prof = await System.Threading.Tasks.Task.Run<ColumnProfile>(() =>
                {
                    return field.GetProfile(cts.Token);
                }, cts.Token);
                // A profile can still come back after cancellation, so this drops a superseded
                // call's result before it touches the shared fields or the grid.
                cts.Token.ThrowIfCancellationRequested();

                this._colProfile = prof;

                Morph.CSContracts.Column column = tbl.Columns.FindByKey(this._colName);
                // With no matching table column the default format is used to render numbers.
                ColumnFormat columnFormat = column != null ? column.Format : default(ColumnFormat);
                // Each bar is measured against the field's full length. Left margins of 5, 15 and
                // 30 indent a row beneath the rows above it.
                this.AddProgressBar("Text Values Count", this._colProfile.TextCount, field.Length, 5, this._blueColor, "(total values)");
                this.AddProgressBar("Numeric Values Count", this._colProfile.NumCount, field.Length, 5, this._greenColor, "(view only rows with this value)");
                this.AddProgressBar("Integer Values Count", this._colProfile.IntegerCount, field.Length, 15, this._greenColor, "(view only rows with this value)");
                this.AddProgressBar("Date Values Count", this._colProfile.DateCount, field.Length, 30, this._pinkColor, "(view only rows with this value)");
                this.AddProgressBar("Non Integer Values Count", this._colProfile.NonIntegerCount, field.Length, 15, this._greenColor, "(view only rows with this value)");
                this.AddProgressBar("Date Time Values Count", this._colProfile.DateTimeCount, field.Length, 30, this._pinkColor, "(view only rows with this value)");
                this.AddProgressBar("Boolean Values Count", this._colProfile.BoolCount, field.Length, 5, this._yellowColor, "(view only rows with this value)");
                this.AddProgressBar("Error Values Count", this._colProfile.ErrorCount, field.Length, 5, this._redColor, "(view only rows with this value)");
                this.AddProgressBar("Null Values Count", this._colProfile.NullCount, field.Length, 5, this._grayColor, "(view only rows with this value)");

                this.AddRowSeperator();
                // Length rows only get view icons when text values exist; otherwise they read N/A.
                if (this._colProfile.TextCount > 0)
                {
                    this.AddRowHeader("Min Character Length", this._colProfile.MinTextLength.ToString(), true, 5, "(view only rows with this value)");
                    this.AddRowHeader("Max Character Length", this._colProfile.MaxTextLength.ToString(), true, 5, "(view only rows with this value)");
                }
                else
                {
                    this.AddRowHeader("Min Character Length", "N/A", false, 5, "(view only rows with this value)");
                    this.AddRowHeader("Max Character Length", "N/A", false, 5, "(view only rows with this value)");
                }

                this.AddRowSeperator();
                if (this._colProfile.NumCount > 0)
                {
                    this.AddDoubleColumn("Min Number", ContractsUtil.FormatNumber(this._colProfile.MinNumber, columnFormat, null), 5, true, "(view only rows with this value)");
                    this.AddDoubleColumn("Max Number", ContractsUtil.FormatNumber(this._colProfile.MaxNumber, columnFormat, null), 5, true, "(view only rows with this value)");
                    // Sum is shown without a view icon; viewIcon_Click has no case for it.
                    this.AddDoubleColumn("Sum", ContractsUtil.FormatNumber(this._colProfile.NumSum, columnFormat, null), 5, false, "(view only rows with this value)");

                }
                else
                {
                    this.AddRowHeader("Min Number", "N/A", false, 5, "(view only rows with this value)");
                    this.AddRowHeader("Max Number", "N/A", false, 5, "(view only rows with this value)");
                    this.AddRowHeader("Sum", "N/A", false, 5, "(view only rows with this value)");
                }

                //cancel 'fake' spinner
                this.HideNoValuesLabel();
                this.Content = this._mainScrollViewer;
            }
            catch (OperationCanceledException) { }
            finally
            {
                // Only the call whose token is still current resets the cursor, so a superseded
                // call does not clear the wait cursor of the call that replaced it.
                if (this._profileComputeCancelToken == cts)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Waits 50 ms and then shows the placeholder label in place of the grid. Cancelling during
        /// the delay ends it through the caught exception, and the check after the delay covers
        /// cancellation arriving just as it completes.
        /// </summary>
        private async void DelayWork(CancellationToken c)
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(50, c);
                if (!c.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[] { this._novaluesLabel });
                    this.Content = this._novaluesLabel;
                }
            }
            catch (OperationCanceledException) { }
        }

        private void HideNoValuesLabel()
        {
            if (this._fakeTimeoutToken != null) { this._fakeTimeoutToken.Cancel(); }
            WpfUtil.SetVisibility(false, new UIElement[] { this._novaluesLabel });
        }

        /// <summary>
        /// Cancels both the running computation and the pending placeholder; either source is still
        /// null before the first profile.
        /// </summary>
        public void CancelWork()
        {
            if (this._profileComputeCancelToken != null) { this._profileComputeCancelToken.Cancel(); }
            if (this._fakeTimeoutToken != null) { this._fakeTimeoutToken.Cancel(); }
        }
        public void RefreshView()
        {
        }
        public bool CanRefresh()
        {
            return true;
        }
        /// <summary>
        /// The null-conditional call skips raising when no handler is attached.
        /// </summary>
        protected void OnViewChanged()
        {
            this.ViewChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
