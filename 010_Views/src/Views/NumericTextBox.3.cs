/*
 * A TextBox for decimal numbers that keeps the Value dependency property and Text in step: each
 * text change reparses Value, and a Value change from code or a binding rewrites Text only when
 * the text no longer matches. Typed input is filtered and rebuilt in OnPreviewTextInput. Pastes
 * are accepted only when the whole text parses as a number. The template's up and down buttons and
 * the arrow keys step Value through increase and decrease, clamped to Minimum and Maximum.
 * Validate is called separately, as the dialog's Save does, and reports the first problem through
 * DialogService.ShowError.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
   internal sealed class NumericTextBox : TextBox
    {

        public NumericTextBox()
        {
            // FindResource throws when the key cannot be found up the resource tree, so this style
            // must be reachable wherever the control is created.
            this.Style = (Style)this.FindResource("MorphTextBoxStyle");
            Increment = 1;
            DataObject.AddPastingHandler(this, pasteHandler);
        }

        private void pasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            // After trimming, the pasted text must parse whole as a decimal, or as an Int64 when
            // AllowDecimals is off. It then replaces the entire Text rather than being inserted at
            // the caret. For example, " 42 " sets Text to "42", while "4.5" without AllowDecimals
            // leaves Text unchanged.
            text = cleanUpTextFromPaste(text);
            if (!string.IsNullOrEmpty(text))
            {
                this.Text = text;
            }
            // The paste is cancelled in every case, so the default paste never inserts the raw
            // clipboard text.
            e.CancelCommand();
            e.Handled = true;
        }

        /// <summary>
        /// Defaults to null and binds two-way by default; onValueChanged carries changes from code
        /// or bindings into Text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
          "Value",
          typeof(decimal?),
          typeof(NumericTextBox),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(onValueChanged)));

        /// <summary>
        /// A null Minimum means no lower bound, and it also lets isInt accept the minus sign.
        /// </summary>
        public decimal? Minimum { get; set; }

        public decimal? Maximum { get; set; }

        public decimal Increment { get; set; }

        /// <summary>The step of the up and down buttons (<see cref="Increment" />), in the form the dialogs call it.</summary>
        public decimal GetStep() => Increment;

        public void SetStep(decimal value) => Increment = value;

        public bool AllowDecimals { get; set; }

        private bool showButtons = true;

        private bool stepEnabled;

        private RepeatButton upButton;

        private RepeatButton downButton;

        /// <summary>
        /// Shows or hides the up and down buttons of the template.
        /// </summary>
        public bool ShowButtons
        {
            get { return showButtons; }
            set
            {
                // ApplyTemplate runs first, so OnApplyTemplate has filled upButton and downButton
                // when the template has those parts; without them only the flag is stored.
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

        /// <summary>
        /// With stepping enabled, a button or arrow key steps by 1, by 10 with Ctrl, by 100 with
        /// Shift and by 1000 with Ctrl+Shift; disabled, it steps by Increment.
        /// </summary>
        public bool IsStepEnabled()
        {
            return stepEnabled;
        }

        public void SetStepEnabled(bool enabled)
        {
            stepEnabled = enabled;
        }

        private decimal GetIncrement()
        {
            if (!IsStepEnabled())
            {
                return Increment;
            }

            // Modifiers are compared for exact equality, so any extra key falls through to a step
            // of 1. For example, Ctrl+Shift gives 1000 but Ctrl+Alt gives 1.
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

        public bool IsRequired { get; set; }

        public override void OnApplyTemplate()
        {
            // Null when the template lacks the part; the button is then left unwired and
            // ShowButtons skips it.
            RepeatButton button = (RepeatButton)GetTemplateChild("PART_IncreaseNumericValue");
            upButton = button;

            if (button != null)
            {
                button.Click += delegate (object e, RoutedEventArgs v)
                  {
                      increase();
                  };
            }
            RepeatButton buttonDown = (RepeatButton)GetTemplateChild("PART_DecreaseNumericValue");
            downButton = buttonDown;
            if(buttonDown != null)
            {
                buttonDown.Click += delegate (object e, RoutedEventArgs v)
                {
                    decrease();
                };
            }
            base.OnApplyTemplate();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Arrow keys step like the buttons, and GetIncrement reads the modifiers held at this
            // key press.
            if (e.Key == Key.Up)
            {
                increase();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                decrease();
                e.Handled = true;
            }
            // Up/Down are marked handled so the caret does not also move.
            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // isInt checks only the typed piece, not the resulting text; rejected input is
            // swallowed by marking the event handled.
            bool isValid = isInt(e.Text);

            e.Handled = !isValid;

            if (!isValid)
            {
                return;
            }

            int caret = this.CaretIndex;
            string text = this.Text;
            bool flag = false;
            int selectionLength = 0;
            // When typing over a selection, the selected text is cut from the working copy and the
            // caret moves to the selection start, so the later insert replaces it.
            if (this.SelectionLength > 0)
            {
                text = text.Substring(0, this.SelectionStart) +
                       text.Substring(this.SelectionStart + this.SelectionLength);
                caret = this.SelectionStart;
            }

            if (e.Text == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                // Every existing separator is removed, and the caret shifts left for each one that
                // was before it, so the separator ends up only where it is typed. For example,
                // "12.34" with the caret at 1 becomes "1234", caret 1, and then "1.234".
                while (true)
                {
                    int decimalPosition = text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    if (decimalPosition == -1)
                    {
                        break;
                    }
                    text = text.Substring(0, decimalPosition) + text.Substring(decimalPosition + 1);

                    if (caret > decimalPosition)
                    {
                        caret--;
                    }
                }

                // A leading separator gets a zero before it, also when it follows a minus sign.
                // For example, "-5" with the caret at 1 becomes "-05" with caret 2, and then
                // "-0.5".
                if (caret == 0)
                {
                    text = "0" + text;
                    caret++;
                }
                else if (caret == 1)
                {
                    string sub = string.Empty + text[0];
                    if (sub == NumberFormatInfo.CurrentInfo.NegativeSign)
                    {
                        text = NumberFormatInfo.CurrentInfo.NegativeSign + "0" + text.Substring(1);
                        caret++;
                    }
                }

                // At the end of the text, the separator comes with a trailing zero that is left
                // selected, so the next digit replaces it. For example, "12" becomes "12.0" with
                // caret 3 and the "0" selected. flag stops a second insert below.
                if (caret == text.Length)
                {
                    selectionLength = 1;
                    flag = true;
                    text = text + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "0";
                    caret++;
                }
            }
            else if (e.Text == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                flag = true;
                // The minus sign toggles. The check reads this.Text, the text before any selection
                // was cut, and the caret shifts with the sign. For example, "-5" with the caret at
                // 2 becomes "5", caret 1.
                if (this.Text.Contains(NumberFormatInfo.CurrentInfo.NegativeSign))
                {
                    text = text.Replace(NumberFormatInfo.CurrentInfo.NegativeSign, string.Empty);
                    if (caret != 0)
                    {
                        caret--;
                    }
                }
                else
                {
                    // Builds from the local text, so text from a deleted selection stays removed.
                    text = NumberFormatInfo.CurrentInfo.NegativeSign + text;
                    caret++;
                }
            }

            if (!flag)
            {
                // The guard compares against the local text, from which the substring is taken.
                text = text.Substring(0, caret) + e.Text + (caret < text.Length ? text.Substring(caret) : string.Empty);
                caret++;
            }

            try
            {
                // A bound replaces the input only when it is closer to zero, so input on its way
                // into the range is kept. Input that will not parse
                // falls back to "0".
                decimal value = Convert.ToDecimal(text);
                decimal newValue = applyRestrictions(value);
                // For example, with Maximum 100, "150" becomes "100". With Minimum 10, a typed "5"
                // stays "5" so that "50" can follow. With Minimum -20, "-30" becomes "-20".
                if (Math.Abs(newValue) < Math.Abs(value))
                {
                    text = newValue.ToString();
                }
                else if (value == 0 && !text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                {
                    // A zero typed without a separator is normalised, so "00" or "-0" becomes "0".
                    text = "0";
                }
            }
            catch
            {
                text = "0";
            }

            // Strips leading zeros unless the zero comes before the separator, moving the caret
            // back for each one. For example, "007" becomes "7", while "0.5" is kept.
            while (text.Length > 1 && text[0] == '0' && string.Empty + text[1] != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                text = text.Substring(1);
                if (caret > 0)
                {
                    caret--;
                }
            }

            // Does the same after a minus sign: "-05" becomes "-5", while "-0.5" is kept.
            while (text.Length > 2 && string.Empty + text[0] == NumberFormatInfo.CurrentInfo.NegativeSign && text[1] == '0' && string.Empty + text[2] != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                text = NumberFormatInfo.CurrentInfo.NegativeSign + text.Substring(2);
                if (caret > 1)
                {
                    caret--;
                }
            }


            // The text can end up shorter than the caret position, for example when a bound
            // replaced it, so the caret is clamped.
            if (caret > text.Length)
            {
                caret = text.Length;
            }


            // Setting Text runs OnTextChanged, which reparses Value. Marking the event handled
            // stops the TextBox from inserting the typed text a second time.
            this.Text = text;
            this.CaretIndex = caret;
            this.SelectionStart = caret;
            this.SelectionLength = selectionLength;
            e.Handled = true;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, each reporting through
        /// showValidationError. The order is: empty text (an error only when IsRequired),
        /// unparseable text, text containing the currency group separator, a value out of range,
        /// then a fraction when AllowDecimals is off. Returns true when every check passes.
        /// </summary>
        public bool Validate(string fieldName, Action onInvalid)
        {
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                if (IsRequired)
                {
                    return showValidationError(string.Format(StringTable.fsk(-891080817), fieldName), onInvalid);
                }
                return true;
            }

            decimal? number = NumberUtil.ParseTextToNumber(this.Text);
            if (number == null)
            {
                return showValidationError(string.Format(StringTable.fsk(-891081188), fieldName), onInvalid);
            }

            if (this.Text.Contains(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator))
            {
                return showValidationError(string.Format(StringTable.fsk(-891081188), fieldName), onInvalid);
            }

            bool inRange = true;
            if (Minimum != null && number < Minimum)
            {
                inRange = false;
            }
            if (Maximum != null && number > Maximum)
            {
                inRange = false;
            }

            if (!inRange)
            {
                // The range part of the message names both bounds, or only the one that is set.
                // The else branch runs only with Maximum set, since a failed range check needs at
                // least one bound.
                string range = StringTable.fsk(-891062332);
                if (Minimum != null && Maximum != null)
                {
                    range = string.Concat(range, StringTable.fsk(-891062309), Minimum.Value, StringTable.fsk(-891062358), Maximum.Value);
                }
                else if (Minimum != null)
                {
                    range = string.Concat(range, StringTable.fsk(-891062338), Minimum.Value);
                }
                else
                {
                    range = string.Concat(range, StringTable.fsk(-891062370), Maximum.Value);
                }
                return showValidationError(string.Format(StringTable.fsk(-891062685), fieldName, range), onInvalid);
            }

            // Math.Truncate drops the fraction, so 2.5 differs from 2 and fails, while 3.0 passes.
            if (!AllowDecimals && number.Value != Math.Truncate(number.Value))
            {
                return showValidationError(string.Format(StringTable.fsk(-891062717), fieldName), onInvalid);
            }

            return true;
        }

        private bool showValidationError(string message, Action onInvalid)
        {
            // onInvalid runs before the focus change and the message. The constant false result
            // lets Validate return this call directly.
            if (onInvalid != null)
            {
                onInvalid();
            }
            this.Focus();
            DialogService.ShowError(message, null);
            return false;
        }

        public int? GetValueAsInt()
        {
            try
            {
                if (this.Value != null)
                {
                    // Convert.ToInt32 rounds a fractional decimal to the nearest integer, with
                    // halves going to even, so 2.5 gives 2 and 3.5 gives 4. A value beyond the int
                    // range throws, and the method returns null.
                    return Convert.ToInt32(this.Value.Value);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string cleanUpTextFromPaste(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            text = text.Trim();
            // Convert.ToDecimal and Convert.ToInt64 parse with the current culture; a failed parse
            // falls through to the empty result.
            if (AllowDecimals)
            {
                try
                {
                    Convert.ToDecimal(text);
                    return text;
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Convert.ToInt64(text);
                    return text;
                }
                catch
                {
                }
            }

            return string.Empty;
        }

        private bool isInt(string input)
        {
            // Checks only the single typed piece. The separator passes when AllowDecimals is on.
            // The minus sign passes when there is no Minimum or either bound is negative. Anything
            // else passes only if every character is a digit.
            if (AllowDecimals &&
                input == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                return true;
            }

            if ((Minimum != null && Minimum < 0) || (Maximum != null && Maximum < 0)
                || Minimum == null)
            {
                if (input == NumberFormatInfo.CurrentInfo.NegativeSign)
                {
                    return true;
                }
            }
            foreach (char c in input)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        private decimal applyRestrictions(decimal value)
        {
            // Clamps the value into Minimum and Maximum; a null bound leaves that side open.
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

        private void increase()
        {
            // With no Value, the new Value is Minimum plus the increment. It stays null when Minimum
            // is null, and Maximum is not checked on this path.
            if (this.Value == null)
            {
                this.Value = Minimum + GetIncrement();
            }
            else
            {
                // Overshooting Maximum lands exactly on it; for example, Maximum 10, Value 8 and a
                // step of 5 give 10. Minimum is not checked on this path.
                if (Maximum != null)
                {
                    if (this.Value + GetIncrement() > Maximum)
                    {
                        this.Value = Maximum;
                        return;
                    }
                }

                this.Value += GetIncrement();
            }
        }

        private void decrease()
        {
            // Undershooting Minimum, or stepping down from no Value, lands on Minimum; for
            // example, Minimum 0, Value 3 and a step of 10 give 0. With no Minimum and no Value
            // nothing changes, and Maximum is not checked.
            if (Minimum != null && (
                this.Value == null || this.Value - GetIncrement() < Minimum))
            {
                this.Value = Minimum;
                return;
            }

            if (this.Value != null)
            {
                this.Value -= GetIncrement();
            }
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>Shows a whole number (none when null), as the connector pages set it.</summary>
        public void SetValueFromInt(int? value)
        {
            // Only Text is set here; Value follows through OnTextChanged.
            UpdateText(value == null ? null : value.Value);
        }

        public void UpdateText(decimal? value)
        {
            if (value.HasValue)
            {
                // decimal.ToString uses the current culture and keeps the value's scale, so 1.50
                // shows as "1.50".
                this.Text = value.Value.ToString();
            }
            else
            {
                this.Text = string.Empty;
            }
        }

        public decimal? ParseText()
        {
            decimal dout;
            // Parses with the current culture; empty or unparseable text gives null.
            return decimal.TryParse(this.Text, out dout) ? dout : null;
        }

        private static void onValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox nest = (NumericTextBox)d;
            // Text is rewritten only when it does not already parse to the new value, so partial
            // input survives. For example, typing "1." sets Value to 1, and because "1." parses to
            // 1, the text and caret stay as they are.
            if (nest.ParseText() != (decimal?)e.NewValue)
            {
                nest.UpdateText((decimal?)e.NewValue);
            }
        }

        /// <summary>
        /// Every text edit reparses Value; onValueChanged leaves Text alone when it already parses to that Value.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Text that does not parse, such as empty text, sets Value to null.
            this.Value = ParseText();
            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.Value = ParseText();
            base.OnLostFocus(e);
        }

    }
}
