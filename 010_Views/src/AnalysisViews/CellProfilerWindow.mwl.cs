/*
 * Shows a profile of a single cell in its own window. The constructor builds the controls,
 * restores the saved window size and position, then calls ShowCell. ShowCell writes the cell's
 * text and binds a list of label/value pairs chosen by the cell's kind, then scrolls back to the
 * top. ShowCell is public and sets both the text and the list on every path, so each call replaces
 * what an earlier call showed. Closing the window saves its size and position to the same global
 * config element that was read at start.
 */
using System;
using System.Windows;
using Morph.FSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using System.Collections.Generic;
using System.Globalization;
using Morph.CSContracts.Util;

namespace AnalysisViews
{
  /// <summary>
  /// This class opens the Cell Profiler window and displays formatting information about a single cell
  /// </summary>
  internal sealed partial class CellProfilerWindow : Window
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="cell">Cell</param>
    /// <param name="format">Column format</param>
    public CellProfilerWindow(Cell cell, ColumnFormat format)
    {
      InitializeComponent();
      SetWindowSizeAndLocation();
      ShowCell(cell, format);
    }

    protected override void OnClosed(EventArgs e)
    {
      // Save the window size and location for the next run
      SaveWindowSizeAndLocation();

      // The size and position are saved before the base close handling runs.
      base.OnClosed(e);
    }

    public void ShowCell(Cell cell, ColumnFormat format)
    {
      if (cell != null)
      {
        var cellText = cell.ToString();
        this.ValueText.Text = cellText;

        var profiles = new List<Tuple<string, string>>();

        if (cell.IsText)
        {
          profiles.Add(new Tuple<string, string>(Translate("Type"), "Text"));
          profiles.Add(new Tuple<string, string>(Translate("Length"), cellText.Length.ToString()));

          // Leading spaces
          var trimStartCellText = cellText.TrimStart();
          // TrimStart and TrimEnd remove any whitespace, not just spaces. Trailing whitespace is
          // measured on the start-trimmed text, so a cell of only whitespace counts it all as
          // leading. For example, "  ab " has length 5 and start-trims to "ab " of length 3,
          // giving 2 leading and 1 trailing.
          var leadingSpaces = cellText.Length - trimStartCellText.Length;
          profiles.Add(new Tuple<string, string>(Translate("Leading Spaces"), leadingSpaces.ToString()));

          // Trailing spaces
          var trailingSpaces = trimStartCellText.Length - trimStartCellText.TrimEnd().Length;
          profiles.Add(new Tuple<string, string>(Translate("Trailing Spaces"), trailingSpaces.ToString()));
        }

        else if (cell.IsNumber)
        {
          // The cast depends on the IsNumber check above, and Item is the numeric value.
          var cellNumber = ((Cell.Number)cell).Item;

          profiles.Add(new Tuple<string, string>(Translate("Type"), "Number"));
          profiles.Add(new Tuple<string, string>(Translate("Decimal places"), NumberUtil.CountDecimalPlaces(cellNumber).ToString()));

          // A rounded value is shown only when the column has a format, as the cell's text under
          // that format.
          if (format != ColumnFormat.None)
          {
            profiles.Add(new Tuple<string, string>(Translate("Rounded value"), ContractsUtil.GetCellText(cell, format, (CultureInfo)null)));
          }
        }

        else if (cell.IsBoolean)
        {
          profiles.Add(new Tuple<string, string>(Translate("Type"), "Boolean"));
        }

        else if (cell.IsError)
        {
          profiles.Add(new Tuple<string, string>(Translate("Type"), "Error"));
        }

        else if (cell.IsNothing)
        {
          profiles.Add(new Tuple<string, string>(Translate("Type"), "Nothing"));
        }

        // A cell of none of the checked kinds still shows its text, but its list is empty.
        this.ProfileItems.ItemsSource = profiles;
      }
      else
      {
        this.ValueText.Text = Translate("No cell selected");
        // Clearing the list keeps the previous cell's profile from staying on screen.
        this.ProfileItems.ItemsSource = null;
      }

      // Each new cell starts at the top, not at the last scroll position.
      this.ContentScroller.ScrollToHome();
    }

    private void SetWindowSizeAndLocation()
    {
      WindowSettingsElement wse = AppHost.LoadGlobalConfig().CellProfilerWindowLocationAndSize;

      ConfigurationUtil.ReadWindowLocationAndSize(this, wse, true);
    }

    private void SaveWindowSizeAndLocation()
    {
      WindowSettingsElement wse = AppHost.LoadGlobalConfig().CellProfilerWindowLocationAndSize;

      ConfigurationUtil.SaveWindowLocationAndSize(this, wse);
    }

    protected string Translate(string text)
    {
      // A missing translation gives an empty label instead of null.
      return Localizer.Localize(this, text) ?? string.Empty;
    }
  }
}
