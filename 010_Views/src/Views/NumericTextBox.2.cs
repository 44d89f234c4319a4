/*
 * Restricts a text box to numeric entry and keeps its text in step with the nullable decimal Value
 * property, which binds two-way by default. Typed characters are filtered and reassembled in
 * OnPreviewTextInput. Pasted text goes through SanitizePastedText. The Up and Down keys and the
 * template's repeat buttons step Value by Increment within MinValue and MaxValue. OnTextChanged
 * and OnLostFocus parse Text into Value, and OnValueChanged rewrites Text only when the new Value
 * differs from what the text already parses to. Validate is a separate check that callers run; it
 * reports the first failure through MessageService.
 */
namespace Views
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using Morph.CSContracts.Util;

    //<summary>
    //  A numerical text box.
    //<summary>
    internal sealed class NumericTextBox : TextBox
    {
        //<summary>
        //  The minimum allowed number.
        //<summary>
        private decimal? minValue;

        //<summary>
        //  The maximum allowed number.
        //<summary>
        private decimal? maxValue;

        //<summary>
        //  The increment value.
        //<summary>
        private decimal increment;

        //<summary>
        //  Whether or not float values are allowed.
        //<summary>
        private bool allowDecimals;

        //<summary>
        //  Whether or not a value is required.
        //<summary>
        private bool isRequired;

        //<summary>
        //  The "up" button.
        //<summary>
        private RepeatButton upButton;

        //<summary>
        //  The "down" button.
        //<summary>
        private RepeatButton downButton;

        //<summary>
        //  Whether or not up/down buttons are visible.
        //<summary>
        private bool buttonsVisible = true;

        //<summary>
        //  Called to apply the style and hook up pasting.
        //<summary>
        public NumericTextBox()
        {
            this.Style = (Style)this.FindResource(ResourceStrings.Lookup(1419651657));

            // The default step of one applies to arrow keys and buttons until a caller sets
            // Increment.
            this.Increment = decimal.One;

            // Pasting never inserts at the caret: the sanitized text replaces the whole Text, and
            // an empty result leaves the text as it was.
            DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler((object sender, DataObjectPastingEventArgs args) =>
            {
                // Non-string clipboard data gives null here, which SanitizePastedText turns into
                // an empty string.
                string pasted = args.DataObject.GetData(typeof(string)) as string;

                pasted = this.SanitizePastedText(pasted);

                if (!string.IsNullOrEmpty(pasted))
                {
                    this.Text = pasted;
                }

                // The paste command is cancelled in every case, so the default paste never runs
                // after the manual replacement.
                args.CancelCommand();

                args.Handled = true;
            }));
        }

        //<summary>
        //  The value property.
        //<summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(1419665414), typeof(decimal?), typeof(NumericTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged)));

        //<summary>
        //  The minimum allowed number.
        //<summary>
        public decimal? MinValue
        {
            get
            {
                return this.minValue;
            }

            set
            {
                // Setting a bound does not re-clamp the current Value; it only affects later
                // typing, stepping and validation.
                this.minValue = value;
            }
        }

        //<summary>
        //  The maximum allowed number.
        //<summary>
        public decimal? MaxValue
        {
            get
            {
                return this.maxValue;
            }

            set
            {
                this.maxValue = value;
            }
        }

        //<summary>
        //  The increment value.
        //<summary>
        public decimal Increment
        {
            get
            {
                return this.increment;
            }

            set
            {
                this.increment = value;
            }
        }

        //<summary>
        //  Whether or not float values are allowed.
        //<summary>
        public bool AllowDecimals
        {
            get
            {
                return this.allowDecimals;
            }

            set
            {
                // This flag decides whether the decimal separator is accepted as a keystroke,
                // whether pasted text must parse as a decimal or as a 64-bit integer, and whether
                // Validate rejects fractions.
                this.allowDecimals = value;
            }
        }

        //<summary>
        //  Whether or not a value is required.
        //<summary>
        public bool IsRequired
        {
            get
            {
                return this.isRequired;
            }

            set
            {
                this.isRequired = value;
            }
        }

        //<summary>
        //  Called to apply the button template.
        //<summary>
        public override void OnApplyTemplate()
        {
            this.upButton = (RepeatButton)this.GetTemplateChild(ResourceStrings.Lookup(1419651690));
            // Either button may be missing from the template, in which case only the arrow keys
            // step the value.
            if (this.upButton != null)
            {
                this.upButton.Click += new RoutedEventHandler(this.OnUpButtonClick);
            }

            this.downButton = (RepeatButton)this.GetTemplateChild(ResourceStrings.Lookup(1419651710));
            if (this.downButton != null)
            {
                this.downButton.Click += new RoutedEventHandler(this.OnDownButtonClick);
            }

            base.OnApplyTemplate();
        }

        //<summary>
        //  Called when the text box should modify the value
        //  based on key strokes.
        //<summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Handling the key in the preview phase and marking it handled stops the text box from
            // moving the caret for Up and Down.
            if (e.Key == Key.Up)
            {
                this.IncrementValue();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                this.DecrementValue();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        //<summary>
        //  Called when the text input is pending so that the
        //  text can be verified.
        //<summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // When the text is within one character of MaxLength, invalid characters are swallowed
            // and valid keystrokes fall through to default handling.
            if (this.MaxLength > 0 && this.Text.Length >= (this.MaxLength - 1))
            {
                // Near MaxLength, valid characters fall through to the default insertion, so no
                // clamping, sign toggling or zero trimming happens for them.
                e.Handled = !this.IsValidInput(e.Text);

                return;
            }

            // Valid input is digits, the decimal separator when AllowDecimals is set, and the
            // negative sign when the range allows negatives.
            bool isValid = this.IsValidInput(e.Text);

            e.Handled = !isValid;

            if (!isValid == true)
            {
                return;
            }

            // The result is built from a copy of the text and caret and written back at the end,
            // then the event is marked handled so the default insertion does not add the character
            // a second time.
            int caret = this.CaretIndex;

            string text = this.Text;

            bool isSpecial = false;

            int selectionLength = 0;

            // A selection is deleted first so the typed character replaces it, and the caret moves
            // to where the selection began.
            if (this.SelectionLength > 0)
            {
                text = text.Substring(0, this.SelectionStart) + text.Substring(this.SelectionStart + this.SelectionLength);

                caret = this.SelectionStart;
            }

            // Any existing separators are removed so only the new one remains, and the caret
            // shifts back for each one removed before it; for example, typing the separator at
            // caret 3 in 1.25 gives 125 with caret 2, then 12.5.
            if (e.Text == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                int index;

                while ((index = text.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) != -1)
                {
                    text = text.Substring(0, index) + text.Substring(index + 1);

                    if (caret > index)
                    {
                        caret--;
                    }
                }

                // A separator typed at the very start gets the looked-up string placed in front of
                // it, and the caret moves past that string.
                if (caret == 0)
                {
                    text = ResourceStrings.Lookup(1419662676) + text;

                    caret++;
                }
                else if (caret == 1)
                {
                    // At caret 1 after a leading negative sign, the looked-up string goes between
                    // the sign and the rest of the text.
                    if (string.Empty + text[0] == NumberFormatInfo.CurrentInfo.NegativeSign)
                    {
                        text = NumberFormatInfo.CurrentInfo.NegativeSign + ResourceStrings.Lookup(1419662676) + text.Substring(1);

                        caret++;
                    }
                }

                // A separator at the end is appended together with the looked-up string rather
                // than inserted below; the one-character selection after the caret lets the next
                // digit overwrite that trailing character.
                if (caret == text.Length)
                {
                    selectionLength = 1;

                    isSpecial = true;

                    text += NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + ResourceStrings.Lookup(1419662676);

                    caret++;
                }
            }

            else if (e.Text == NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                // The sign toggles rather than inserting: an existing sign in the current text is
                // removed, so -12 becomes 12, and otherwise one is put in front with the caret
                // shifted right.
                isSpecial = true;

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
                    text = NumberFormatInfo.CurrentInfo.NegativeSign + text;

                    caret++;
                }
            }

            // Digits, and a separator typed inside the text, are inserted at the caret.
            if (!isSpecial)
            {
                // The bound check uses the edited text length, from which the substring is taken.
                text = text.Substring(0, caret) + e.Text + (caret < text.Length ? text.Substring(caret) : string.Empty);

                caret++;
            }

            try
            {
                // Convert.ToDecimal parses with the current culture; text it cannot parse, such as
                // a lone negative sign or an empty string after removing the sign, throws and is
                // replaced in the catch below.
                decimal number = Convert.ToDecimal(text);

                decimal clamped = this.Clamp(number);

                // A bound replaces the entry only when it is closer to zero, so an entry on its
                // way to the range is kept; for example, with MaxValue 100, typing a digit that
                // makes 1005 shows 100, while 1 stays as typed when MinValue is 10.
                if (Math.Abs(clamped) < Math.Abs(number))
                {
                    text = clamped.ToString();
                }

                else if (number == 0m && !text.Contains(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator))
                {
                    text = ResourceStrings.Lookup(1419662676);
                }
            }
            catch
            {
                text = ResourceStrings.Lookup(1419662676);
            }

            // Leading zeros are stripped unless a separator follows, so 007 becomes 7 and 0.5 is
            // kept; the caret moves back once for each removed character.
            while (text.Length > 1 && text[0] == '0' && string.Empty + text[1] != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                text = text.Substring(1);

                if (caret > 0)
                {
                    caret--;
                }
            }

            // The same trimming applies after a negative sign, so -05 becomes -5 and -0.5 is kept.
            while (text.Length > 2 && string.Empty + text[0] == NumberFormatInfo.CurrentInfo.NegativeSign && text[1] == '0' &&
                string.Empty + text[2] != NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                text = NumberFormatInfo.CurrentInfo.NegativeSign + text.Substring(2);

                if (caret > 1)
                {
                    caret--;
                }
            }

            // Clamping or replacement can shorten the text below the computed caret, so the caret
            // is capped at the end.
            if (caret > text.Length)
            {
                caret = text.Length;
            }

            // Setting Text raises OnTextChanged, which updates Value from the new text.
            this.Text = text;

            this.CaretIndex = caret;

            this.SelectionStart = caret;

            this.SelectionLength = selectionLength;

            e.Handled = true;
        }

        //<summary>
        //  Called when the "up" button was clicked.
        //<summary>
        private void OnUpButtonClick(object sender, RoutedEventArgs args)
        {
            this.IncrementValue();
        }

        //<summary>
        //  Called when the "down" button was clicked.
        //</summary>
        private void OnDownButtonClick(object sender, RoutedEventArgs args)
        {
            this.DecrementValue();
        }

        //<summary>
        //  Called to increment the value.
        //</summary>
        private void IncrementValue()
        {
            decimal? value = this.Value;

            if (value.HasValue == false)
            {
                // With no current value, stepping up starts from MinValue plus Increment; if
                // MinValue is null, the lifted sum is null and Value stays empty.
                value = this.MinValue + this.Increment;
            }

            else if (this.MaxValue.HasValue && value + this.Increment > this.MaxValue)
            {
                value = this.MaxValue;
            }

            else
            {
                value = value + this.Increment;
            }

            // A stepped value whose text would exceed MaxLength is discarded, leaving Value
            // unchanged.
            if (this.MaxLength > 0 && value.ToString().Length > this.MaxLength)
            {
                return;
            }

            this.Value = value;
        }

        //<summary>
        //  Called to decrement the value.
        //</summary>
        private void DecrementValue()
        {
            decimal? value = this.Value;

            // The MinValue check runs first. With Value 3, Increment 5 and MinValue 0 the result
            // is 0. With a null Value the lifted comparison is false, so the last branch sets
            // MinValue.
            if (this.MinValue.HasValue && value - this.Increment < this.MinValue)
            {
                value = this.MinValue;
            }

            else if (value.HasValue)
            {
                value = value - this.Increment;
            }

            else
            {
                value = this.MinValue;
            }

            if (this.MaxLength > 0 && value.ToString().Length > this.MaxLength)
            {
                return;
            }

            this.Value = value;
        }

        //<summary>
        //  Called to perform validation.
        //<summary>
        public bool Validate(string fieldName, Action onError)
        {
            // The checks run in a fixed order: required, parseable, no group separator, range,
            // then whole numbers. At the first failure the callback runs, the box is focused, a
            // message is shown and false is returned. Blank text passes when a value is not
            // required.
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                if (this.IsRequired == true)
                {
                    if (onError != null)
                    {
                        onError();
                    }

                    this.Focus();

                    MessageService.ShowError(fieldName + ResourceStrings.Lookup(1419666300), null);

                    return false;
                }

                return true;
            }

            decimal? number = NumberUtil.ParseTextToNumber(this.Text);

            if (number.HasValue == false)
            {
                if (onError != null)
                {
                    onError();
                }

                this.Focus();

                MessageService.ShowError(fieldName + ResourceStrings.Lookup(1419666309), null);

                return false;
            }

            // Text that parsed is still rejected if it contains the culture's currency group
            // separator.
            if (this.Text.Contains(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator))
            {
                if (onError != null)
                {
                    onError();
                }

                this.Focus();

                MessageService.ShowError(fieldName + ResourceStrings.Lookup(1419666309), null);

                return false;
            }

            bool inRange = true;

            if (this.MinValue != null && number < this.MinValue)
            {
                inRange = false;
            }

            if (this.MaxValue != null && number > this.MaxValue)
            {
                inRange = false;
            }

            if (inRange == false)
            {
                // The range text has one of three forms depending on which bounds are set; the
                // last branch is reached only with MaxValue set, since a range failure needs at
                // least one bound.
                string range = ResourceStrings.Lookup(1419651600);

                if (this.MinValue != null && this.MaxValue != null)
                {
                    range += string.Format(ResourceStrings.Lookup(1419651617), this.MinValue.Value, this.MaxValue.Value);
                }

                else if (this.MinValue != null)
                {
                    range += string.Format(ResourceStrings.Lookup(1419651647), this.MinValue.Value);
                }

                else
                {
                    range += string.Format(ResourceStrings.Lookup(1419651804), this.MaxValue.Value);
                }

                if (onError != null)
                {
                    onError();
                }

                this.Focus();

                MessageService.ShowError(fieldName + ResourceStrings.Lookup(1419651836) + range + ResourceStrings.Lookup(1419654059), null);

                return false;
            }

            // With decimals disallowed, any fractional part fails; for example, 2.5 truncates to 2
            // and so is rejected.
            if (this.AllowDecimals == false && number.Value != Math.Truncate(number.Value))
            {
                if (onError != null)
                {
                    onError();
                }

                this.Focus();

                MessageService.ShowError(fieldName + ResourceStrings.Lookup(1419651739), null);

                return false;
            }

            return true;
        }

        //<summary>
        //  Called to get the value as an integer.
        //</summary>
        public int? ToNullableInt()
        {
            try
            {
                // Convert.ToInt32 rounds a decimal to the nearest integer with ties to even, so
                // 2.5 gives 2; values outside the int range throw, and that is caught and returns
                // null.
                return this.Value.HasValue ? Convert.ToInt32(this.Value) : (int?)null;
            }
            catch
            {
                return null;
            }
        }

        //<summary>
        //  Called to clamp the value.
        //<summary>
        private decimal Clamp(decimal number)
        {
            // MinValue is checked before MaxValue, so if the bounds cross, a number below MinValue
            // returns MinValue.
            if (this.MinValue.HasValue == true && number < this.MinValue.Value)
            {
                return this.MinValue.Value;
            }

            if (this.MaxValue.HasValue == true && number > this.MaxValue.Value)
            {
                return this.MaxValue.Value;
            }

            return number;
        }

        //<summary>
        //  Called to clean up pasted text, returning an empty string if it is not a number.
        //<summary>
        private string SanitizePastedText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            text = text.Trim();

            // The parse only checks the text: the trimmed text itself is returned, not the parsed
            // number.
            if (this.AllowDecimals == true)
            {
                try
                {
                    Convert.ToDecimal(text);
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
                    Convert.ToInt64(text);
                }
                catch
                {
                    text = string.Empty;
                }
            }

            // Truncation happens after the parse check; with MaxLength 3, a pasted 12345 becomes
            // 123.
            if (this.MaxLength > 0 && text.Length > this.MaxLength)
            {
                text = text.Substring(0, this.MaxLength);
            }

            return text;
        }

        //<summary>
        //  Called to check whether or not a given input is valid.
        //</summary>
        private bool IsValidInput(string input)
        {
            if (this.AllowDecimals == true && input == NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
            {
                return true;
            }

            // The negative sign is allowed when MinValue or MaxValue is negative or MinValue is
            // null; a lifted comparison against null is false. char.IsDigit accepts any Unicode
            // decimal digit, and an empty input counts as valid.
            return ((this.MinValue < 0m || this.MaxValue < 0m || this.MinValue == null) &&
              input == NumberFormatInfo.CurrentInfo.NegativeSign) || input.All(c => char.IsDigit(c));
        }

        //<summary>
        //  Whether or not up/down buttons are visible.
        //<summary>
        public bool ButtonsVisible
        {
            get
            {
                return this.buttonsVisible;
            }

            set
            {
                // Applying the template first makes the buttons available even when this is set
                // before the control has been laid out.
                this.ApplyTemplate();

                this.buttonsVisible = value;

                if (this.upButton != null)
                {
                    WpfUtil.SetVisibility(this.buttonsVisible, this.upButton);
                }

                if (this.downButton != null)
                {
                    WpfUtil.SetVisibility(this.buttonsVisible, this.downButton);
                }
            }
        }

        //<summary>
        //  Called when the value property is changed.
        //<summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // When Value came from parsing the current text, the two match and the text is not
            // rewritten, so partial entries such as 1. keep their exact form and caret.
            if (((NumericTextBox)sender).ParseTextValue() != (decimal?)args.NewValue)
            {
                ((NumericTextBox)sender).DisplayValue((decimal?)args.NewValue);
            }
        }

        //<summary>
        //  The value.
        //<summary>
        public decimal? Value
        {
            get { return (decimal?)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        //<summary>
        //  Called to set the value.
        //<summary>
        public void DisplayValue(decimal? value)
        {
            if (value != null)
            {
                // The value is shown in current-culture format without clamping to the bounds.
                this.Text = value.Value.ToString();

                return;
            }

            this.Text = string.Empty;
        }

        //<summary>
        //  Called to retrieve the value.
        //<summary>
        public decimal? ParseTextValue()
        {
            decimal parsed;

            // TryParse uses the current culture; empty or unparseable text yields null.
            if (decimal.TryParse(this.Text, out parsed))
            {
                return parsed;
            }

            return null;
        }

        //<summary>
        //  Called when the text has changed.
        //<summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Each text change pushes the parsed number, or null, into Value, and through a
            // two-way binding on to its source.
            this.Value = this.ParseTextValue();

            base.OnTextChanged(e);
        }

        //<summary>
        //  Called when the text box loses focus.
        //<summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Losing focus parses the text again, so Value matches the final text.
            this.Value = this.ParseTextValue();

            base.OnLostFocus(e);
        }
    }
}
