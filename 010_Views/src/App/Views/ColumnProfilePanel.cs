/*
 * Shows a profile of one field from an action's first output: per-kind value counts with
 * percentage bars, the text length range, and numeric minimum, maximum and sum. ShowColumnProfile
 * clears the grid, starts a delayed loading message, computes the profile on a thread-pool task,
 * then builds rows back on the UI thread. Copy buttons on rows put filter text on the clipboard
 * through ColumnFilterService and raise ProfileChanged. Two cancellation sources are shared state:
 * a new ShowColumnProfile call first cancels both the pending profile and the pending loading
 * message.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Controls;
using Morph.FSContracts;

namespace App.Views
{
  /// <summary>
  /// The panel's Content switches between _MessageView while a profile is loading and _ScrollViewer
  /// once rows are built.
  /// </summary>
  sealed class ColumnProfilePanel : UserControl, IHistogramHost
  {
    #region Private State

    /// <summary>
    /// Shown only after the 50 ms delay in ShowLoadingMessageAsync, and only if the profile has not
    /// finished by then.
    /// </summary>
    private readonly BusyMessageBox _MessageView;
    private readonly Grid _Grid;
    /// <summary>
    /// Wraps _Grid with horizontal scrolling disabled and vertical scrolling on demand.
    /// </summary>
    private readonly ContentHost _ScrollViewer;

    /// <summary>
    /// Last computed profile; Menu_OnClick reads its min and max values when a copy button is
    /// clicked.
    /// </summary>
    private ColumnProfile _Profile;
    /// <summary>
    /// Set at the start of ShowColumnProfile and embedded in every clipboard expression
    /// Menu_OnClick builds.
    /// </summary>
    private string _FieldName = string.Empty;
    /// <summary>
    /// Replaced on each profiled call; CancelPending cancels both sources.
    /// </summary>
    private CancellationTokenSource _ProfileSource;
    private CancellationTokenSource _LoadingMsgSource;

    #endregion

    #region Constructor

    public ColumnProfilePanel()
    {
      _MessageView = new BusyMessageBox() { Text = "No field selected.", BorderThickness = new Thickness(0) };
      _Grid = new Grid() { Margin = new Thickness(0, 5, 0, 5) };
      // Column 0 holds labels, 1 values, 2 copy buttons and 3 the star-sized progress bar; the Add
      // methods rely on these indexes.
      WpfUtil.AddGridColumns(_Grid, GridLength.Auto, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
      _ScrollViewer = ControlFactory.NewScrollViewer(_Grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
      this.Content = _ScrollViewer;
    }

    #endregion

    #region Brushes

    /// <summary>
    /// Resolved once when the type is first used, so Application.Current must exist and hold these
    /// resource keys by then, or FindResource throws.
    /// </summary>
    private static readonly Brush TextBrush = (Brush)System.Windows.Application.Current.FindResource("TextBrush");
    private static readonly Brush NumberBrush = (Brush)System.Windows.Application.Current.FindResource("NumberBrush");
    private static readonly Brush DateBrush = (Brush)System.Windows.Application.Current.FindResource("DateBrush");
    private static readonly Brush BoolBrush = (Brush)System.Windows.Application.Current.FindResource("BoolBrush");
    private static readonly Brush ErrorBrush = (Brush)System.Windows.Application.Current.FindResource("ErrorBrush");
    private static readonly Brush NullBrush = (Brush)System.Windows.Application.Current.FindResource("NullBrush");

    public static Brush GetTextBrush() { return TextBrush; }
    public static Brush GetNumberBrush() { return NumberBrush; }
    public static Brush GetDateBrush() { return DateBrush; }
    public static Brush GetBoolBrush() { return BoolBrush; }
    public static Brush GetErrorBrush() { return ErrorBrush; }
    public static Brush GetNullBrush() { return NullBrush; }

    #endregion

    #region UI Controls

    /// <summary>
    /// Row definitions are cleared too, because every Add method places its controls in the last
    /// row (RowDefinitions.Count - 1).
    /// </summary>
    public void ClearRows()
    {
      _Grid.Children.Clear();
      _Grid.RowDefinitions.Clear();
    }

    /// <summary>
    /// Appends a fixed 24-pixel row: a label with a colon added if missing, indented by a left
    /// margin, in column 0, and the value in column 1; copyTextTo becomes the button tooltip.
    /// </summary>
    private void AddTextRow(string labelContent, string valueContent, bool buttons, int indent, string copyTextTo)
    {
      WpfUtil.AddGridRow(_Grid, new GridLength(24));
      WpfUtil.AddToGrid(ControlFactory.NewLabel(labelContent.AppendIfNotEndsWith(":"), new Thickness(indent, 0, 0, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null), _Grid, 0, _Grid.RowDefinitions.Count - 1, 1, 1);
      WpfUtil.AddToGrid(ControlFactory.NewLabel(valueContent, new Thickness(5, 0, 0, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null), _Grid, 1, _Grid.RowDefinitions.Count - 1, 1, 1);
      if (buttons)
      {
        AddButtons(labelContent, copyTextTo);
      }
    }

    /// <summary>
    /// Puts a nested grid spanning columns 0 and 1, holding the label and a read-only,
    /// right-aligned text box, so the value can be selected; valueContent must be non-null for
    /// ToString.
    /// </summary>
    private void AddLinkRow(string labelContent, object valueContent, int indent, bool buttons, string copyTextTo)
    {
      WpfUtil.AddGridRow(_Grid, new GridLength(24));
      var grid = new Grid();
      WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
      WpfUtil.AddToGrid(ControlFactory.NewLabel(labelContent.AppendIfNotEndsWith(":"), new Thickness(indent, 0, 0, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, false, false, null), grid, 0, 0, 1, 1);

      var value = ControlFactory.NewTextBox(valueContent.ToString(), 100, 20, new Thickness(10, 0, 0, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, null, false);
      value.IsReadOnly = true;
      value.TextAlignment = TextAlignment.Right;
      WpfUtil.AddToGrid(value, grid, 1, 0, 1, 1);
      WpfUtil.AddToGrid(grid, _Grid, 0, _Grid.RowDefinitions.Count - 1, 2, 1);

      if (buttons)
      {
        AddButtons(labelContent, copyTextTo);
      }
    }

    /// <summary>
    /// The count is formatted with group separators; the bar is added only when total is positive,
    /// avoiding division by zero. Example: count 250 of total 1000 gives Value 25 and tooltip "25.0
    /// %", placed in column 3 of the row just added.
    /// </summary>
    private void AddProgressRow(string labelContent, int count, int total, int indent, Brush barColor, string copyTextTo)
    {
      AddTextRow(labelContent, count.ToString("#,0"), true, indent, copyTextTo);
      if (total > 0)
      {
        double percent = ((double)count / (double)total) * 100;
        var bar = new DownloadProgressBar() { Value = percent, ToolTip = percent.ToString("0.0") + @" %", Height = 18, Margin = new Thickness(5, 1, 5, 1), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        bar.SetBorderThickness(new Thickness(0));
        if (barColor != null)
        {
          bar.SetForeground(barColor);
        }
        WpfUtil.AddToGrid(bar, _Grid, 3, _Grid.RowDefinitions.Count - 1, 1, 1);
      }
    }

    /// <summary>
    /// The label becomes the button's Tag, which Menu_OnClick matches to decide what to copy.
    /// </summary>
    private void AddButtons(string label, string copyTextTo)
    {
      var image = AppContext2.NewImage(@"/Morph.CSDesktop;component/Images/Copy16.png");
      var tooltipText = copyTextTo;
      var width = (double?)24.0;
      var height = (double?)24.0;
      var imageWidth = 16.0;
      var imageHeight = 16.0;
      var margin = new Thickness(5, 0, 5, 0);
      object tag = label;
      var copyButton = ControlFactory.NewImageButton(image, tooltipText, width, height, imageWidth, imageHeight, margin, null, System.Windows.HorizontalAlignment.Center, System.Windows.VerticalAlignment.Center, null, tag, Menu_OnClick);
      copyButton.ImageMargin = 1;
      WpfUtil.AddToGrid(copyButton, _Grid, 2, _Grid.RowDefinitions.Count - 1, 1, 1);
    }

    /// <summary>
    /// An Auto-height row with a one-pixel light gray rectangle spanning all four columns.
    /// </summary>
    private void AddHorizonalLine()
    {
      WpfUtil.AddGridRow(_Grid, GridLength.Auto);
      WpfUtil.AddToGrid(new System.Windows.Shapes.Rectangle()
                        {
                          HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                          Fill = System.Windows.Media.Brushes.LightGray,
                          Height = 1,
                          Margin = new Thickness(5)
                        }, _Grid, 0, _Grid.RowDefinitions.Count - 1, 4, 1);
    }

    #endregion

    #region Events

    /// <summary>
    /// Dispatches on the clicked button's Tag, which is the row label. Value-kind labels set
    /// exactly one matching flag; min and max numbers are wrapped as numeric cells; other labels
    /// build an expression string around the bracketed field name.
    /// </summary>
    private void Menu_OnClick(object sender, RoutedEventArgs e)
    {
      var tag = (string)((ImageButton)sender).Tag;
      if (tag == "Text"
       || tag == "Num"
       || tag == "Boolean"
       || tag == "Error"
       || tag == "Null"
       )
      {
        ColumnFilterService.SetClipboardXaml(_FieldName, (tag == "Text"), (tag == "Num"), (tag == "Boolean"), (tag == "Error"), (tag == "Null"), false);
      }
      else if (tag == "Min Number")
      {
        ColumnFilterService.SetClipboardXaml(_FieldName, Cell.NewNumber(_Profile.MinNumber), false);
      }
      else if (tag == "Max Number")
      {
        ColumnFilterService.SetClipboardXaml(_FieldName, Cell.NewNumber(_Profile.MaxNumber), false);
      }
      else
      {
        // Stays empty for a tag none of the branches below match.
        string clip = string.Empty;
        if (tag == "Integer")
        {
          clip = $"[{_FieldName}]";
        }
        else if (tag == "Non-Integer")
        {
          clip = $"!IsBool([{_FieldName}]) && !IsError([{_FieldName}]) && !IsNull([{_FieldName}])";
        }
        else if (tag == "Date")
        {
          clip = $"!IsDate([{_FieldName}]) && !IsError([{_FieldName}]) && !IsNull([{_FieldName}])";
        }
        else if (tag == "DateTime")
        {
          clip = $"!IsNumber([{_FieldName}]) && !IsError([{_FieldName}]) && !IsNull([{_FieldName}])";
        }
        else if (tag == "Min Length")
        {
          clip = $"TextLength([{_FieldName}]) < {_Profile.MinTextLength}";
        }
        else if (tag == "Max Length")
        {
          clip = $"TextLength([{_FieldName}]) < {_Profile.MaxTextLength}";
        }
        ColumnFilterService.SetClipboardXaml(clip);
      }
      // Raised after every copy, whichever branch ran.
      OnProfileChanged();
    }

    /// <summary>
    /// Being async void, this returns to the caller at the first await, and rows are added later on
    /// the UI thread.
    /// </summary>
    public async void ShowColumnProfile(ActionBase action, string fieldName)
    {
      _FieldName = fieldName;
      // Cancels the token an earlier call passed to its profile task and hides its pending loading
      // message.
      CancelPending();

      // Cleared before the checks, so an uncalculated output or empty field name leaves an empty
      // grid.
      ClearRows();
      var meta = action.FirstOutput;
      if (MetaDataset.IsCalculated(meta) && !string.IsNullOrEmpty(fieldName))
      {
        var foundCol = meta.Dataset.FindField(fieldName);
        // FSharpOption None is represented as null, so this is a null check on the lookup result.
        if (foundCol != FSharpOption<Field>.None)
        {
          _LoadingMsgSource = new CancellationTokenSource();
          // Runs until its 50 ms delay and returns; the profile work below proceeds meanwhile.
          ShowLoadingMessageAsync(_LoadingMsgSource.Token); // Do not await
          try
          {
            // Restored in the finally block, whether the profile completes, is cancelled or
            // throws.
            Mouse.OverrideCursor = Cursors.Wait;
            var column = foundCol.Value;
            _ProfileSource = new CancellationTokenSource();
            // Here we are offloading the profile to exit this thread so the UI can load the message we setup abov
            var token = _ProfileSource.Token;
            // The token goes both to GetProfile and to Task.Run, so a cancel before the task
            // starts yields a cancelled task without running the profile.
            _Profile = await Task.Run(() => column.GetProfile(token), token);
            var numFmt = column.MetaColumn.Format;
            // Every percentage is relative to column.Length; Integer and Non-Integer are indented
            // 15 under Num, Date and DateTime 30 under them.
            AddProgressRow("Text", _Profile.TextCount, column.Length, 5, TextBrush, "Null");
            AddProgressRow("Num", _Profile.NumCount, column.Length, 5, NumberBrush, "Null");
            AddProgressRow("Integer", _Profile.IntegerCount, column.Length, 15, NumberBrush, "Null");
            AddProgressRow("Date", _Profile.DateCount, column.Length, 30, DateBrush, "Null");
            AddProgressRow("Non-Integer", _Profile.NonIntegerCount, column.Length, 15, NumberBrush, "Null");
            AddProgressRow("DateTime", _Profile.DateTimeCount, column.Length, 30, DateBrush, "Null");
            AddProgressRow("Boolean", _Profile.BoolCount, column.Length, 5, BoolBrush, "Null");
            AddProgressRow("Error", _Profile.ErrorCount, column.Length, 5, ErrorBrush, "Null");
            AddProgressRow("Null", _Profile.NullCount, column.Length, 5, NullBrush, "Null");
            AddHorizonalLine();
            // Length rows get copy buttons only when text values exist; otherwise they show "None"
            // with no button.
            if (_Profile.TextCount > 0)
            {
              AddTextRow("Min Length", _Profile.MinTextLength.ToString(), true, 5, "Null");
              AddTextRow("Max Length", _Profile.MaxTextLength.ToString(), true, 5, "Null");
            }
            else
            {
              AddTextRow("Min Length", "None", false, 5, "Null");
              AddTextRow("Max Length", "None", false, 5, "Null");
            }
            AddHorizonalLine();
            if (_Profile.NumCount > 0)
            {
              AddLinkRow("Min Number", ContractsUtil.FormatNumber(_Profile.MinNumber, numFmt), 5, true, "Null");
              AddLinkRow("Max Number", ContractsUtil.FormatNumber(_Profile.MaxNumber, numFmt), 5, true, "Null");
              // Num Sum has no button, so Menu_OnClick never receives its tag.
              AddLinkRow("Num Sum", _Profile.NumSum.HasValue ? ContractsUtil.FormatNumber(_Profile.NumSum.Value, numFmt) : "None", 5, false, "Null");
            }
            else
            {
              AddTextRow("Min Number", "None", false, 5, "Null");
              AddTextRow("Max Number", "None", false, 5, "Null");
              AddTextRow("Num Sum", "None", false, 5, "Null");
            }
            // Cancels the delayed message and puts the scroll viewer back, since
            // ShowLoadingMessageAsync may have swapped in the message view.
            StopLoadingMessage();
            this.Content = _ScrollViewer;
          }
          catch (OperationCanceledException)
          {
          }
          finally
          {
            Mouse.OverrideCursor = null;
          }
        }
      }
    }

    /// <summary>
    /// The short delay means a fast profile calls StopLoadingMessage first, cancelling this before
    /// the message ever replaces the rows.
    /// </summary>
    private async void ShowLoadingMessageAsync(CancellationToken cancelToken)
    {
      try
      {
        // A little pause before showing message
        await Task.Delay(50, cancelToken);
        // Checked again after the delay in case cancellation arrived just as it completed.
        if (!cancelToken.IsCancellationRequested)
        {
          WpfUtil.SetVisibility(true, _MessageView);
          this.Content = _MessageView;
        }
      }
      catch (OperationCanceledException)
      {
      }
    }

    private void StopLoadingMessage()
    {
      _LoadingMsgSource?.Cancel();
      WpfUtil.SetVisibility(false, _MessageView);
    }

    /// <summary>
    /// Public so the owner can stop a running profile and loading message, not only a new
    /// ShowColumnProfile call.
    /// </summary>
    public void CancelPending()
    {
      _ProfileSource?.Cancel();
      _LoadingMsgSource?.Cancel();
    }

    #endregion

    #region IHistogramHost

    /// <summary>
    /// Part of IHistogramHost; raised through OnProfileChanged after each copy-button click.
    /// </summary>
    public event EventHandler ProfileChanged;

    protected void OnProfileChanged()
    {
      ProfileChanged?.Invoke(this, EventArgs.Empty);
    }

    #endregion
  }
}
