/*
 * Builds a scrollable grid that profiles one dataset column: a count bar for each value kind, the
 * text length range and the number range, each row with an optional help button.
 * LoadColumnProfileAsync cancels any earlier load, clears the grid, computes the profile on a
 * worker thread, then appends rows in display order. AddValueRow, AddValueBox, AddValueBar and
 * AddRulerLine each add a row definition first and then place controls in the last row, so calls
 * must come in that order. If loading outlasts a 50 ms delay, a busy view replaces the content
 * until HideBusy. Help buttons carry their row label in Tag, and OnHelpButtonClick dispatches on
 * it.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility;
using static Morph.Client.Client;
using Thickness = System.Windows.Thickness;
using UserControl = System.Windows.Controls.UserControl;
using static System.String;
using Field = Morph.FSContracts.Field;
using Task = System.Threading.Tasks.Task;
using GridUnitType = System.Windows.GridUnitType;
using TextAlignment = System.Windows.TextAlignment;
using Cursors = System.Windows.Input.Cursors;
using Mouse = System.Windows.Input.Mouse;


namespace Views
{
    #pragma warning disable

    internal sealed class ColumnProfileView : UserControl, IProfileView
    {
        private readonly ScrollContainer _mainScroll;
        private readonly Grid _grid;
        private readonly TextLabelEditor _mainLayout;
        private ColumnProfile _profile;
        /// <summary>
        /// Cancels the profile computation of the current load; its identity also tells a finishing
        /// load whether it is still the newest one.
        /// </summary>
        private CancellationTokenSource _source;
        /// <summary>
        /// Cancels the delayed switch to the busy view; HideBusy and CancelPending both trigger it.
        /// </summary>
        private CancellationTokenSource _loadSource;
        /// <summary>
        /// Multicast handler list raised after each help button click.
        /// </summary>
        private EventHandler _changed;
        /// <summary>
        /// Column name of the most recent load request, used by the help button messages.
        /// </summary>
        private string _column = Empty;
        private readonly System.Windows.Media.Brush _blueBrush = WpfUtil.BrushFromString("#CC2F8DD6");
        private readonly System.Windows.Media.Brush _greenBrush = WpfUtil.BrushFromString(@"#CC2FD635");
        private readonly System.Windows.Media.Brush _orangeBrush = WpfUtil.BrushFromString("#CCFFA200");
        private readonly System.Windows.Media.Brush _lightgrayBrush = WpfUtil.BrushFromString("#CCC0C0C0");
        private readonly System.Windows.Media.Brush _lightblueBrush = WpfUtil.BrushFromString("#CC6AC9F7");
        private readonly System.Windows.Media.Brush _darkgrayBrush = WpfUtil.BrushFromString("#CC747474");

        public ColumnProfileView()
        {
            _mainLayout = new TextLabelEditor{Value = "_mainLayout", BorderThickness = new Thickness(0)};

            _grid = new Grid{Margin = new Thickness(0, 5, 0, 5)};
            // Column 0 holds labels, 1 values, 2 help buttons, and the star-sized column 3 takes
            // the bars with the remaining width.
            _grid.ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Auto});
            _grid.ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Auto});
            _grid.ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Auto});
            _grid.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            _mainScroll = new ScrollContainer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Focusable = false,
                Content = _grid,
            };
            Content = _mainScroll;
        }

        public void ClearRows()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Adds a fixed 24-pixel row with a colon-terminated label indented by indent pixels and a
        /// right-aligned value; ok is false for placeholder rows, which get no help button.
        /// </summary>
        private void AddValueRow(string name, string value, bool ok, int indent, string helpKey)
        {
            _grid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(24, GridUnitType.Pixel)});
            WpfUtil.AddToGrid(
                new TextBlock
                {
                    Text = StringUtil.AppendIfNotEndsWith(name, ":", false),
                    Margin = new Thickness(indent, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                }, _grid, 0, _grid.RowDefinitions.Count - 1, 1, 1);
            WpfUtil.AddToGrid(
                new TextBlock
                {
                    Text = value,
                    Margin = new Thickness(5, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right
                }, _grid, 1, _grid.RowDefinitions.Count - 1, 1, 1);
            if (ok)
            {
                AddHelpButton(name, helpKey);
            }
        }

        /// <summary>
        /// Adds a row whose label and read-only right-aligned text box share one dock panel
        /// spanning columns 0 and 1; FindResource throws if the copy box style is not found.
        /// </summary>
        private void AddValueBox(string name, object value, int indent, string helpKey)
        {
            _grid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(24, GridUnitType.Pixel)});
            var dock = new DockPanel();
            var label = new TextBlock
            {
                Text = StringUtil.AppendIfNotEndsWith(name, ":", false),
                Margin = new Thickness(indent, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            dock.Children.Add(label);
            DockPanel.SetDock(label, Dock.Left);
            var text = new TextBox
            {
                Text = value.ToString(),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Width = 100,
                Height = 20,
                IsReadOnly = true,
                TextAlignment = TextAlignment.Right,
                Style = ((Style)FindResource("morphCopyBoxStyle"))
            };
            dock.Children.Add(text);
            DockPanel.SetDock(text, Dock.Right);
            WpfUtil.AddToGrid(dock, _grid, 0, _grid.RowDefinitions.Count - 1, 2, 1);
            AddHelpButton(name, helpKey);
        }

        /// <summary>
        /// Adds a count row and, in column 3, a bar showing value as a share of total; with total
        /// zero or negative, only the count row appears and no division happens.
        /// </summary>
        private void AddValueBar(string name, int value, int total, int indent, System.Windows.Media.Brush color, string helpKey)
        {
            AddValueRow(name, $"{value}", true, indent, helpKey);

            if (total > 0)
            {
                // The cast avoids integer division: value 25 of total 200 gives 12.5, shown in the
                // tooltip as "12.50 %".
                var percent = (Double)value / total * 100.0;
                var bar = new BarProgress
                {
                    Value = percent,
                    ToolTip = $"{percent.ToString("F2")} %",
                    Height = 18,
                    Margin = new Thickness(5, 1, 5, 1),
                    VerticalAlignment = VerticalAlignment.Center
                };
                bar.SetPart(new Thickness(0));
                var set = bar;
                if (color != null)
                {
                    set.SetColor(color);
                }
                WpfUtil.AddToGrid(set, _grid, 3, _grid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        /// <summary>
        /// Places a help button in column 2 of the last row, so a row must already exist; Tag
        /// stores the label that OnHelpButtonClick reads back.
        /// </summary>
        private void AddHelpButton(string name, string key)
        {
            var button = new ImageButton
            {
                ToolTip = key,
                Image = AppContext.LoadImage("help.png"),
                Width = 24,
                Height = 24,
                ImageWidth = 16,
                ImageHeight = 16,
                ImageMargin = 1,
                Tag = name,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 5, 0)
            };
            button.Click+= OnHelpButtonClick;
            WpfUtil.AddToGrid(button, _grid, 2, _grid.RowDefinitions.Count - 1, 1, 1);
        }

        /// <summary>
        /// Adds an auto-height separator row spanning all four columns.
        /// </summary>
        private void AddRulerLine()
        {
            _grid.RowDefinitions.Add(new RowDefinition{Height = GridLength.Auto});
            WpfUtil.AddToGrid(
                new Rectangle
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Fill = Brushes.LightGray,
                    Height = 1,
                    Margin = new Thickness(5),
                }, _grid, 0, _grid.RowDefinitions.Count - 1, 4, 1);
        }

        /// <summary>
        /// Async void, so callers cannot await it; a newer call cancels this one through
        /// CancelPending, and the cancelled load stops before adding rows.
        /// </summary>
        public async void LoadColumnProfileAsync(Table table, MetaDataset set, string column)
        {
            _column = column;
            // Cancelling before clearing keeps an earlier load from appending rows to the new
            // grid.
            CancelPending();
            ClearRows();
            Content = _mainScroll;
            // An uncalculated dataset or an empty column name leaves the grid empty.
            if (!MetaDataset.IsCalculated(set) || IsNullOrEmpty(column))
            {
                return;
            }

            var field = set.Dataset.FindField(column);
            if (field == FSharpOption<Field>.None)
            {
                return;
            }
            
            _loadSource = new CancellationTokenSource();
            // Starts the busy-view timer; if the profile is ready within 50 ms, HideBusy cancels
            // it before the busy view appears.
            CancelIfVisible(50, _loadSource.Token);
            var source = new CancellationTokenSource();
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Storing this load's source here lets a later CancelPending reach it and lets the
                // finally block detect that a newer load took over.
                _source = source;

                // The profile is computed off the UI thread; the await resumes on the UI thread,
                // where the grid is changed.
                var profile = await Task.Run(() => field.Value.GetProfile(source.Token), source.Token);
                // GetProfile may finish despite cancellation, so this check stops a stale load
                // from overwriting _profile and adding rows.
                source.Token.ThrowIfCancellationRequested();
                _profile = profile;

                var column2 = table.Columns.FindByKey(column);
                // A column missing from the table falls back to the default CSV number format.
                var format = column2?.Format ?? ColumnFormat.CsvDefault;

                // Each count is divided by the field length; indents of 5, 15 and 30 pixels nest
                // the rows in the order listed.
                AddValueBar(@"Text", _profile.TextCount, field.Value.Length, 5, _blueBrush, StrSummaryTextCountHelp);
                AddValueBar(@"Numbers", _profile.NumCount, field.Value.Length, 5, _greenBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Integers", _profile.IntegerCount, field.Value.Length, 15, _greenBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Dates", _profile.DateCount, field.Value.Length, 30, _orangeBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Non-Integers", _profile.NonIntegerCount, field.Value.Length, 15, _greenBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Date/Times", _profile.DateTimeCount, field.Value.Length, 30, _orangeBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Bool", _profile.BoolCount, field.Value.Length, 5, _lightgrayBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Errors", _profile.ErrorCount, field.Value.Length, 5, _lightblueBrush, StrSummaryNumCountHelp);
                AddValueBar(@"Nulls", _profile.NullCount, field.Value.Length, 5, _darkgrayBrush, StrSummaryNumCountHelp);
                AddRulerLine();
                // With no text values, both length rows show NoneDisplay and have no help button.
                if (_profile.TextCount > 0)
                {
                    AddValueRow(@"Min Text Length", _profile.MinTextLength.ToString(), true, 5, StrSummaryNumCountHelp);
                    AddValueRow(@"Max Text Length", _profile.MaxTextLength.ToString(), true, 5, StrSummaryNumCountHelp);
                }
                else
                {
                    AddValueRow(@"Min Text Length", $"{NoneDisplay}", false, 5, StrSummaryNumCountHelp);
                    AddValueRow(@"Max Text Length", $"{NoneDisplay}", false, 5, StrSummaryNumCountHelp);
                }
                AddRulerLine();
                // Number bounds are formatted with the column format and shown in copyable boxes.
                if (_profile.NumCount > 0)
                {
                    AddValueBox(@"Min Number", ContractsUtil.FormatNumber(_profile.MinNumber, format), 5, StrSummaryNumCountHelp);
                    AddValueBox(@"Max Number", ContractsUtil.FormatNumber(_profile.MaxNumber, format), 5, StrSummaryNumCountHelp);
                }
                else
                {
                    AddValueRow(@"Min Number", $"{NoneDisplay}", false, 5, StrSummaryNumCountHelp);
                    AddValueRow(@"Max Number", $"{NoneDisplay}", false, 5, StrSummaryNumCountHelp);
                }
                // Cancels the busy timer and hides the busy view before the grid is restored as
                // content.
                HideBusy();
                Content = _mainScroll;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The wait cursor is reset on success, on cancellation and on any other exception,
                // unless a newer load has taken over.
                if (_source == source)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Waits delay milliseconds and then shows the busy view unless the token was cancelled;
        /// cancelling during the wait ends in a swallowed OperationCanceledException.
        /// </summary>
        private async void CancelIfVisible(int delay, CancellationToken token)
        {
            try
            {
                await System.Threading.Tasks.Task.Delay(delay, token);
                // Covers cancellation requested just as the delay completes.
                if(!token.IsCancellationRequested)
                {
                    WpfUtil.SetVisibility(true, new UIElement[] { _mainLayout });
                    Content = _mainLayout;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void HideBusy()
        {
            _loadSource?.Cancel();
            WpfUtil.SetVisibility(false, new UIElement[] { _mainLayout });
        }

        /// <summary>
        /// Stops both the running profile computation and the pending busy-view switch.
        /// </summary>
        public void CancelPending()
        {
            _source?.Cancel();
            _loadSource?.Cancel();
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// Closing is never blocked by this view.
        /// </summary>
        public bool CanClose()
        {
            return true;
        }

        public void AddChangedHandler(EventHandler handler)
        {
            _changed += handler;
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            _changed -= handler;
        }

        protected void RaiseChanged()
        {
            _changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispatches on the row label in the button's Tag; the labels must match the literals used
        /// when the rows were built.
        /// </summary>
        private void OnHelpButtonClick(object sender, RoutedEventArgs e)
        {
            var s = (String)((ImageButton)sender).Tag;
            var showText = s == @"Text";
            var showNum = s == @"Numbers";
            var showBool = s == @"Bool";
            var showErrors = s == @"Errors";
            var showNulls = s == @"Nulls";
            // The five count rows open the summary prompt with a flag set only for the clicked
            // kind.
            if (showText | showNum | showBool | showErrors | showNulls)
            {
                AppContext.GetMessages().PromptSummaryMessage(_column, showText, showNum, showBool, showErrors, showNulls);
            }
            else if (s == @"Min Number")
            {
                // _profile is read at click time; buttons exist only after a load has assigned it,
                // because ClearRows removes older ones.
                AppContext.GetMessages().SetValueMessage(_column, Cell.NewNumber(_profile.MinNumber), false);
            }
            else if (s == @"Max Number")
            {
                AppContext.GetMessages().SetValueMessage(_column, Cell.NewNumber(_profile.MaxNumber), false);
            }
            else
            {
                // A label that matches none of the branches below inserts the empty code string.
                var code = Empty;
                if (s == @"Integers")
                {
                    code = String.Format(SharpStrings.SummarizeIntegerFormat, _column);
                }
                else if (s == @"Non-Integers")
                {
                    code = String.Format(SharpStrings.SummarizeBoolsFormat, _column);
                }
                else if (s == @"Dates")
                {
                    code = String.Format(SharpStrings.SummarizeDateFormat, _column);
                }
                else if (s == @"Date/Times")
                {
                    code = String.Format(SharpStrings.SummarizeNumbersFormat, _column);
                }
                else if (s == @"Min Text Length")
                {
                    // The format receives the column and the current length bound as arguments.
                    code = String.Format(SharpStrings.SummarizeMinFormat, _column, _profile.MinTextLength);
                }
                else if (s == @"Max Text Length")
                {
                    code = String.Format(SharpStrings.SummarizeMaxFormat, _column, _profile.MaxTextLength);
                }

                AppContext.GetMessages().InsertCodeMessage(code);
            }
            // Every click, whatever the branch, notifies the changed handlers.
            RaiseChanged();
        }
    }
}
