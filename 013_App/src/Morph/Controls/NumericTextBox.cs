using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Morph.CSContracts.Util;

namespace Morph.Controls
{
    /// <summary>
    /// Numeric input box using invariant separators ('.' and '-'), with step buttons, arrow keys,
    /// range clamping on input and a full check in Validate.
    /// </summary>
    internal class NumericTextBox : TextBox
    {

        // Indicates whether the up/down buttons will be displayed
        bool _showUpDownButtons = true;

        // Reference to the up and down parts for events
        RepeatButton _btnUp;
        RepeatButton _btnDown;

        // Separators and other stuff are InvariantInfo
        string _decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator;
        string _negativeSign = NumberFormatInfo.InvariantInfo.NegativeSign;
        string _currencyGroupSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;

        // Minimum value of the updown control
        public Decimal? MinValue { get; set; }

        // Maximum value of the updown control
        public Decimal? MaxValue { get; set; }

        // Amount to increment/decrement when pressing on the buttons or using keyboard
        public Decimal Increment { get; set; }

        // Whether to allow non-integer decimal value
        public bool AllowDecimal { get; set; }

        // Whether it's a requirement to have a value here
        public bool IsRequired { get; set; }

        public NumericTextBox()
            : base()
        {
            // Throws if the style resource cannot be found, so the style must be present in the
            // application resources.
            this.Style = (Style)this.FindResource("MorphNumericTextBoxStyle");

            this.Increment = Decimal.One;

            // Add the paste event handler
            DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(OnPasting));
        }

        // Called when template has been applied, we assign the up/down buttons
        public override void OnApplyTemplate()
        {
            // Get the references, re-add the events
            _btnUp = (RepeatButton)GetTemplateChild("PART_ButtonUp");
            // Template parts are optional; a template without them simply has no step buttons.
            if (_btnUp != null)
            {
                _btnUp.Click += new RoutedEventHandler(btnUp_Click);
            }

            _btnDown = (RepeatButton)GetTemplateChild("PART_ButtonDown");
            if (_btnDown != null)
            {
                _btnDown.Click += new RoutedEventHandler(btnDown_Click);
            }
            // Handlers are added on every template application, so applying the template again
            // adds another handler to the same button.
            base.OnApplyTemplate();
        }

        // Called when key is pressed down
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {

            if (e.Key == Key.Up)
            {
                this.IncrementValue();
                // Marked handled so the caret does not move.
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                this.DecrementValue();
                e.Handled = true;
            }
                
            else if (e.Key == Key.Space) // Special case: prevent the space (which causes button click)
                e.Handled = true;

            // Call to base.OnPreviewKeyDown(e);
            base.OnPreviewKeyDown(e);
        }

        // Called when text is inputted
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // new char is ignored in such cases

            // check if maximum length of the value reached (length - 1 cz of '-' or '.'
            if (base.MaxLength > 0 &&
                base.Text.Length >= base.MaxLength - 1)
            {
                e.Handled = true;
                return;
            }

            // Validate the symbol
            if (!this.ValidateSymbol(e.Text))
            {
                // Rejected characters are swallowed; accepted ones are also marked handled below,
                // because this method writes the Text itself.
                e.Handled = true;
                return;
            }

            // Copy of the value
            Int32 caretIndex = this.CaretIndex;
            string text = base.Text;

            bool needUpdateText = false;

            // Delete the selection
            int selectionLength = 0;
            if (this.SelectionLength > 0)
            {
                // Typing over a selection replaces it, as a normal text box would.
                text = text.Substring(0, this.SelectionStart) + text.Substring(this.SelectionStart + this.SelectionLength);
                caretIndex = this.SelectionStart;
            }

            // If a decimal, special trick
            if (e.Text == _decimalSeparator)
            {
                // If more than one decimal separator, remove the others
                while (true)
                {
                    // Removes every existing separator so the newly typed one becomes the only
                    // one; for example "1.2" with the caret at the end gives "12.".
                    int decimalIndex = text.IndexOf(_decimalSeparator);
                    if (decimalIndex == -1)
                        break;
                    text = text.Substring(0, decimalIndex) + text.Substring(decimalIndex + 1);
                    // Also shift the caret if needed
                    if (caretIndex > decimalIndex) caretIndex--;
                }

                // Special cases: .n -> 0.n    and  -.n  -> -0.n
                if (caretIndex == 0)
                {
                    text = ("0" + text);
                    caretIndex++;
                }
                else if (caretIndex == 1)
                {
                    // For example "-" with the caret after it becomes "-0.", giving "-0.n".
                    if (string.Empty + text[0] == _negativeSign)
                    {
                        text = _negativeSign + "0" + text.Substring(1);
                        caretIndex++;
                    }
                }

                // If the new separator is at the end of text, automatically add a ".0"
                if (caretIndex == text.Length)
                {
                    // Appends ".0" and selects the "0" so the next digit typed replaces it.
                    selectionLength = 1;
                    needUpdateText = true;
                    text += _decimalSeparator + "0";
                    caretIndex++;
                }

            }
            else if (e.Text == _negativeSign) // If negative, change sign regardless of where new sign is
            {
                // Toggles the sign of the whole value wherever the caret is; for example "5"
                // becomes "-5" and "-5" becomes "5".
                needUpdateText = true;
                if (Text.Contains(_negativeSign))
                {
                    text = text.Replace(_negativeSign, string.Empty);
                    // Keep track of caret
                    if (caretIndex != 0) caretIndex--;
                }
                else
                {
                    text = _negativeSign + this.Text;
                    // Keep track of caret
                    caretIndex++;
                }
            }

            // Add the inputted char at the caret if not a special symbol
            if (!needUpdateText)
            {
                // Uses the length of the edited copy, from which the tail is taken, to decide
                // whether text follows the caret.
                text = text.Substring(0, caretIndex) + e.Text + (caretIndex < text.Length ? text.Substring(caretIndex) : string.Empty);
                caretIndex++;
            }

            // Verify if the limits are reached (not allow \0)
            try
            {
                // Text that cannot be parsed, such as a lone "-", falls back to "0".
                decimal converted = Convert.ToDecimal(text, CultureInfo.InvariantCulture);

                // Check if decimals are allowed to be added
                decimal validateLimits = this.ValidateLimits(converted);

                // If that's the case, update the text to reflect the corrected value
                if (Math.Abs(validateLimits) < Math.Abs(converted))
                    text = validateLimits.ToString(CultureInfo.InvariantCulture);
                // Special case: if the converted value is 0 and we don't have a decimal
                // munus not taken into account (so "-0" will be seen as "0"), fix that
                else if (converted == Decimal.Zero && !text.Contains(_decimalSeparator))
                    text = "0";
            }
            catch
            {
                // Leading zeros are stripped below, so "0" is the only zero form that survives.
                text = "0";
            }

            // Case when 0 can be remove as the first element
            // There are two cases when this is impossible :
            // 1) The second element is the decimal separator
            // 2) There is only one character in the text
            while (text.Length > 1 && text[0] == '0')
            {
                // Keeps the zero in "0.5".
                if (string.Empty + text[1] == _decimalSeparator)
                    break;
                text = text.Substring(1);

                if (caretIndex > 0)
                    caretIndex--;
            }

            // Case when 0 can be removed in the second element
            // There is one case when this is impossible :
            // The first element is the negative sign and the second is the decimal separator
            while (text.Length > 2)
            {
                // Turns "-05" into "-5" but keeps "-0.5".
                if ((string.Empty + text[0] == _negativeSign && text[1] == '0') &&
                    string.Empty + text[2] != _decimalSeparator)
                {
                    text = this._negativeSign + text.Substring(2);

                    if (caretIndex > 1)
                        caretIndex--;
                }
                else
                    break;
            }

            if (caretIndex > text.Length)
                caretIndex = text.Length;

            this.Text = text;
            this.CaretIndex = caretIndex;
            this.SelectionStart = caretIndex;
            // A non-zero length only follows the auto-added ".0", selecting its 0.
            this.SelectionLength = selectionLength;

            e.Handled = true;
        }

        // Called when something is pasted inside this control
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Get the text from the paste
            string unvalidatedText = e.DataObject.GetData(typeof(String)) as String;
            // Setting Text raises OnTextChanged, which updates Value; an invalid paste leaves the
            // text unchanged.
            string text = this.ValidatePastedValue(unvalidatedText);
            // Check if it's valid
            if (!string.IsNullOrEmpty(text))
            {
                this.Text = text;
            }
            // Always cancels the default paste, since the text was set directly or rejected.
            e.CancelCommand();
            e.Handled = true;
        }

        // Called when text inside textbox is changed, we update the attached property accordingly
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Unparseable text gives a null Value rather than an error.
            this.Value = GetValue();

            base.OnTextChanged(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            this.Value = GetValue();
            base.OnLostFocus(e);
        }

        // Event when the up button is clicked
        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            // A RepeatButton keeps firing while held, so holding it steps repeatedly.
            this.IncrementValue();
        }


        // Event when the down button is clicked
        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            this.DecrementValue();
        }


        // Increments the value in this.text
        private void IncrementValue()
        {
            // Get the value
            Decimal? value = this.Value;

            // Increment it accordingly
            value = value == null ? (this.MinValue ?? Decimal.Zero) + this.Increment : this.MaxValue != null && value + this.Increment > this.MaxValue ? this.MaxValue : value + this.Increment;

            // Check if greater than max length
            if (this.MaxLength > 0 && value.ToString().Length > this.MaxLength)
                return;
            // Update the value
            this.Value = value;
        }


        // Decrements the value in this.text
        private void DecrementValue()
        {
            // Get the value
            Decimal? value = this.Value;

            // Decrement it accordingly
            value = this.MinValue != null && value - this.Increment < this.MinValue || value == null ? this.MinValue : value - this.Increment;

            // Check if greater than max length
            if (this.MaxLength > 0 && value.ToString().Length > this.MaxLength)
                return;
            // Update the value
            this.Value = value;
        }

        /// <summary>
        /// Checks in order: required, parseable, no group separator, range, integer-only. The first
        /// failure runs the callback, focuses the box and shows one message.
        /// </summary>
        public bool Validate(string fieldName, Action beforeMessageCallback = null)
        {
            if (String.IsNullOrWhiteSpace(Text))
            {
                if (IsRequired)
                {
                    if (beforeMessageCallback != null) beforeMessageCallback();
                    this.Focus();
                    MessageBoxHelper.ErrorMessageBox(fieldName + " is not specified.");
                    return false;
                }

                return true;
            }

            decimal? val = NumberUtil.ParseTextToNumber(Text);
            if (!val.HasValue)
            {
                if (beforeMessageCallback != null) beforeMessageCallback();
                this.Focus();
                MessageBoxHelper.ErrorMessageBox(fieldName + " is incorrect.");
                return false;
            }

            // A group separator is refused even if the text parses, so "1,000" is reported as
            // incorrect.
            if (Text.Contains(_currencyGroupSeparator))
            {
                if (beforeMessageCallback != null) beforeMessageCallback();
                this.Focus();
                MessageBoxHelper.ErrorMessageBox(fieldName + " is incorrect.");
                return false;
            }

            bool inRange = true;
            if (MinValue.HasValue && val.GetValueOrDefault() < MinValue.GetValueOrDefault())
                inRange = false;
            if (MaxValue.HasValue && val.GetValueOrDefault() > MaxValue.GetValueOrDefault())
                inRange = false;

            if (!inRange)
            {
                string rangeErrorText = "Must be ";

                // For example MinValue 1 and MaxValue 10 give "Must be between 1 and 10".
                if (MinValue.HasValue && MaxValue.HasValue)
                    rangeErrorText += string.Format("between {0} and {1}", MinValue.Value, MaxValue.Value);
                else if (MinValue.HasValue)
                    rangeErrorText += string.Format("greater than or equal to {0}", MinValue.Value);
                else
                    rangeErrorText += string.Format("less than or equal to {0}", MaxValue.Value);

                if (beforeMessageCallback != null) beforeMessageCallback();
                this.Focus();
                MessageBoxHelper.ErrorMessageBox(fieldName + " is out of range. " + rangeErrorText + ".");
                return false;
            }

            if (!AllowDecimal && val.Value != Math.Truncate(val.Value))
            {
                if (beforeMessageCallback != null) beforeMessageCallback();
                this.Focus();
                MessageBoxHelper.ErrorMessageBox(fieldName + " must be an integer number.");
                return false;
            }

            return true;
        }

        public int? IntValue
        {
            get
            {
                try
                {
                    // Values outside the Int32 range give null; fractions are rounded by Convert.
                    return Value == null ? null : (int?)Convert.ToInt32(Value, CultureInfo.InvariantCulture);
                }
                catch { return null; }
            }
        }


        // Validates a numeric value against the minimum and maximum values
        private decimal ValidateLimits(decimal value)
        {
            if (MinValue != null && value < MinValue)
                return (Decimal)MinValue;
            else if (MaxValue != null && value > MaxValue)
                return (Decimal)MaxValue;

            return value;
        }


        // Validates a pasted string value
        private string ValidatePastedValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return String.Empty;
            // Trimmed text is what gets pasted, so surrounding whitespace is dropped.
            value = value.Trim();

            if (this.AllowDecimal)
            {
                try
                {
                    Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    value = String.Empty;
                }
            }
            else
            {
                try
                {
                    // Parses with the current culture, unlike the decimal branch, which uses the
                    // invariant culture.
                    Convert.ToInt64(value);
                }
                catch
                {
                    value = String.Empty;
                }
            }

            // Check if maximum is reached
            if (this.MaxLength > 0 && value.Length > this.MaxLength)
                value = value.Substring(0, this.MaxLength);

            return value;
        }


        // Validates a new symbol entering the textbox, returns true if the symbol is allowed, false otherwise
        private bool ValidateSymbol(string str)
        {
            // Special case when using a decimal which could be 0 and decimal are allowed
            if (this.AllowDecimal && str == _decimalSeparator)
                return true;

            // Special case of the negative sign
            if ((MinValue < 0 || MaxValue < 0 || MinValue == null) && str == _negativeSign)
                return true;

            // Check if all chars in the digits
            foreach (char chr in str)
                if (!Char.IsDigit(chr))
                    return false;

            return true;
        }


        // Determines if the up/down buttons are to be shown
        public bool ShowUpDownButtons
        {
            get
            {
                return _showUpDownButtons;
            }
            set
            {
                // Make sure template is applied
                this.ApplyTemplate();

                _showUpDownButtons = value;
                if (_btnUp != null)
                    WpfUtil.SetVisibility(_showUpDownButtons, _btnUp);
                if (_btnDown != null)
                    WpfUtil.SetVisibility(_showUpDownButtons, _btnDown);
            }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal?), typeof(NumericTextBox),
                                                                                               new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var textBox = ((NumericTextBox)obj);
            // Writes the value back as invariant text unless the text already parses to it; SetValue
            // skips equal text, which stops the Text and Value updates from looping.
            decimal? newValue = args.NewValue == null ? (decimal?)null : Convert.ToDecimal(args.NewValue, CultureInfo.InvariantCulture);
            if (textBox.GetValue() != newValue)
                textBox.SetValue(newValue);
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }

            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// This overload takes decimal? and is not DependencyObject.SetValue.
        /// </summary>
        public void SetValue(decimal? value)
        {
            string text = String.Empty;
            if (value.HasValue)
                text = value.Value.ToString(CultureInfo.InvariantCulture);
            
            if (this.Text != text)
                this.Text = text;
        }

        public decimal? GetValue()
        {
            return NumberUtil.ParseTextToNumber(Text);
        }
    }
}
