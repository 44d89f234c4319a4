/*
 * Turns a WPF text box into a numeric editor whose nullable decimal Value binds two ways. Text and
 * Value follow each other in both directions: edits and focus loss parse Text into Value, and an
 * outside change to Value rewrites Text through UpdateText. Keystrokes are rebuilt by hand, pastes
 * are checked before they replace the text, and the template's buttons, the arrow keys and the
 * mouse wheel step the value within Minimum and Maximum. Validate reports the first failing rule
 * through an error dialog. ShowButtons and UpdateToolTips call ApplyTemplate first so that the
 * button fields are set before they are used.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed class NumericTextBox : ActionTextBox
  {
    private bool allowDecimals;
    private bool isRequired;

    private RepeatButton upButton;
    private RepeatButton downButton;
    /// <summary>
    /// While true, OnTextChanged leaves Value alone. Only UpdateText sets it, and only while it
    /// clears Text to empty.
    /// </summary>
    private bool suppressValueUpdate;
    private bool showButtons = true;
    /// <summary>
    /// Invariant separators ("." and "-") match the invariant Convert.ToDecimal calls, so typed
    /// text parses the same way under any user locale.
    /// </summary>
    private readonly string decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator;
    private readonly string negativeSign = NumberFormatInfo.InvariantInfo.NegativeSign;
    /// <summary>
    /// The invariant currency group separator is ",". Validate rejects any text that contains it.
    /// </summary>
    private readonly string groupSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
    private decimal? minimum;
    private decimal? maximum;
    /// <summary>
    /// When false, GetIncrement returns the stored step and the buttons get no tooltips. When true,
    /// the modifier keys pick the increment and the stored step is not used.
    /// </summary>
    private bool stepEnabled = true;
    private decimal step = 1;

    /// <summary>
    /// The value defaults to null and binds two ways by default. The callback converts the new
    /// value with the invariant culture before it formats it into Text.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value", typeof(decimal?), typeof(NumericTextBox),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (obj, args) =>
      {
        // Text that already parses to the new value is kept as typed.
        if (((NumericTextBox) obj).ParseValue() != (decimal?) args.NewValue)
          ((NumericTextBox) obj).UpdateText(args.NewValue == null ? null : Convert.ToDecimal(args.NewValue, CultureInfo.InvariantCulture));
      }));

    public NumericTextBox()
    {
      // FindResource throws when no resource with this key can be reached, so the style must be
      // defined in scope.
      Style = (Style)FindResource("NumericUpDownTextBoxStyle");

      // SetStep also runs UpdateToolTips, which applies the template so the buttons get their
      // tooltips at construction.
      SetStep(1);

      // Every paste goes through OnPasting, which cancels the default paste command.
      DataObject.AddPastingHandler(this, OnPasting);
    }

    public bool AllowDecimals
    {
      get { return allowDecimals; }
      set { allowDecimals = value; }
    }

    public bool IsRequired
    {
      get { return isRequired; }
      set { isRequired = value; }
    }

    public bool ShowButtons
    {
      get { return showButtons; }
      set
      {
        // The template is applied first so the button fields exist before their visibility is set.
        // If a part is missing, only the flag is stored.
        ApplyTemplate();

        showButtons = value;

        if (upButton != null)
        {
          WpfUtil.SetVisibility(showButtons, upButton);
        }

        if (downButton != null)
        {
          WpfUtil.SetVisibility(showButtons, downButton);
        }
      }
    }

    public decimal? Minimum
    {
      get { return minimum; }
      set
      {
        minimum = value;
        UpdateToolTips();
      }
    }

    public decimal? Maximum
    {
      get { return maximum; }
      set
      {
        maximum = value;
        UpdateToolTips();
      }
    }

    public bool IsStepEnabled()
    {
      return stepEnabled;
    }

    public void SetStepEnabled(bool enabled)
    {
      stepEnabled = enabled;
      UpdateToolTips();
    }

    public decimal GetStep()
    {
      return step;
    }

    public void SetStep(decimal value)
    {
      step = value;
      UpdateToolTips();
    }

    public decimal? Value
    {
      get { return (decimal?)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public override void OnApplyTemplate()
    {
      // A template without these named parts leaves the fields null, and stepping by button, the
      // tooltips and the visibility toggle then do nothing.
      upButton = (RepeatButton)GetTemplateChild("PART_NUDUpButton");
      if (upButton != null)
      {
        upButton.Click += UpButton_Click;
      }

      downButton = (RepeatButton)GetTemplateChild("PART_NUDDownButton");
      if (downButton != null)
      {
        downButton.Click += (sender, args) => Decrement();
      }

      base.OnApplyTemplate();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      if (e.Key == Key.Up)
      {
        Increment();
        e.Handled = true;
      }
      else if (e.Key == Key.Down)
      {
        Decrement();
        e.Handled = true;
      }
      else if (e.Key == Key.Space)
      {
        e.Handled = true;
      }

      // Space is swallowed so that it can never be inserted.
      base.OnPreviewKeyDown(e);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      // Wheel stepping is tied to the buttons being shown. A negative delta (wheel toward the
      // user) decrements.
      if (ShowButtons)
      {
        if (e.Delta < 0)
        {
          Decrement();
        }
        else
        {
          Increment();
        }
      }

      base.OnMouseWheel(e);
    }

    /// <summary>
    /// Typed text never reaches the base editor: e.Handled is set on every path, so this method
    /// alone rebuilds Text and the caret. When the length guard returns early, the input is not
    /// handled only when it is valid, and then falls through to normal insertion.
    /// </summary>
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
      // Near MaxLength the input is left to the base editor, which enforces the limit. For
      // example, with MaxLength 5 and Text "1234", a digit passes through, and a valid "." is
      // inserted as typed without the rebuilding below.
      if (MaxLength > 0 && Text.Length >= MaxLength - 1)
      {
        e.Handled = !IsValidInput(e.Text);
        return;
      }

      if (IsValidInput(e.Text))
      {
        var text = string.Empty;
        var caret = CaretIndex;
        text = Text;
        int index;
        var composed = false;
        int selectionLength = 0;
        if (SelectionLength > 0)
        {
          // Any selected text is deleted first, so the new character lands at the start of the
          // selection.
          text = text[..SelectionStart] + text[(SelectionStart + SelectionLength)..];
          caret = SelectionStart;
        }

        if (e.Text == decimalSeparator)
        {
          // Every existing separator is removed, and the caret moves left for each one that was
          // before it, so the new separator is the only one. For example, "1.5" with the caret at
          // 3 becomes "15" with the caret at 2.
          while (true)
          {
            index = text.IndexOf(decimalSeparator);
            if (index == -1)
            {
              break;
            }

            text = text[..index] + text[(index + 1)..];
            if (caret > index)
            {
              caret--;
            }
          }

          // A leading separator gets a zero, so ".5" becomes "0.5" and "-.5" becomes "-0.5".
          if (caret == 0)
          {
            text = "0" + text;
            caret++;
          }
          else if (caret == 1)
          {
            if (string.Empty + text[0] == negativeSign)
            {
              text = negativeSign + "0" + text[1..];
              caret++;
            }
          }

          // A separator typed at the end is followed by "0", and that zero is selected so the next
          // digit overwrites it. For example, "15" becomes "15.0" with "0" selected.
          if (caret == text.Length)
          {
            selectionLength = 1;
            composed = true;
            text = text + decimalSeparator + "0";
            caret++;
          }
        }
        else if (e.Text == negativeSign)
        {
          // Minus toggles the sign instead of inserting at the caret. Removing the sign moves the
          // caret left one place, and adding it moves the caret right.
          composed = true;

          if (Text.Contains(negativeSign))
          {
            text = text.Replace(negativeSign, string.Empty);
            if (caret != 0)
            {
              caret--;
            }
          }
          else
          {
            text = negativeSign + Text;
            caret++;
          }
        }

        if (!composed)
        {
          // The check compares caret against the edited text length, from which the slice is
          // taken.
          text = text[..caret] + e.Text + (caret < text.Length ? text[caret..] : string.Empty);
          caret++;
        }

        decimal number;
        try
        {
          // Text that cannot be converted, such as a lone "-" or an overflowing number, throws,
          // and the catch resets it to "0".
          number = Convert.ToDecimal(text, CultureInfo.InvariantCulture);

          var clamped = Clamp(number);
          // With Maximum 100, typing 150 is replaced by "100". With Minimum 10, typing "5" is kept
          // because 10 is farther from zero, so the user can go on to "50".
          if (Math.Abs(clamped) < Math.Abs(number))
          {
            // A bound closer to zero replaces the entry. That bound is formatted with
            // the invariant culture.
            text = clamped.ToString(CultureInfo.InvariantCulture);
          }
          else if (number == 0 && !text.Contains(decimalSeparator))
          {
            text = "0";
          }
        }
        catch
        {
          text = "0";
        }

        // Leading zeros are stripped unless a separator follows: "007" becomes "7" and "0.5"
        // stays.
        while (text.Length > 1 && text[0] == '0' && string.Empty + text[1] != decimalSeparator)
        {
          text = text[1..];
          if (caret > 0)
          {
            caret--;
          }
        }

        // The same stripping runs after a minus sign, so "-05" becomes "-5".
        while (text.Length > 2 && string.Empty + text[0] == negativeSign && text[1] == '0' && string.Empty + text[2] != decimalSeparator)
        {
          text = negativeSign + text[2..];
          if (caret > 1)
          {
            caret--;
          }
        }

        // Clamping and stripping can shorten the text, so the caret is pulled back inside it.
        if (caret > text.Length)
        {
          caret = text.Length;
        }

        // Setting Text runs OnTextChanged, which updates Value from the rebuilt text.
        Text = text;
        CaretIndex = caret;
        SelectionStart = caret;
        SelectionLength = selectionLength;
      }

      e.Handled = true;
    }

    private void OnPasting(object sender, DataObjectPastingEventArgs e)
    {
      var text = e.DataObject.GetData(typeof(string)) as string;

      text = SanitizePastedText(text);

      if (!string.IsNullOrEmpty(text))
      {
        // Accepted pasted text replaces the whole content, not the selection. Rejected text leaves
        // the box unchanged.
        Text = text;
      }

      e.CancelCommand();
      e.Handled = true;
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      if (!suppressValueUpdate)
      {
        // The Value callback then sees that the text parses to the same number and keeps it as
        // typed, so "1.0" is not rewritten as "1".
        Value = ParseValue();
      }

      base.OnTextChanged(e);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
      // The text is parsed again on focus loss even if an earlier update was suppressed.
      Value = ParseValue();
      base.OnLostFocus(e);
    }

    private void UpButton_Click(object sender, RoutedEventArgs e)
    {
      Increment();
    }

    private void UpdateToolTips()
    {
      const int ctrlStep = 10;
      const int shiftStep = 100;
      const int ctrlShiftStep = 1000;

      ApplyTemplate();

      if ((upButton == null) || (downButton == null))
      {
        return;
      }

      if (!IsStepEnabled())
      {
        upButton.ToolTip = null;
        downButton.ToolTip = null;
        return;
      }

      string toolTip = null;

      // Only shortcut lines whose step does not exceed Maximum are listed. With Maximum 50 only
      // the Ctrl line appears, and below 10 the tooltip stays null.
      if (Maximum == null || Maximum >= ctrlStep)
      {
        toolTip += string.Format(Localizer.Localize("Hold Ctrl: +{0}"), ctrlStep);
      }

      if (Maximum == null || Maximum >= shiftStep)
      {
        toolTip = StringUtil.AppendIfNotEmpty(toolTip, Environment.NewLine);
        toolTip += string.Format(Localizer.Localize("Hold Shift: +{0}"), shiftStep);
      }

      if (Maximum == null || Maximum >= ctrlShiftStep)
      {
        toolTip = StringUtil.AppendIfNotEmpty(toolTip, Environment.NewLine);
        toolTip += string.Format(Localizer.Localize("Hold Ctrl+Shift: +{0}"), ctrlShiftStep);
      }

      upButton.ToolTip = toolTip;
      downButton.ToolTip = toolTip;
    }

    private decimal GetIncrement()
    {
      if (!IsStepEnabled())
      {
        return GetStep();
      }

      // Modifiers must match exactly, so any combination that includes Alt steps by 1.
      if (Keyboard.Modifiers == ModifierKeys.Control)
      {
        return new decimal(10);
      }

      if (Keyboard.Modifiers == ModifierKeys.Shift)
      {
        return new decimal(100);
      }

      if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
      {
        return new decimal(1000);
      }

      return 1;
    }

    private void Increment()
    {
      var increment = GetIncrement();

      // With no value, stepping up starts from Minimum plus the increment (Minimum 5 gives 6). If
      // Minimum is null, the sum is null and Value stays null. Results above Maximum are capped to
      // it.
      var newValue = this.Value == null ? Minimum + increment : Maximum != null && this.Value + increment > Maximum ? Maximum : this.Value + increment;

      // A result whose current-culture text is longer than MaxLength is dropped and Value stays
      // unchanged.
      if (MaxLength > 0 && newValue.ToString().Length > MaxLength)
      {
        return;
      }

      Value = newValue;
    }

    private void Decrement()
    {
      var decrement = GetIncrement();
      var current = Value;

      // The lower bound is checked first. With Minimum 0, Value 0.5 and a step of 1, -0.5 becomes
      // 0. A null value yields Minimum, because null arithmetic makes the first comparison false.
      var newValue = Minimum != null && current - decrement < Minimum
                ? Minimum
                : current == null ? Minimum : current - decrement;

      if (MaxLength > 0 && newValue.ToString().Length > MaxLength)
      {
        return;
      }

      Value = newValue;
    }

    /// <summary>
    /// Checks run in order: empty, parse, group separator, range, then integer. The first failure
    /// calls onError, focuses the box, shows a dialog and returns false.
    /// </summary>
    public bool Validate(string fieldName, Action onError)
    {
      // Handle empty text
      if (string.IsNullOrWhiteSpace(Text))
      {
        if (IsRequired)
        {
          // Empty value is not allowed
          onError?.Invoke();
          Focus();
          MessageDialogs.ShowError(fieldName + " is required and cannot be empty.", this);
          return false;
        }
        else
        {
          // Empty value is allowed
          return true;
        }
      }

      // Parse text to number
      var parsed = NumberUtil.ParseTextToNumber(Text, true);

      if (!parsed.HasValue)
      {
        // Invalid number format
        onError?.Invoke();
        Focus();
        MessageDialogs.ShowError(fieldName + " has an invalid integer.", this);
        return false;
      }

      // Text that contains "," is rejected even when it parsed.
      if (Text.Contains(groupSeparator)) // thousand seperator
      {
        // Invalid number format
        onError?.Invoke();
        Focus();
        MessageDialogs.ShowError(fieldName + " has an invalid integer.", this);
        return false;
      }

      var isInRange = true;

      // Check minimum
      if (Minimum.HasValue && parsed.Value < Minimum.Value)
      {
        isInRange = false;
      }

      // Check maximum
      if (Maximum.HasValue && parsed.Value > Maximum.Value)
      {
        isInRange = false;
      }

      // Validate range
      if (!isInRange)
      {
        var m = "has a value that is out of the allowed range of ";
        if (Minimum.HasValue && Maximum.HasValue)
        {
          m += $"{Minimum.Value} through {Maximum.Value}";
        }
        else if (Minimum.HasValue)
        {
          m += "greater or equal to " + Minimum.Value;
        }
        else
        {
          // This branch is reached only when Maximum alone is set, because a range failure needs
          // at least one bound.
          m += $"less or equal to " + Maximum.Value;
        }

        onError?.Invoke();
        Focus();
        MessageDialogs.ShowError(fieldName + " " + m + ".", this);
        return false;
      }

      // Integer numbers are required
      if (!AllowDecimals)
      {
        // 2.5 differs from its truncation 2 and fails, while 2.0 passes.
        if (parsed.Value != Math.Truncate(parsed.Value))
        {
          onError?.Invoke();
          Focus();
          MessageDialogs.ShowError(fieldName + " requires an integer value.", this);
          return false;
        }
      }

      // is valid number
      return true;
    }

    public int? GetValueAsInt()
    {
      try
      {
        // The conversion rounds to the nearest integer, with halves going to the even one (2.5
        // gives 2). Values outside the int range throw and yield null.
        return Value == null ? null : Convert.ToInt32(Value, CultureInfo.InvariantCulture);
      }
      catch
      {
        return null;
      }
    }

    public void SetValueFromInt(int? value)
    {
      // Only Text is written. Value follows through OnTextChanged, except that clearing it leaves
      // Value as it was.
      UpdateText(value == null ? null : (decimal) value.Value);
    }

    public void UpdateText(decimal? value)
    {
      var text = value == null ? string.Empty : value.Value.ToString(CultureInfo.InvariantCulture);

      // Nothing is written when the text already matches, so the caret and any text change events
      // are left alone.
      if (Text != text)
      {
        if (value == null)
        {
          suppressValueUpdate = true;
        }

        Text = text;
        suppressValueUpdate = false;
      }
    }

    private decimal Clamp(decimal value)
    {
      // Minimum is tested first, so if Minimum exceeds Maximum, values below Minimum return
      // Minimum.
      if (Minimum != null && value < Minimum)
      {
        return Minimum.Value;
      }

      if (Maximum != null && value > Maximum)
      {
        return Maximum.Value;
      }

      return value;
    }

    private string SanitizePastedText(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }

      text = text.Trim();

      if (AllowDecimals)
      {
        try
        {
          Convert.ToDecimal(text, CultureInfo.InvariantCulture);
        }
        catch
        {
          text = string.Empty;
        }
      }
      else
      {
        try
        {
          // Without a format provider this conversion uses the current culture, unlike the decimal
          // branch.
          Convert.ToInt64(text);
        }
        catch
        {
          text = string.Empty;
        }
      }

      // Truncation happens after the parse check, so "12345" with MaxLength 3 becomes "123".
      if (MaxLength > 0 && text.Length > MaxLength)
      {
        text = text[..MaxLength];
      }

      return text;
    }

    private bool IsValidInput(string input)
    {
      if (AllowDecimals && input == decimalSeparator)
      {
        return true;
      }

      // A comparison with a null bound is false. So with Minimum 0 and no Maximum, minus is
      // rejected, and with no Minimum it is accepted.
      if ((Minimum < 0 || Maximum < 0 || Minimum == null) && input == negativeSign)
      {
        return true;
      }

      // char.IsDigit also accepts Unicode decimal digits from other scripts. An empty input passes
      // because All is true on an empty sequence.
      return input.All(char.IsDigit);
    }

    public decimal? ParseValue()
    {
      // This is the same call Validate uses, so Value and validation read the text the same way.
      return NumberUtil.ParseTextToNumber(Text, true);
    }
  }
}
