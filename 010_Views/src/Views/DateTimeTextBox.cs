/*
 * A text box that holds an optional date and time as text, with a picker button from its template
 * that opens a dialog seeded with the parsed value. Text is parsed with the current culture.
 * SetDate writes the text and raises Changed, which callers subscribe to through AddChanged and
 * RemoveChanged. Validate reports unparsable text and a missing required value as separate errors.
 */
using Morph.CSContracts.Util;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
  /// <summary>
  /// Text box that holds a date and time and offers a picker button.
  /// </summary>
  internal sealed class DateTimeTextBox : TextBox
  {
    private event EventHandler Changed;

    public DateTimeTextBox()
    {
      Style = (Style)FindResource(StringTable.Lookup(1419659987));
    }

    public override void OnApplyTemplate()
    {
      Button pickerButton = (Button)GetTemplateChild(StringTable.Lookup(1419660012));
      if (pickerButton != null)
      {
        // The button comes from the template, so it is wired here; a template without it simply
        // offers no picker.
        pickerButton.Click += OnPickerClick;
      }
      base.OnApplyTemplate();
    }

    private void OnPickerClick(object sender, RoutedEventArgs e)
    {
      DateTime? date = ParseDate();
      // The date is passed by reference so the dialog can replace it, and SetDate runs only when
      // the dialog reports acceptance.
      if (DateTimePickerDialog.PickDateTime(ref date, WpfUtil.FindParentByType<Window>(this)))
      {
        SetDate(date);
      }
    }

    public DateTime? ParseDate()
    {
      DateTime? result = null;
      DateTime value;
      if (!string.IsNullOrEmpty(Text) && DateTime.TryParse(Text, out value))
      {
        result = value;
      }
      return result;
    }

    public void SetDate(DateTime? date)
    {
      // Setting the value the text already parses to does nothing and raises no event. That
      // includes null over blank or unparsable text, which is left as it is.
      if (date == ParseDate())
      {
        return;
      }

      if (date.HasValue)
      {
        // With milliseconds, the time part uses a regex-rewritten long time pattern after the
        // short date pattern. Otherwise the default general format is used, which omits
        // milliseconds.
        if (date.Value.Millisecond > 0)
        {
          string timePattern = Regex.Replace(DateTimeFormatInfo.CurrentInfo.LongTimePattern, StringTable.Lookup(1419659906), StringTable.Lookup(1419659923));
          Text = date.Value.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern + StringTable.Lookup(1419669261) + timePattern);
        }
        else
        {
          Text = date.Value.ToString();
        }
      }
      else
      {
        Text = string.Empty;
      }
      OnValueChanged(EventArgs.Empty);
    }

    public bool HasInvalidText()
    {
      // Whitespace-only text counts as empty rather than invalid, so only the required check can
      // reject it.
      if (!string.IsNullOrWhiteSpace(Text))
      {
        return !ParseDate().HasValue;
      }
      return false;
    }

    public bool Validate(bool required, string caption)
    {
      if (HasInvalidText())
      {
        Focus();
        MessageService.ShowError(caption + StringTable.Lookup(1419666309), null);
        return false;
      }
      // Reached only when the text is blank, so this rejects an empty value when one is required.
      if (required && !ParseDate().HasValue)
      {
        Focus();
        MessageService.ShowError(caption + StringTable.Lookup(1419666300), null);
        return false;
      }
      return true;
    }

    public void AddChanged(EventHandler handler)
    {
      Changed += handler;
    }

    public void RemoveChanged(EventHandler handler)
    {
      Changed -= handler;
    }

    protected void OnValueChanged(EventArgs e)
    {
      Changed?.Invoke(this, e);
    }
  }
}
