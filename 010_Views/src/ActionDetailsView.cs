/*
 * Builds a tooltip popup that describes one action of a table: a header with its 1-based position
 * and name, an optional note, a status icon with text, and a footer with field and row counts for
 * the inputs and output, a reference count and the elapsed time. The constructor builds the
 * control tree once, and RefreshDisplay only fills it from Action and switches parts on or off.
 * Each footer line has a fixed layout (separator, image, text block) that SetInputLineCounts and
 * the reference code find by type and position, so the layout and those lookups must change
 * together. SetAction refreshes at once, while SetActionDeferred does so through ShowAfterDelay.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using Views;
using Image = System.Windows.Controls.Image;

/// <summary>
/// Popup showing the details of an action.
/// </summary>
internal sealed class ActionDetailsView : TooltipPopup
{
  /// <summary>
  /// Builds the fixed control tree: a vertical stack inside a border, holding the header text, the
  /// note, the image and status grid, and the footer dock panel.
  /// </summary>
  public ActionDetailsView()
  {
    // 1. Create the root container
    var Stackpanel_1 = ControlFactory.CreateStackPanel(
      Orientation.Vertical,
      null,
      (Brush)FindResource("ddActionBackgroundBrush"),
      HorizontalAlignment.Stretch,
      VerticalAlignment.Stretch);

    // 2. Wrap it into a border
    var borderContainer = ControlFactory.CreateBorder(
      Stackpanel_1,
      "ddActionBackgroundBrush",
      "ddSeperatorBrush",
      null,
      null,
      null,
      null);
    // The border, not the stack, becomes the popup content, so the separator-coloured frame
    // surrounds everything.
    Child = borderContainer;

    // Create and add top label box (index + label)
    _actionIndex = ControlFactory.CreateTextBlock(
      null,
      new Thickness(10),
      HorizontalAlignment.Left,
      VerticalAlignment.Center,
      true,
      false,
      false,
      null,
      12);
    // The header sits first in the stack; RefreshDisplay sets its text.
    Stackpanel_1.Children.Add(_actionIndex);

    // action usernote
    _actionNote = new NoteLinkView
    {
      Margin = new Thickness(10, 00, 10, 10),
    };
    // The note starts with no content and is hidden by RefreshDisplay whenever the action has no
    // note.
    Stackpanel_1.Children.Add(_actionNote);

    // Add grid: image and text.
    _actionGrid = new Grid
    {
      Margin = new Thickness(10, 00, 10, 10),
    };

    // Column 0 sizes to the 16x16 image and column 1 takes the remaining width for the status
    // text.
    WpfUtil.AddGridColumns(_actionGrid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
    Stackpanel_1.Children.Add(_actionGrid);

    _actionImage = ControlFactory.CreateImage(
      null,
      16,
      16,
      null,
      HorizontalAlignment.Left,
      VerticalAlignment.Center,
      null);
    WpfUtil.AddToGrid(_actionImage, _actionGrid, 0, 0, 1, 1);

    _actionStatusText = ControlFactory.CreateTextBlock(
      null,
      new Thickness(5, 0, 0, 0),
      HorizontalAlignment.Stretch,
      VerticalAlignment.Center,
      true,
      false,
      false,
      null,
      12);
    WpfUtil.AddToGrid(_actionStatusText, _actionGrid, 1, 0, 1, 1);

    // Add footer bar
    bool fixWidth = false;
    var y = (Brush)FindResource("ddActionFooterBorder");
    // The footer must exist before the CreateFooterLine calls below, because each call adds its
    // row to _footer.
    _footer = ControlFactory.CreateDockPanel(fixWidth, null, y);
    Stackpanel_1.Children.Add(_footer);

    // The order of these calls fixes the left-to-right order: first input, second input, output,
    // then the reference line.
    _inputLine = CreateFooterLine(ResourceStrings.ResolveString(548411297));
    _inputLine2 = CreateFooterLine(ResourceStrings.ResolveString(548411211));
    _outputLine = CreateFooterLine(ResourceStrings.ResolveString(548411252));

    // The reference line repeats the footer-line layout, but its text block holds plain text
    // instead of runs, because it shows a single count.
    _refLine = ControlFactory.CreateStackPanel(
      Orientation.Horizontal,
      null,
      null,
      HorizontalAlignment.Stretch,
      VerticalAlignment.Stretch);
    _refLine.Children.Add(ControlFactory.CreateVerticalSeparator(null, null, null));
    _refLine.Children.Add(ControlFactory.CreateImage(
      ResourceLoader.GetImage(ResourceStrings.ResolveString(548616768)),
      16,
      16,
      new Thickness(10, 3, 0, 3),
      HorizontalAlignment.Left,
      VerticalAlignment.Center,
      null));
    _refLine.Children.Add(ControlFactory.CreateTextBlock(
      null,
      new Thickness(5, 3, 5, 3),
      HorizontalAlignment.Stretch,
      VerticalAlignment.Center,
      false,
      false,
      false,
      null,
      null));
    _footer.Children.Add(_refLine);

    _footerStopwatch = ControlFactory.CreateTextBlock(
      null,
      new Thickness(20, 0, 5, 0),
      HorizontalAlignment.Right,
      VerticalAlignment.Center,
      false,
      false,
      false,
      null,
      12);
    _footer.Children.Add(_footerStopwatch);

    // The stopwatch is the last child and is docked right, so it sits at the far right edge while
    // the count lines stay on the left.
    DockPanel.SetDock(_footerStopwatch, Dock.Right);
  }

  private static readonly Brush _highlightBrush = SystemColors.HighlightBrush;
  private static readonly Brush _mutedBrush = SystemColors.GrayTextBrush;

  private readonly TextBlock _actionIndex;
  private readonly NoteLinkView _actionNote;
  private readonly Grid _actionGrid;
  private readonly Image _actionImage;
  private readonly TextBlock _actionStatusText;
  private readonly DockPanel _footer;
  private readonly StackPanel _inputLine;
  private readonly StackPanel _inputLine2;
  private readonly StackPanel _outputLine;
  private readonly StackPanel _refLine;
  private readonly TextBlock _footerStopwatch;

  /// <summary>
  /// The current action
  /// </summary>
  private ActionBase? iAction;

  /// <summary>
  /// The setter is private, so SetAction is the only way to change the shown action.
  /// </summary>
  public ActionBase? Action
  {
    get => iAction;
    private set => iAction = value;
  }

  public void SetAction(ActionBase action)
  {
    Action = action;
    RefreshDisplay();
  }

  /// <summary>
  /// A null action is ignored, so the view keeps whatever it showed before.
  /// </summary>
  public void SetActionDeferred(ActionBase? action)
  {
    if (action is not null)
    {
      ShowAfterDelay(() =>
      {
        SetAction(action);
      });
    }
  }

  /// <summary>
  /// Updates the view.
  /// </summary>
  public void RefreshDisplay()
  {
    // With no action, or an action outside a table, nothing is updated and the previous contents
    // stay on screen.
    if (Action is null ||
        Action.Table is null)
    {
      return;
    }

    try
    {
      // The position is shown 1-based: an action at index 2 is shown as 3.
      int index = Action.Table.Actions.IndexOf(Action);
      _actionIndex.Text = StringUtil.AbbreviateWithEllipsis(
        string.Format(Localizer.Localize(ResourceStrings.ResolveString(548411199)), index + 1, Action.LongDisplayName),
        150);

      // action usernote
      _actionNote.Note = Action.Note;
      // The note is hidden for both a null note and an empty one.
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(Action.Note), _actionNote);

      _actionImage.Source = WindowHelper.GetOverlayImage(Action);
      _actionStatusText.Text = GetStatusText(Action);
      // The whole image and status row is hidden when there is no overlay image, even if a status
      // text exists.
      WpfUtil.SetVisibility(_actionImage.Source is not null, _actionGrid);

      // Input count
      bool firstInputVisible = Action.IsFirstInputCalculated;
      // Counts are written only when the input is calculated; otherwise the line is just hidden
      // and keeps its old text.
      if (firstInputVisible)
      {
        SetInputLineCounts(_inputLine, Action.FirstInput.Dataset, false, false, false);
      }

      WpfUtil.SetVisibility(firstInputVisible, _inputLine);

      // Input 2 count
      bool secondInputVisible = Action.InputCount == 2 && Action.IsSecondInputCalculated;
      if (secondInputVisible)
      {
        // The third argument controls the separator, so a separator shows only when a line is
        // already visible to its left.
        SetInputLineCounts(_inputLine2, Action.SecondInput.Dataset, firstInputVisible, false, false);
      }

      WpfUtil.SetVisibility(secondInputVisible, _inputLine2);

      // Output count
      bool outputVisible = Action.IsOutputValid;
      if (outputVisible)
      {
        bool widthChanged = false;
        bool heightChanged = false;
        if (Action.IsOutputValid &&
            Action.InputCount > 0 &&
            Action.IsFirstInputCalculated)
        {
          // Changes are highlighted only for actions after the first. For example, at index 3 an
          // input of 10 fields and an output of 12 fields highlights the field count, while equal
          // row counts stay muted.
          widthChanged = index > 0 &&
                         Action.FirstInput.Dataset.Fields.Length !=
                         Action.FirstOutput.Dataset.Fields.Length;
          heightChanged = index > 0 && Action.FirstInput.Dataset.Length != Action.FirstOutput.Dataset.Length;
        }

        // The output's separator is shown only if at least one input line is visible.
        SetInputLineCounts(
          _outputLine,
          Action.FirstOutput.Dataset,
          firstInputVisible || secondInputVisible,
          widthChanged,
          heightChanged);
      }

      WpfUtil.SetVisibility(outputVisible, _outputLine);

      // Ref is visible if ref count > 0
      Action.RefParameterNames = new();
      // The list is replaced with a new empty one before CollectParameterNames runs, so the count
      // shown comes from what that call puts into it.
      Action.CollectParameterNames();
      var refVisible = !CollectionUtil.IsListNullOrEmpty(Action.RefParameterNames);
      if (refVisible)
      {
        // The reference line has exactly one text block and one rectangle, so First() picks the
        // count text and the separator.
        _refLine.Children.OfType<TextBlock>().First().Text = Action.RefParameterNames.Count.ToString();
        Rectangle rect = _refLine.Children.OfType<Rectangle>().First();
        WpfUtil.SetVisibility(firstInputVisible || secondInputVisible || outputVisible, rect);
      }

      WpfUtil.SetVisibility(refVisible, _refLine);

      // Stopwatch
      bool stopwatchVisible = outputVisible && !Action.IsSkipped;
      WpfUtil.SetVisibility(stopwatchVisible, _footerStopwatch);
      if (stopwatchVisible)
      {
        _footerStopwatch.Text = ActionDetailsView.FormatElapsed(Action.Stopwatch.Elapsed.TotalSeconds);
      }

      // The footer is hidden when none of its parts are visible.
      WpfUtil.SetVisibility(
        firstInputVisible || secondInputVisible || outputVisible || refVisible || stopwatchVisible, _footer);
    }
    catch (Exception exc)
    {
      // Any exception is handed to Global.HandleException, and the parts updated before it keep
      // their new values.
      Global.HandleException(exc);
    }
  }

  /// <summary>
  /// Creates a line for the footer
  /// </summary>
  private StackPanel CreateFooterLine(string imageName)
  {
    // outer row
    var row = ControlFactory.CreateStackPanel(
      Orientation.Horizontal,
      null,
      null,
      HorizontalAlignment.Stretch,
      VerticalAlignment.Stretch);

    // 1) separator
    row.Children.Add(ControlFactory.CreateVerticalSeparator(null, null, null));

    // 2) field-count image
    row.Children.Add(ControlFactory.CreateImage(
      ResourceLoader.GetImage(imageName),
      16,
      16,
      new Thickness(10, 3, 0, 3),
      HorizontalAlignment.Left,
      VerticalAlignment.Center,
      null));

    // 3) counts
    var textBlock = ControlFactory.CreateTextBlock(
      null,
      new Thickness(5, 3, 5, 3),
      HorizontalAlignment.Stretch,
      VerticalAlignment.Center,
      false,
      false,
      false,
      null,
      12);

    // The text block's inlines are, in order, the field-count run, a fixed " fld | " run and the
    // row-count run; SetInputLineCounts reads positions 0 and 2, so inserting another inline would
    // break that lookup.
    var fieldCountRun = new Run();
    textBlock.Inlines.Add(fieldCountRun);
    textBlock.Inlines.Add(new Run(" fld | "));
    var rowCountRun = new Run();
    textBlock.Inlines.Add(rowCountRun);
    row.Children.Add(textBlock);

    // The row is added to the footer here as a side effect, in addition to being returned for
    // later updates.
    _footer.Children.Add(row);

    return row;
  }

  /// <summary>
  /// Gets the brush for unchanged counts.
  /// </summary>
  /// <returns></returns>
  public static Brush GetMutedBrush() => _mutedBrush;

  /// <summary>
  /// Gets the brush for changed counts.
  /// </summary>
  /// <returns></returns>
  public static Brush GetHighlightBrush() => _highlightBrush;

  /// <summary>
  /// Set input count message.
  /// </summary>
  /// <param name="presentationLine">The presentation.</param>
  /// <param name="iDataset">The dataset.</param>
  /// <param name="iInputVisible"></param>
  /// <param name="widthChanged">if set to <c>true</c> [width changed].</param>
  /// <param name="heightChanged">if set to <c>true</c> [height changed].</param>
  private static void SetInputLineCounts(
    StackPanel presentationLine,
    Morph.FSContracts.Dataset iDataset,
    bool iInputVisible,
    bool widthChanged,
    bool heightChanged)
  {
    // The line has one text block and one separator rectangle, so both lookups by type find a
    // single match.
    var label = presentationLine.Children.OfType<TextBlock>().First();

    var fieldCountRun = (Run)label.Inlines.ElementAt(0);
    // Both counts use the same format string from ResourceStrings.
    fieldCountRun.Text = iDataset.Fields.Length.ToString(ResourceStrings.ResolveString(548637167));
    // A changed field count uses the highlight brush, and an unchanged one uses the muted brush.
    fieldCountRun.Foreground = widthChanged ? GetColorOnChange() : GetColor();

    var rowCountRun = (Run)label.Inlines.ElementAt(2);
    rowCountRun.Text = iDataset.Length.ToString(ResourceStrings.ResolveString(548637167));
    rowCountRun.Foreground = heightChanged ? GetColorOnChange() : GetColor();

    // update rect
    Rectangle rect = presentationLine.Children.OfType<Rectangle>().First();
    // The separator is hidden for the first visible line, so the footer never starts with a
    // separator.
    WpfUtil.SetVisibility(iInputVisible, rect);

    return;

    // These local functions only forward to the shared static brushes.
    static Brush GetColor() => GetMutedBrush();

    static Brush GetColorOnChange() => GetHighlightBrush();
  }

  /// <summary>
  /// Gets the status text.
  /// </summary>
  /// <param name="iAction">The i action.</param>
  /// <returns></returns>
  public static string GetStatusText(ActionBase? iAction)
  {
    // The checks run in priority order and the first match wins; for example, an action that is
    // skipped and also failed reports "Action is skipped". A null action, or one that matches no
    // rule, gives an empty string.
    if (iAction != null)
    {
      if (iAction.EnabledState == ActionEnabledState.RunOnce)
      {
        return Localizer.Localize("Will only run this time");
      }

      if (iAction.EnabledState == ActionEnabledState.RunNever)
      {
        return Localizer.Localize("Will never run");
      }

      if (iAction.EnabledState == ActionEnabledState.RunOnForEachRunOnly)
      {
        return Localizer.Localize("Will only run for each run");
      }

      // Restricted actions are reported only under a free licence, and only when no run-setting
      // text above has already matched.
      if (LicenseManager.LicenseInfo.IsFreeVersion() &&
          ActionRegistry.IsFlaggedAction(iAction))
      {
        return Localizer.Localize("Not available in free version");
      }

      if (iAction.IsSkipped)
      {
        return Localizer.Localize("Action is skipped");
      }

      if (iAction.State == ActionState.Failed)
      {
        return Localizer.Localize("Error");
      }

      // A cancelled action reads "Cancelled" if its first input was calculated, and "Not
      // processed" otherwise.
      if (iAction.State == ActionState.Cancelled)
      {
        if (iAction.IsFirstInputCalculated)
        {
          return Localizer.Localize("Cancelled");
        }

        return Localizer.Localize("Not processed");
      }
    }

    return string.Empty;
  }


  /// <summary>Provides text describing command elapsed time.</summary>
  /// <param name="iStopwatchElapsedTotalSeconds">Elapsed seconds.</param>
  /// <returns>Elapsed time in string format.</returns>
  public static string FormatElapsed(double iStopwatchElapsedTotalSeconds)
  {
    // Precision drops as the time grows. For example, 0.004 gives "< 0.01 s", 3.456 gives "3.46
    // s", 42.37 gives "42.4 s" and 1234.6 gives "1,235 s", with the separators depending on the
    // current culture.
    if (iStopwatchElapsedTotalSeconds < 0.01)
    {
      return $"< {0.01} s";
    }

    if (iStopwatchElapsedTotalSeconds < 10)
    {
      return $"{iStopwatchElapsedTotalSeconds:#,0.00} s";
    }

    if (iStopwatchElapsedTotalSeconds < 100)
    {
      return $"{iStopwatchElapsedTotalSeconds:#,0.0} s";
    }

    return $"{iStopwatchElapsedTotalSeconds:#,0} s";
  }
}
