/*
 * Shows a profile of one dataset field as rows in a scrolling four-column grid, with a label, a
 * value, an optional copy button and a proportion bar in each row. LoadProfileAsync cancels any
 * earlier load and clears the rows. It then computes the profile on a worker thread and, after the
 * await, appends rows for the type counts, text lengths and number statistics, with separator
 * lines between the groups. A 50 ms timer swaps in a title box as a pending message while the
 * computation runs, and CancelPendingLoad hides it again. Each row button carries a command string
 * that OnButtonClick turns into a clipboard copy before raising ProfileChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.FSharp.Core;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Editors
{
    internal sealed class ColumnProfileView : UserControl, IFieldPanel
    {
        /// <summary>
        /// Replaces the grid as Content while a load is still pending; its text never changes.
        /// </summary>
        private readonly ReadOnlyTextBox TitleTextBlock;
        /// <summary>
        /// Each helper places its controls in the last row definition, so a row must be added
        /// before its cells; column 3 has star width, so bars take whatever width is left.
        /// </summary>
        private readonly Grid MetaDataGrid;
        private readonly ActionScroller ScrollView;
        /// <summary>
        /// Set only by a completed load; OnButtonClick reads its minimum and maximum numbers.
        /// </summary>
        private ColumnProfile ColumnProfile;
        /// <summary>
        /// Holds the newest load's source; the finally block compares against it by reference.
        /// </summary>
        private CancellationTokenSource LoadCancellationTokenSource;
        private CancellationTokenSource PendingMessageCancellationTokenSource;
        /// <summary>
        /// Set at the start of every LoadProfileAsync call, so clipboard copies always name the
        /// most recently requested column.
        /// </summary>
        private string TextColumnName = string.Empty;

        public event EventHandler ProfileChanged;
        protected void OnProfileChanged() => ProfileChanged?.Invoke(this, EventArgs.Empty);

        public ColumnProfileView()
        {
            TitleTextBlock = new ReadOnlyTextBox() { Text = "Data Profile", BorderThickness = new Thickness(0) };
            MetaDataGrid = new Grid() { Margin = new Thickness(0, 5, 0, 5) };
            WpfUtil.AddGridColumns(MetaDataGrid, new[] { GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) });

            ScrollView = ControlFactory.scrollViewer(MetaDataGrid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            Content = ScrollView;
        }

        /// <summary>
        /// These run once, on first use of the type; FindResource throws if a key is missing, so
        /// all six keys must exist in the application resources before any view is built.
        /// </summary>
        private static readonly Brush TextBarBrush = (Brush)System.Windows.Application.Current.FindResource("QB.TextBar.Brush");
        private static readonly Brush NumBarBrush = (Brush)System.Windows.Application.Current.FindResource("QB.NumberBar.Brush");
        private static readonly Brush DateBarBrush = (Brush)System.Windows.Application.Current.FindResource("QB.DateBar.Brush");
        private static readonly Brush BoolBarBrush = (Brush)System.Windows.Application.Current.FindResource("QB.BoolBar.Brush");
        private static readonly Brush ErrorBarBrush = (Brush)System.Windows.Application.Current.FindResource("QB.ErrorBar.Brush");
        private static readonly Brush NullBarBrush = (Brush)System.Windows.Application.Current.FindResource("QB.NullBar.Brush");

        /// <summary>
        /// Clears both the controls and the row definitions so that the next row added gets index
        /// zero again.
        /// </summary>
        public void ClearRows()
        {
            MetaDataGrid.Children.Clear();
            MetaDataGrid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Adds a 24-pixel row with the label in column 0, a colon appended unless one is already
        /// present, and the data in column 1. The copy button goes in column 2 only when
        /// allowTextSelection is set, and it receives the bare label, so "TextCount" shows as
        /// "TextCount:" while the button keeps "TextCount".
        /// </summary>
        private void AddGridRowText(string label, string data, bool allowTextSelection, int leftIndent, string toolTip)
        {
            WpfUtil.AddGridRow(MetaDataGrid, new GridLength(24));
            WpfUtil.AddToGrid(ControlFactory.label(StringUtil.AppendIfNotEndsWith(label, ":", false), new Thickness(leftIndent, 0, 0, 0)), MetaDataGrid, 0, MetaDataGrid.RowDefinitions.Count - 1, 1, 1);
            WpfUtil.AddToGrid(ControlFactory.label(data, new Thickness(5, 0, 0, 0)), MetaDataGrid, 1, MetaDataGrid.RowDefinitions.Count - 1, 1, 1);
            if (allowTextSelection)
            {
                AddGridRowButton(label, toolTip);
            }
        }

        /// <summary>
        /// The label and a read-only, right-aligned box share a nested grid that spans columns 0
        /// and 1; any copy button still goes in column 2 of the same row. data must not be null,
        /// because ToString is called on it.
        /// </summary>
        private void AddTotalGridRow(string label, object data, int leftIndent, bool allowTextSelection, string toolTip)
        {
            WpfUtil.AddGridRow(MetaDataGrid, new GridLength(24));
            var totalGrid = new Grid();
            WpfUtil.AddGridColumns(totalGrid, new[] { new GridLength(1, GridUnitType.Star), GridLength.Auto });
            WpfUtil.AddToGrid(ControlFactory.label(StringUtil.AppendIfNotEndsWith(label, ":", false), new Thickness(leftIndent, 0, 0, 0)), totalGrid, 0, 0, 1, 1);
            var box = ControlFactory.textBox(data.ToString(), 100, 20, new Thickness(10, 0, 0, 0), textChanged: null);
            box.IsReadOnly = true;
            box.TextAlignment = TextAlignment.Right;
            WpfUtil.AddToGrid(box, totalGrid, 1, 0, 1, 1);

            // Add the grid to the meta-data grid
            WpfUtil.AddToGrid(totalGrid, MetaDataGrid, 0, MetaDataGrid.RowDefinitions.Count - 1, 2, 1);
            if (allowTextSelection)
            {
                AddGridRowButton(label, toolTip);
            }
        }

        /// <summary>
        /// Shows n with group separators, and only when total is positive adds a bar for n as a
        /// percentage of total in column 3, so a total of zero skips the division. For example, n =
        /// 1 and total = 3 give 33.33, with the tooltip "33 %". Every bar row gets a copy button.
        /// </summary>
        private void AddGridRowBar(string label, int n, int total, int leftIndent, Brush brush, string toolTip)
        {
            AddGridRowText(label, n.ToString("N0"), true, leftIndent, toolTip);
            if (total > 0)
            {
                var percent = ((double)n / (double)total) * 100.0;
                var nullBar = new ProportionBar()
                {
                    Value = percent,
                    ToolTip = percent.ToString("N0") + " %",
                    Height = 18,
                    Margin = new Thickness(5, 1, 5, 1),
                    VerticalAlignment = VerticalAlignment.Center
                };

                nullBar.SetBorderThickness(new Thickness(0));
                var bar = nullBar;
                // A null brush leaves the bar's default foreground.
                if (brush != null)
                    bar.SetForeground(brush);
                WpfUtil.AddToGrid(bar, MetaDataGrid, 3, MetaDataGrid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        private void AddGridRowButton(string label, string toolTip)
        {
            // OnButtonClick casts the button's Tag to a string and compares it with the row labels
            // passed in here.
            var button = AppIcons.GetImageSource("ProfileView");

            var imageButton = ControlFactory.imageButton(button, toolTip, 24, 24, 16, 16, new Thickness(5, 0, 5, 0), null, HorizontalAlignment.Center, VerticalAlignment.Center, null, label, OnButtonClick);
            imageButton.ImageMargin = 1;
            WpfUtil.AddToGrid(imageButton, MetaDataGrid, 2, MetaDataGrid.RowDefinitions.Count - 1, 1, 1);
        }

        /// <summary>
        /// Adds an auto-height row holding a one-pixel gray line across all four columns.
        /// </summary>
        private void AddGridRowSeparator()
        {
            WpfUtil.AddGridRow(MetaDataGrid, GridLength.Auto);
            WpfUtil.AddToGrid(new Rectangle()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Fill = Brushes.LightGray,
                Height = 1,
                Margin = new Thickness(5)
            }, MetaDataGrid, 0, MetaDataGrid.RowDefinitions.Count - 1, 4, 1);
        }

        /// <summary>
        /// The row label picks the action. Five labels set one of the five flags for a filtered
        /// field copy, and the two number-value tags copy ColumnProfile's minimum or maximum as a
        /// number cell. Any other label copies a descriptive text instead. ProfileChanged is raised
        /// on every path. ColumnProfile is set whenever this runs, because the buttons only exist
        /// after a load has completed.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var command = (string)((ImageButton)sender).Tag;

            var minValue = command == "TextCount";
            var maxValue = command == "NumCount";
            var min = command == "MinNumber";
            var max = command == "MaxNumber";
            var sum = command == "TextSum";

            // Copy to clipboard
            if (minValue || maxValue || min || max || sum)
            {
                Dialogs.copyFilteredDataFieldToClipboard(this.TextColumnName, minValue, maxValue, min, max, sum, false);
            }
            // Copy field minimum number
            else if (command == "MinNumberValueTag")
            {
                Dialogs.copyFilteredCellToClipboard(this.TextColumnName, Cell.NewNumber(this.ColumnProfile.MinNumber), false);
            }
            // Copy field maximum number
            else if (command == "MaxNumberValueTag")
            {
                Dialogs.copyFilteredCellToClipboard(this.TextColumnName, Cell.NewNumber(this.ColumnProfile.MaxNumber), false);
            }
            else
            {
                var extraText = string.Empty;

                if (command == "MinTextLengthTag")
                {
                    extraText = string.Format("Minimum Length of '{0}'", this.TextColumnName);
                }
                else if (command == "MaxTextLengthTag")
                {
                    extraText = string.Format("Maximum Length of '{0}'", this.TextColumnName);
                }
                else if (command == "DistinctCountTag")
                {
                    extraText = string.Format("Distinct Field Count of '{0}'", this.TextColumnName);
                }
                else if (command == "OverflowCountTag")
                {
                    extraText = string.Format("Overflow Count of '{0}'", this.TextColumnName);
                }
                else if (command == "MatchCountTag")
                {
                    extraText = string.Format("Match Count of '{0}'", this.TextColumnName, this.ColumnProfile.MinTextLength);
                }
                else if (command == "MisMatchCountTag")
                {
                    extraText = string.Format("Mismatch Count of '{0}'", this.TextColumnName, this.ColumnProfile.MaxTextLength);
                }

                // Copy extra text to clipboard
                Dialogs.copyExtraTextToClipboard(extraText);
            }

            OnProfileChanged();
        }

        /// <summary>
        /// Inspect the column asynchronously so GUI stays responsive
        /// </summary>
        public async void LoadProfileAsync(ActionBase action, string textColumnName)
        {
            // The name is stored before anything else, so that a later call takes effect even
            // while an earlier load is still running.
            this.TextColumnName = textColumnName;
            this.CancelLoading();
            this.ClearRows();
            this.Content = ScrollView;

            var firstOutputMetaDataset = action.FirstOutput;

            if (MetaDataset.IsCalculated(firstOutputMetaDataset) && !string.IsNullOrEmpty(textColumnName))
            {
                // Get the text column to analyze
                var textColumn = firstOutputMetaDataset.Dataset.FindField(textColumnName);
                // At runtime an F# None is null, so this comparison is a null check.
                if (textColumn != FSharpOption<Field>.None)
                {
                    // Show a pending message if the profile takes a while to compute
                    this.PendingMessageCancellationTokenSource = new CancellationTokenSource();
                    DisplayPendingMessageAndStartCancellationTimer(this.PendingMessageCancellationTokenSource.Token);
                    // This local source is captured by the lambda and by the finally block, so a
                    // later load that replaces the field leaves this load's token untouched.
                    var loadCancellationTokenSource = new CancellationTokenSource();

                    try
                    {
                        // The wait cursor is reset in finally, so it is cleared even when the load
                        // is cancelled, unless a newer load has taken over.
                        Mouse.OverrideCursor = Cursors.Wait;
                        var field = textColumn.Value;
                        // Publishing the source lets a later LoadProfileAsync or CancelLoading
                        // cancel this load.
                        this.LoadCancellationTokenSource = loadCancellationTokenSource;
                        var profile = await Task.Run(() => field.GetProfile(loadCancellationTokenSource.Token), loadCancellationTokenSource.Token);
                        // If the load is cancelled during the await, the result is dropped even
                        // when GetProfile finished, so a stale profile never replaces a newer one.
                        loadCancellationTokenSource.Token.ThrowIfCancellationRequested();
                        this.ColumnProfile = profile;

                        ColumnFormat format = field.MetaColumn.Format;
                        // All the rows share one tooltip.
                        var toolTip = StringTable.Get(1647282417);

                        // Every bar uses field.Length as its total, so percentages are shares of
                        // all cells; for example, 40 of 160 cells gives 25 %. The indents of 5, 15
                        // and 30 nest rows visually.
                        AddGridRowBar("TextCount", ColumnProfile.TextCount, field.Length, 5, GetTextBrush(), toolTip);
                        AddGridRowBar("NumCount", ColumnProfile.NumCount, field.Length, 5, GetNumberBrush(), toolTip);
                        AddGridRowBar("MinTextLengthTag", ColumnProfile.IntegerCount, field.Length, 15, GetNumberBrush(), toolTip);
                        AddGridRowBar("DistinctCountTag", ColumnProfile.DateCount, field.Length, 30, GetDateBrush(), toolTip);
                        AddGridRowBar("MaxTextLengthTag", ColumnProfile.NonIntegerCount, field.Length, 15, GetNumberBrush(), toolTip);
                        AddGridRowBar("OverflowCountTag", ColumnProfile.DateTimeCount, field.Length, 30, GetDateBrush(), toolTip);
                        AddGridRowBar("MinNumber", ColumnProfile.BoolCount, field.Length, 5, GetBoolBrush(), toolTip);
                        AddGridRowBar("MaxNumber", ColumnProfile.ErrorCount, field.Length, 5, GetErrorBrush(), toolTip);
                        AddGridRowBar("TextSum", ColumnProfile.NullCount, field.Length, 5, GetNullBrush(), toolTip);
                        AddGridRowSeparator();

                        // The text-length rows get copy buttons only when the field holds some
                        // text; otherwise they show "(none)" with no button.
                        if (ColumnProfile.TextCount > 0)
                        {
                            AddGridRowText("MatchCountTag", ColumnProfile.MinTextLength.ToString(), true, 5, toolTip);
                            AddGridRowText("MisMatchCountTag", ColumnProfile.MaxTextLength.ToString(), true, 5, toolTip);
                        }
                        else
                        {
                            AddGridRowText("MatchCountTag", "(none)", false, 5, toolTip);
                            AddGridRowText("MisMatchCountTag", "(none)", false, 5, toolTip);
                        }
                        AddGridRowSeparator();

                        // NumSum is nullable, and a missing sum shows "(none)"; the sum row never
                        // gets a copy button.
                        if (ColumnProfile.NumCount > 0)
                        {
                            AddTotalGridRow("MinNumberValueTag", ContractsUtil.FormatNumber(ColumnProfile.MinNumber, format, null), 5, true, toolTip);
                            AddTotalGridRow("MaxNumberValueTag", ContractsUtil.FormatNumber(ColumnProfile.MaxNumber, format, null), 5, true, toolTip);
                            AddTotalGridRow("NumSumTag", ColumnProfile.NumSum.HasValue ? ContractsUtil.FormatNumber(ColumnProfile.NumSum.Value, format, null) : "(none)", 5, false, toolTip);
                        }
                        else
                        {
                            AddGridRowText("MinNumberValueTag", "(none)", false, 5, toolTip);
                            AddGridRowText("MaxNumberValueTag", "(none)", false, 5, toolTip);
                            AddGridRowText("NumSumTag", "(none)", false, 5, toolTip);
                        }

                        // Stops the pending-message timer and hides the title box, then puts the
                        // grid back in case the message had replaced it.
                        this.CancelPendingLoad();
                        this.Content = ScrollView;
                    }
                    catch (OperationCanceledException) {}
                    finally
                    {
                        // Only the load that still owns the field clears the cursor; a superseded
                        // load leaves the wait cursor to the newer load.
                        if (this.LoadCancellationTokenSource == loadCancellationTokenSource)
                        {
                            Mouse.OverrideCursor = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After 50 ms, if not cancelled, shows the title box as Content. A cancellation during the
        /// delay throws from Task.Delay and is caught here.
        /// </summary>
        private async void DisplayPendingMessageAndStartCancellationTimer(CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(50, cancellationToken);
                // Show the pending message while the profile is still being computed
                if (!cancellationToken.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[] { TitleTextBlock });
                    this.Content = TitleTextBlock;
                }
            }
            catch (OperationCanceledException) {}
        }

        /// <summary>
        /// Affects only the pending message; the load itself keeps running.
        /// </summary>
        private void CancelPendingLoad()
        {
            PendingMessageCancellationTokenSource?.Cancel();
            WpfUtil.SetVisibility(false, new UIElement[] { TitleTextBlock });
        }

        /// <summary>
        /// A cancelled load ends in LoadProfileAsync's catch before it adds any rows.
        /// </summary>
        public void CancelLoading()
        {
            // Cancel any tasks that might be pending
            LoadCancellationTokenSource?.Cancel();
            PendingMessageCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// These expose the cached bar brushes so other code can reuse the same colors.
        /// </summary>
        public static Brush GetTextBrush() => TextBarBrush;

        public static Brush GetNumberBrush() => NumBarBrush;

        public static Brush GetDateBrush() => DateBarBrush;

        public static Brush GetBoolBrush() => BoolBarBrush;

        public static Brush GetErrorBrush() => ErrorBarBrush;

        public static Brush GetNullBrush() => NullBarBrush;
    }
}
