using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;
using Morph.SelectQuery;

using az = Morph.Wpf.Common.Utils;

#nullable disable
namespace Views
{
  internal sealed class DateTimeTextBox : TextBox
  {
    private EventHandler valueChanged;

    public DateTimeTextBox()
    {
      this.Style = (Style) this.FindResource((object) LocalizedText.htr(-1439025725));
    }

    public override void OnApplyTemplate()
    {
      Button button = this.GetTemplateChild(LocalizedText.htr(-1439025802)) as Button;
      if (button != null)
        button.Click += (RoutedEventHandler) ((v1, v2) =>
        {
          DateTime? nullableValue = this.ParseValue();
          if (!DateTimePickerDialog.afvz(ref nullableValue, Window.GetWindow((DependencyObject) this)))
            return;
          this.ApplyValue(nullableValue);
        });
      base.OnApplyTemplate();
    }

    private void OnPickerButtonClick(object sender, RoutedEventArgs e)
    {
      DateTime? nullableValue = this.ParseValue();
      if (!DateTimePickerDialog.afvz(ref nullableValue, Window.GetWindow((DependencyObject) this)))
        return;
      this.ApplyValue(nullableValue);
    }

    /// <summary>
    /// Parses with the current culture. It returns null for empty text and for text that does not
    /// parse, so callers cannot tell those two apart here; HasInvalidText does.
    /// </summary>
    public DateTime? ParseValue()
    {
      DateTime? nullable = new DateTime?();
      DateTime result;
      if (!string.IsNullOrEmpty(this.Text) && DateTime.TryParse(this.Text, out result))
        nullable = new DateTime?(result);
      return nullable;
    }

    public void ApplyValue(DateTime? value)
    {
      DateTime? nullable = value;
      DateTime? dateTime = this.ParseValue();
      // Returns without touching Text or raising ValueChanged when the new value equals what the
      // current text already parses to. Both null counts as equal, so setting null on empty or
      // unparsable text is a no-op.
      if (nullable.HasValue == dateTime.HasValue && (!nullable.HasValue || nullable.GetValueOrDefault() == dateTime.GetValueOrDefault()))
        return;
      if (value.HasValue)
      {
        // The default ToString output has no fractional seconds, so a value with milliseconds
        // would not survive a round trip through ParseValue. This branch builds a format from the
        // culture's short date and long time patterns instead.
        if (value.Value.Millisecond > 0)
        {
          string newValue = Regex.Replace(DateTimeFormatInfo.CurrentInfo.LongTimePattern, LocalizedText.htr(-1439025628), LocalizedText.htr(-1439025611));
          this.Text = value.Value.ToString(DateTimeFormatInfo.CurrentInfo.ShortDatePattern + LocalizedText.htr(-1438926107) + newValue);
        }
        else
          this.Text = value.Value.ToString();
      }
      else
        this.Text = string.Empty;
      // Raised only after Text has changed. Typing in the box does not go through here and raises
      // nothing.
      this.RaiseValueChanged(EventArgs.Empty);
    }

    public bool HasInvalidText()
    {
      // Whitespace-only text counts as empty, not invalid.
      return !string.IsNullOrWhiteSpace(this.Text) && !this.ParseValue().HasValue;
    }

    /// <summary>
    /// Fails in two distinct cases, unparsable text and no value at all, each with its own message.
    /// Focus moves to the box before the error is reported, so the user lands on the field. True
    /// only when a date is present.
    /// </summary>
    public bool ValidateValue(string label)
    {
      if (this.HasInvalidText())
      {
        this.Focus();
        ErrorReporter.een(label + LocalizedText.htr(-1439037398), (DependencyObject) this);
        return false;
      }
      if (this.ParseValue().HasValue)
        return true;
      this.Focus();
      ErrorReporter.een(label + LocalizedText.htr(-1439033439), (DependencyObject) this);
      return false;
    }

    public void AddValueChangedHandler(EventHandler handler)
    {
      // Delegates are immutable, so the combined handler is published with compare-and-swap. If
      // another thread replaced the field in between, the loop retries against the new value
      // instead of losing that change.
      EventHandler current = this.valueChanged;
      EventHandler comparand;
      do
      {
        comparand = current;
        EventHandler eventHandler = (EventHandler) Delegate.Combine((Delegate) comparand, (Delegate) handler);
        current = Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, eventHandler, comparand);
      }
      while (current != comparand);
    }

    public void RemoveValueChangedHandler(EventHandler handler)
    {
      EventHandler current = this.valueChanged;
      EventHandler comparand;
      do
      {
        comparand = current;
        EventHandler eventHandler = (EventHandler) Delegate.Remove((Delegate) comparand, (Delegate) handler);
        current = Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, eventHandler, comparand);
      }
      while (current != comparand);
    }

    private void RaiseValueChanged(EventArgs e)
    {
      // The field is read once into a local, so a concurrent removal cannot make it null between
      // the check and the call.
      EventHandler handler = this.valueChanged;
      if (handler == null)
        return;
      handler((object) this, e);
    }
  }
}

