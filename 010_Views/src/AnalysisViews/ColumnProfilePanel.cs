/*
 * Shows a profile of one column of a calculated dataset as a grid of rows: counts per value kind
 * with proportional bars, text-length bounds, and numeric min, max and sum. LoadProfileAsync
 * cancels any earlier load, clears the grid, computes the profile on a worker thread, then builds
 * the rows in order through the Add helpers, which all write into the grid's last row definition.
 * While the calculation runs, a delayed toggle can swap the content to a message box, and a
 * finished load restores the scroll view. Bolt buttons on rows run column filter actions using the
 * stored column name and profile, then raise ProfileChanged.
 */
using Microsoft.FSharp.Core;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AnalysisViews
{
    sealed class ColumnProfilePanel : UserControl, IProfileView
    {
        /// <summary>
        /// Shown in place of the scroll viewer only when a calculation outlasts the short delay in
        /// msgToggleCheck.
        /// </summary>
        readonly HeaderTextBox msgTextBlock;
        /// <summary>
        /// Four columns: label, value, filter button, and a star-sized column that holds the share
        /// bar.
        /// </summary>
        readonly Grid grid;
        readonly ProfileScrollHost scrollViewer;

        /// <summary>
        /// Column name and profile of the latest load, read by btnClickFunc when a row button is
        /// clicked.
        /// </summary>
        string colName = String.Empty;
        ColumnProfile colProfile;
        /// <summary>
        /// One source per load for the calculation and one for the message toggle; CancelPending
        /// cancels both so that a newer load supersedes the pending one.
        /// </summary>
        CancellationTokenSource profileCalcCancelSource, msgToggleCancelSource;

        public ColumnProfilePanel()
        {
            this.msgTextBlock = new HeaderTextBox { Text = Lng.ElemStrSprln, BorderThickness = new Thickness(0) };
            this.grid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
            WpfUtil.AddGridColumns(grid, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
            this.scrollViewer = MenuItemFactory.newScrollViewer(grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            this.Content = scrollViewer;
        }
        #region Brush palettes

        static readonly Brush TextPalette = (Brush)Application.Current.FindResource("SafeText");
        static readonly Brush NumberPalette = (Brush)Application.Current.FindResource("SafeNum");
        static readonly Brush DatePalette = (Brush)Application.Current.FindResource("SafeDate");
        static readonly Brush BoolPalette = (Brush)Application.Current.FindResource("SafeDateTime");
        static readonly Brush ErrorPalette = (Brush)Application.Current.FindResource("SafeBool");
        static readonly Brush NullPalette = (Brush)Application.Current.FindResource("ErrorLine");
        public static Brush GetTextBrush() { return TextPalette; }
        public static Brush GetNumberBrush() { return NumberPalette; }
        public static Brush GetDateBrush() { return DatePalette; }
        public static Brush GetBoolBrush() { return BoolPalette; }
        public static Brush GetErrorBrush() { return ErrorPalette; }
        public static Brush GetNullBrush() { return NullPalette; }

        #endregion

        /// <summary>
        /// Removes both the elements and the row definitions, so the next Add call starts again at
        /// row index 0.
        /// </summary>
        public void ClearRows()
        {
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Appends a fixed 24-pixel row and places label and value in columns 0 and 1 of that new
        /// last row; the label gets a trailing colon only if it does not already end with one.
        /// </summary>
        void AddTextRow(string label, string value, bool hasMemberFilterBtns, int leftMargin, string tooltip)
        {
            WpfUtil.AddGridRow(grid, new GridLength(24), null);
            WpfUtil.AddToGrid(MenuItemFactory.SimpleTextBlock(StringUtil.AppendIfNotEndsWith(label, ":", false), new Thickness(leftMargin, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center), grid, 0, grid.RowDefinitions.Count - 1, 1, 1);
            WpfUtil.AddToGrid(MenuItemFactory.SimpleTextBlock(value, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center), grid, 1, grid.RowDefinitions.Count - 1, 1, 1);
            // The label doubles as the button's Tag, which btnClickFunc matches to pick the filter
            // action.
            if (hasMemberFilterBtns) { AddMemberFilterBtns(label, tooltip); }
        }

        /// <summary>
        /// The value sits in a read-only, right-aligned text box so it can be selected and copied;
        /// value must not be null, because ToString is called on it.
        /// </summary>
        void AddCopyableRow(string label, object value, int leftMargin, bool hasMemberFilterBtns, string tooltip)
        {
            WpfUtil.AddGridRow(grid, new GridLength(24), null);

            var panel = new Grid();
            WpfUtil.AddGridColumns(panel, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddToGrid(MenuItemFactory.SimpleTextBlock(StringUtil.AppendIfNotEndsWith(label, ":", false), new Thickness(leftMargin, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center), panel, 0, 0, 1, 1);

            var textBox = MenuItemFactory.SimpleTextBox(value.ToString(), 100, 20, new Thickness(10, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center);
            textBox.IsReadOnly = true;
            textBox.TextAlignment = TextAlignment.Right;
            WpfUtil.AddToGrid(textBox, panel, 1, 0, 1, 1);

            // The inner panel spans grid columns 0 and 1, leaving column 2 free for the optional
            // filter button.
            WpfUtil.AddToGrid(panel, grid, 0, grid.RowDefinitions.Count - 1, 2, 1);

            if (hasMemberFilterBtns) { AddMemberFilterBtns(label, tooltip); }
        }

        /// <summary>
        /// Every count row gets a filter button. The bar shows value as a share of maxValue: for
        /// value 25 and maxValue 200 the bar is at 12.5 with tooltip "12.5%".
        /// </summary>
        void AddIntRow(string label, int value, int maxValue, int indent, Brush bgcolor, string tooltip)
        {
            AddTextRow(label, value.ToString("N0"), true, indent, tooltip);

            // maxValue is the column length, so an empty column adds the text row but no bar.
            if (maxValue > 0) //Guard against div by zero.
            {
                var percentFull = ((double)value / (double)maxValue) * 100;

                var progressBar = new ShareBar
                {
                    Value = percentFull, ToolTip = percentFull.ToString("N1") + "%",
                    Height = 18, Margin = new Thickness(5, 1, 5, 1), VerticalAlignment = VerticalAlignment.Center,
                };
                progressBar.SetBorderColor(new Thickness(0));

                if (bgcolor != null) { progressBar.SetBackgroundColor(bgcolor); }

                WpfUtil.AddToGrid(progressBar, grid, 3, grid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        void AddMemberFilterBtns(string label, string tooltip)
        {
            var btn = MenuItemFactory.SimpleImageButton(AppHost.Path2Image(Path_MondayIcons.bolt_Path), tooltip, 24, 24, 16, 16, new Thickness(5, 0, 5, 0), null,
                System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, btnClickFunc);
            btn.ImageMargin = 1;
            btn.Tag = label;
            // Column 2 of the row just added by the caller, so this must run right after that row
            // is created.
            WpfUtil.AddToGrid(btn, grid, 2, grid.RowDefinitions.Count - 1, 1, 1);
        }

        /// <summary>
        /// An auto-height row whose 1-pixel rectangle spans all four columns to separate the row
        /// groups.
        /// </summary>
        void AddHRule()
        {
            WpfUtil.AddGridRow(grid, GridLength.Auto, null);
            WpfUtil.AddToGrid(new Rectangle { HorizontalAlignment = HorizontalAlignment.Stretch, Fill = Brushes.LightGray, Height = 1, Margin = new Thickness(5) }, grid, 0, grid.RowDefinitions.Count - 1, 4, 1);
        }

        /// <summary>
        /// The clicked button's Tag holds the row label, compared against each localized label to
        /// choose an action.
        /// </summary>
        void btnClickFunc(object sender, RoutedEventArgs args)
        {
            var setToken = (string)((ImageButton)sender).Tag;

            bool isText = setToken == Lng.ElemStrStr;
            bool isNum = setToken == Lng.ElemStrNum;
            bool isBool = setToken == Lng.ElemStrBool;
            bool isErr = setToken == Lng.ElemStrErr;
            bool isNull = setToken == Lng.ElemStrNull;

            // Any of the five kind labels sets a type filter on the column, with a flag for each
            // kind and only the matching one true.
            if (isText | isNum | isBool | isErr | isNull) //Filters by data type
            {
                ColumnFilterActions.setColTypeCallout(colName, isText, isNum, isBool, isErr, isNull, false);
            }
            else if (setToken == Lng.ElemStrMin) //Filters min num/val.
            {
                // Min and max buttons exist only when NumCount is above zero, so colProfile is
                // then from the same load that built these rows.
                ColumnFilterActions.setColVal(colName, Cell.NewNumber(colProfile.MinNumber), false);
            }
            else if (setToken == Lng.ElemStrMax) //Filters max num/val.
            {
                ColumnFilterActions.setColVal(colName, Cell.NewNumber(colProfile.MaxNumber), false);
            }
            else
            {
                // A label that matches none of the cases below leaves the fragment empty, and that
                // empty string is still passed on.
                string inFrag = String.Empty;
                if (setToken == Lng.ElemStrInt)
                {
                    // Each fragment wraps the column name in square brackets inside an expression
                    // that is placed via setFunctionClipboard instead of filtering directly.
                    inFrag = $"Str.Length([{colName}])";
                }
                else if (setToken == Lng.ElemStrDt)
                {
                    inFrag = $"Date.Date(Date.Set(2016, 02, 16), [{colName}])";
                }
                else if (setToken == Lng.ElemStrDate)
                {
                    inFrag = $"Date.DateTime(Date.Set(2016, 02, 16), [{colName}])";
                }
                else if (setToken == Lng.ElemStrDateTime)
                {
                    inFrag = $"Math.Mod(15, [{colName}])";
                }
                else if (setToken == Lng.ElemStrMinStrLen)
                {
                    // The length bounds come from the stored profile, so these fragments reflect
                    // the most recent completed load.
                    inFrag = $"Str.Length([{colName}]) <= {colProfile.MinTextLength}";
                }
                else if (setToken == Lng.ElemStrMaxStrLen)
                {
                    inFrag = $"Str.Length([{colName}]) >= {colProfile.MaxTextLength}";
                }

                ColumnFilterActions.setFunctionClipboard(inFrag);
            }

            // Raised after every click, whichever branch ran.
            OnProfileChanged();
        }

        /// <summary>
        /// Runs on the UI thread up to the await and continues there afterwards. The column name is
        /// stored even when nothing gets shown, and the grid is cleared first, so an uncalculated
        /// output, an empty name or a missing field leaves an empty panel.
        /// </summary>
        public async void LoadProfileAsync(ActionBase context, string columnName)
        {
            this.colName = columnName;
            CancelPending();
            ClearRows();
            // Resets the content in case an earlier load left the message box showing.
            this.Content = this.scrollViewer;

            var firstOut = context.FirstOutput;
            if (MetaDataset.IsCalculated(firstOut) && !String.IsNullOrEmpty(columnName))
            {
                var colRes = firstOut.Dataset.FindField(columnName);
                if (colRes != FSharpOption<Field>.None)
                {
                    // Starts the delayed message toggle before the calculation, so a fast
                    // calculation cancels it before the message ever appears.
                    this.msgToggleCancelSource = new CancellationTokenSource();
                    msgToggleCheck(msgToggleCancelSource.Token);
                    var calcSource = new CancellationTokenSource();

                    try
                    {
                        // The wait cursor is set for the whole calculation and is cleared in the
                        // finally block.
                        Mouse.OverrideCursor = Cursors.Wait;
                        var col = colRes.Value;
                        this.profileCalcCancelSource = calcSource;
                        // The token is taken from this load's source before the task starts, so a
                        // later load replacing the field does not change it. The same token is
                        // passed to Task.Run, so a
                        // cancel before the task starts ends the await with
                        // OperationCanceledException.
                        var calcToken = profileCalcCancelSource.Token;
                        var cpTask = Task.Run(() => col.GetProfile(calcToken), calcToken);
                        var profile = await cpTask;
                        // Stops here if a newer load cancelled this one after the profile
                        // finished, so stale results are never written to colProfile or the grid.
                        calcToken.ThrowIfCancellationRequested();
                        this.colProfile = profile;
                        var format = col.MetaColumn.Format;

                        #region Data type counts

                        // Count rows keep a fixed order; left margins of 5, 15 and 30 indent some
                        // rows under others, and every bar is scaled to the column length.
                        AddIntRow(Lng.ElemStrStr, profile.TextCount, col.Length, 5, GetTextBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrNum, profile.NumCount, col.Length, 5, GetNumberBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrInt, profile.IntegerCount, col.Length, 15, GetNumberBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrDate, profile.DateCount, col.Length, 30, GetDateBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrDt, profile.NonIntegerCount, col.Length, 15, GetNumberBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrDateTime, profile.DateTimeCount, col.Length, 30, GetDateBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrBool, profile.BoolCount, col.Length, 5, GetBoolBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrErr, profile.ErrorCount, col.Length, 5, GetErrorBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddIntRow(Lng.ElemStrNull, profile.NullCount, col.Length, 5, GetNullBrush(), ColorUtil.ColorToBrushString(Colors.Black));
                        AddHRule();

                        #endregion

                        #region Text stats

                        // With no text values the length rows show a dash and get no filter
                        // buttons.
                        if (profile.TextCount > 0)
                        {
                            AddTextRow(Lng.ElemStrMinStrLen, profile.MinTextLength.ToString(), true, 5, ColorUtil.ColorToBrushString(Colors.Black));
                            AddTextRow(Lng.ElemStrMaxStrLen, profile.MaxTextLength.ToString(), true, 5, ColorUtil.ColorToBrushString(Colors.Black));
                        }
                        else
                        {
                            AddTextRow(Lng.ElemStrMinStrLen, Lng.ElemStrEmDsh, false, 5, ColorUtil.ColorToBrushString(Colors.Black));
                            AddTextRow(Lng.ElemStrMaxStrLen, Lng.ElemStrEmDsh, false, 5, ColorUtil.ColorToBrushString(Colors.Black));
                        }

                        AddHRule();

                        #endregion

                        #region Number info

                        // Min, max and sum are formatted with the column's own number format; the
                        // sum shows a dash when the profile has no value for it.
                        if (profile.NumCount > 0)
                        {
                            AddCopyableRow(Lng.ElemStrMin, ContractsUtil.FormatNumber(profile.MinNumber, format, null), 5, true, ColorUtil.ColorToBrushString(Colors.Black));
                            AddCopyableRow(Lng.ElemStrMax, ContractsUtil.FormatNumber(profile.MaxNumber, format, null), 5, true, ColorUtil.ColorToBrushString(Colors.Black));
                            AddCopyableRow(Lng.ElemStrSum, profile.NumSum.HasValue ? ContractsUtil.FormatNumber(profile.NumSum.Value, format, null) : Lng.ElemStrEmDsh, 5, false, ColorUtil.ColorToBrushString(Colors.Black));
                        }
                        else
                        {
                            AddTextRow(Lng.ElemStrMin, Lng.ElemStrEmDsh, false, 5, ColorUtil.ColorToBrushString(Colors.Black));
                            AddTextRow(Lng.ElemStrMax, Lng.ElemStrEmDsh, false, 5, ColorUtil.ColorToBrushString(Colors.Black));
                            AddTextRow(Lng.ElemStrSum, Lng.ElemStrEmDsh, false, 5, ColorUtil.ColorToBrushString(Colors.Black));
                        }


                        #endregion

                        // Hides and cancels the message box before restoring the grid view, so a
                        // late toggle cannot replace the finished rows.
                        CancelMsgToggle();
                        this.Content = this.scrollViewer;
                    }
                    catch (OperationCanceledException) { }
                    finally { if (profileCalcCancelSource == calcSource) { Mouse.OverrideCursor = null; } }
                }
            }
        }

        /// <summary>
        /// The sources are cancelled but kept, so calling this again is harmless.
        /// </summary>
        public void CancelPending()
        {
            if (profileCalcCancelSource != null) { profileCalcCancelSource.Cancel(); }
            if (msgToggleCancelSource != null) { msgToggleCancelSource.Cancel(); }
        }

        void CancelMsgToggle()
        {
            if (msgToggleCancelSource != null) { msgToggleCancelSource.Cancel(); }
            WpfUtil.SetVisibility(false, msgTextBlock);
        }

        /// <summary>
        /// Waits 50 ms and then shows the message box unless the token was cancelled; the check
        /// after the delay covers a cancel that arrives between the delay ending and this code
        /// resuming.
        /// </summary>
        async void msgToggleCheck(CancellationToken tok)
        {
            try
            {
                await Task.Delay(50, tok);

                if (!tok.IsCancellationRequested) { WpfUtil.SetVisibility(true, msgTextBlock); this.Content = this.msgTextBlock; }
            }
            catch (OperationCanceledException) { }
        }

        #region Misc.

        /// <summary>
        /// Raised by OnProfileChanged after every filter button click.
        /// </summary>
        public event EventHandler ProfileChanged;

        protected void OnProfileChanged()
        {
            ProfileChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
