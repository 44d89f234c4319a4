using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
namespace App.Controls
{
    /// <summary>
    /// Numeric up/down text box for decimal values with optional range, step buttons and input validation.
    /// </summary>
    internal sealed class DecimalUpDown : ActionTextBox
    {
        //// Input handling

        /// <summary>
        /// Boolean indicating whether decimals are allowed as input.
        /// </summary>
        private bool _allowDecimals;

        /// <summary>
        /// Boolean indicating whether an input is required.
        /// </summary>
        private bool _isRequired;

        /// <summary>
        /// Boolean indicating whether the text of the control is about to change.
        /// </summary>
        private bool _isTextChanging;

        //// Code editor functionality

        /// <summary>
        /// The repeat button used to increment the value of the numeric updown.
        /// </summary>
        private RepeatButton _upButton;

        /// <summary>
        /// The repeat button used to decrement the value of the numeric updown.
        /// </summary>
        private RepeatButton _downButton;

        /// <summary>
        /// The minimum value of the control.
        /// </summary>
        private decimal? _minimum;

        /// <summary>
        /// The maximum value of the control.
        /// </summary>
        private decimal? _maximum;

        /// <summary>
        /// Boolean indicating whether the numeric updown should show incremental arrows.
        /// </summary>
        private bool _showArrows = true;

        /// <summary>
        /// The decimal separator of the invariant culture.
        /// </summary>
        private readonly string _decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator;

        /// <summary>
        /// The negative sign of the invariant culture.
        /// </summary>
        private readonly string _negativeSign = NumberFormatInfo.InvariantInfo.NegativeSign;

        /// <summary>
        /// The grouping separator of the invariant culture.
        /// </summary>
        private readonly string _groupSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;

        /// <summary>
        /// Whether the modifier keys multiply the step.
        /// </summary>
        private bool _useModifierSteps = true;

        /// <summary>
        /// The increment to add to the numeric updown up/down. Expressed in units.
        /// </summary>
        private decimal _increment = decimal.One;

        // ********************************************************

        /// <summary>
        /// Initializes a new instance of the <see cref="DecimalUpDown" /> class.
        /// </summary>
        public DecimalUpDown()
        {
            // The style key comes from the resource string table, so the template providing
            // PART_Up and PART_Down depends on that entry resolving to an existing style resource.
            Style = (Style)FindResource(ResourceStrings.GetString(-1182739303));
            // Setting the step also rebuilds the arrow tooltips, which applies the template early
            // so the buttons exist before any range is set.
            SetStep(decimal.One);
            // Every paste goes through PastingHandler, which always cancels the default paste and
            // writes only filtered text itself.
            DataObject.AddPastingHandler(this, PastingHandler);
        }

        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value),
                typeof(decimal?),
                typeof(DecimalUpDown),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    CoerceValue));

        /// <summary>
        /// Gets a boolean indicating whether decimals are allowed as input.
        /// </summary>
        /// <returns>True if decimals are allowed. False otherwise.</returns>
        public bool GetAllowDecimals()
        {
            return _allowDecimals;
        }

        /// <summary>
        /// Sets a value indicating whether decimals are allowed as input.
        /// </summary>
        /// <param name="value">True if decimals are allowed. False otherwise.</param>
        public void SetAllowDecimals(bool value)
        {
            _allowDecimals = value;
        }

        /// <summary>
        /// Gets a boolean indicating whether an input is required.
        /// </summary>
        /// <returns>True if an input is required. False otherwise.</returns>
        public bool GetIsRequired()
        {
            return _isRequired;
        }

        /// <summary>
        /// Sets a value indicating whether an input is required.
        /// </summary>
        /// <param name="value">True if an input is required. False otherwise.</param>
        public void SetIsRequired(bool value)
        {
            _isRequired = value;
        }

        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Both parts are optional; a template without them leaves the fields null, and every
            // later use checks for null first.
            _upButton = (RepeatButton)GetTemplateChild("PART_Up");
            if (null != _upButton)
            {
                _upButton.Click += ButtonUp_Click;
            }

            _downButton = (RepeatButton)GetTemplateChild("PART_Down");
            if (null != _downButton)
            {
                _downButton.Click += ButtonDown_Click;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Evaluate key downs of up and down for increment and decrement.
        /// </summary>
        /// <param name="e"> Key event descriptor. </param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Up and Down are marked handled so the text box does not move the caret as well as
            // stepping the value.
            if (e.Key == Key.Up)
            {
                DoSomethingWhenClickedUpDown();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                DoSomethingWhenClickedDownDown();
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Space is swallowed so it can never reach the text as a character.
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Evaluate mouse wheel for increment and decrement.
        /// </summary>
        /// <param name="e"> Mouse event handler. </param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The wheel only steps while the arrows are shown; with hidden arrows it falls through
            // to normal scrolling.
            if (GetShowButtons())
            {
                if (e.Delta < 0)
                {
                    DoSomethingWhenClickedDownDown();
                }
                else
                {
                    DoSomethingWhenClickedUpDown();
                }
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Called before the TextInput event occurs.
        /// </summary>
        /// <param name="e">
        /// The text composition event data.
        /// </param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // This chops off the last char because this input is delivered before InputText is updated
            if (MaxLength > 0)
            {
                // Once the text is one short of MaxLength, invalid input is refused and valid
                // input falls through to normal insertion, which MaxLength caps.
                if (Text.Length >= MaxLength - 1)
                {
                    e.Handled = !IsNumericInput(e.Text);
                    return;
                }
            }

            // Characters that are not numeric are dropped silently, because e.Handled is set below
            // whether or not the input was accepted.
            if (IsNumericInput(e.Text))
            {
                string calcText;
                var caretIndex = CaretIndex;
                calcText = Text;
                var index = 0;
                var negativeResolved = false;

                if (SelectionLength > 0)
                {
                    // Typing over a selection first removes the selected text, then inserts at the
                    // selection start.
                    calcText = calcText.Substring(0, SelectionStart) + calcText.Substring(SelectionStart + SelectionLength);
                    caretIndex = SelectionStart;
                }

                if (e.Text == _decimalSeparator)
                {
                    while (true)
                    {
                        // There can be only one decimal point so if we encounter more than one we remove it
                        var firstIndex = calcText.IndexOf(_decimalSeparator);
                        if (-1 == firstIndex)
                        {
                            break;
                        }

                        // Every existing separator is removed so the one being typed becomes the
                        // only one. The caret moves left for each one removed before it.
                        calcText = calcText.Substring(0, firstIndex) + calcText.Substring(firstIndex + 1);
                        if (caretIndex > firstIndex)
                        {
                            caretIndex--;
                        }
                    }

                    // If the decimal point is at the beginning then prepend a zero
                    if (caretIndex == 0)
                    {
                        // A leading separator becomes "0." so the text still parses; ".5" becomes
                        // "0.5".
                        calcText = "0" + calcText;
                        caretIndex++;
                    }
                    else if (caretIndex == 1)
                    {
                        // Or if it is after the negate sign also prepend a zero
                        if (string.Empty + calcText[0] == _negativeSign)
                        {
                            // A separator typed right after the sign turns "-" into "-0." for the
                            // same reason.
                            calcText = _negativeSign + "0" + calcText.Substring(1);
                            caretIndex++;
                        }
                    }

                    // A separator typed at the end gets a trailing "0" that is left selected
                    // (index 1), so the next digit replaces it: "12" becomes "12.0" with the 0
                    // selected.
                    if (caretIndex == calcText.Length)
                    {
                        // If at the end of the string we append a zero
                        index = 1;
                        negativeResolved = true;
                        calcText = calcText + _decimalSeparator + "0";
                        caretIndex++;
                    }
                }
                else if (e.Text == _negativeSign)
                {
                    negativeResolved = true;

                    // Negation of number selected
                    if (Text.Contains(_negativeSign))
                    {
                        calcText = calcText.Replace(_negativeSign, string.Empty);
                        if (0 != caretIndex)
                        {
                            caretIndex--;
                        }
                    }
                    else
                    {
                        calcText = _negativeSign + Text;
                        caretIndex++;
                    }
                }

                if (!negativeResolved)
                {
                    // Append the text at the index
                    calcText = calcText[..caretIndex] + e.Text + (caretIndex < calcText.Length ? calcText[caretIndex..] : string.Empty);
                    caretIndex++;
                }

                decimal val;
                try
                {
                    val = Convert.ToDecimal(calcText, CultureInfo.InvariantCulture);
                    // A bound closer to zero replaces the value at once, so typing 9
                    // into a field with maximum 5 shows "5", while 1 is kept under minimum 10.
                    var tmp = ValidateMinMaxRange(val);

                    if (Math.Abs(tmp) < Math.Abs(val))
                    {
                        // This uses the invariant culture, as the parse above does.
                        calcText = tmp.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (val == decimal.Zero && !calcText.Contains(_decimalSeparator))
                    {
                        // Any zero without a separator collapses to "0", so "-0" and "00" become
                        // "0".
                        calcText = "0";
                    }
                }
                catch
                {
                    // Text that cannot be parsed, such as a lone "-", is replaced by "0".
                    calcText = "0";
                }

                // get rid of leading zeros, but don't mangle values like 0.23
                while (calcText.Length > 1 && '0' == calcText[0] && string.Empty + calcText[1] != _decimalSeparator)
                {
                    // Leading zeros are dropped but a "0" directly before the separator is kept:
                    // "007" becomes "7", "0.23" stays.
                    calcText = calcText.Substring(1);
                    if (caretIndex > 0)
                    {
                        caretIndex--;
                    }
                }

                // take care of numbers beginning -0 (e.g., convert -05.1 to -5.1)
                while (calcText.Length > 2)
                {
                    if ((string.Empty + calcText[0] == _negativeSign) && ('0' == calcText[1])
                                                    && (string.Empty + calcText[2] != _decimalSeparator))
                    {
                        calcText = _negativeSign + calcText.Substring(2);
                        if (caretIndex > 1)
                        {
                            caretIndex--;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // fall back if we're now past the text length
                if (caretIndex > calcText.Length)
                {
                    // The trimming above can leave the caret past the end, so it is capped to the
                    // text length.
                    caretIndex = calcText.Length;
                }

                Text = calcText;
                CaretIndex = caretIndex;
                SelectionStart = caretIndex;
                // The selection length is 1 only in the appended ".0" case, so the added zero
                // stays selected.
                SelectionLength = index;
            }

            // The edit was already applied by setting Text, so the original input must not be
            // inserted a second time.
            e.Handled = true; // marked as Handled to prevent text event from firing
        }

        /// <summary>
        /// Updates the value from the text unless the text is being set from the value.
        /// </summary>
        /// <param name="e"> Event descriptor. </param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The flag is only set while SetTextFromValue writes an empty text for a null value.
            // That keeps the empty text from being parsed and written back while the null is being
            // applied.
            if (!_isTextChanging)
            {
                Value = ParseText();
            }

            base.OnTextChanged(e);
        }

        /// <inheritdoc />
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Leaving the field writes the parsed text back into Value, which rewrites the text in
            // invariant form through the property callback.
            Value = ParseText();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Event handler for the clicked up event.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="RoutedEventArgs" /> instance containing the event data. </param>
        private void ButtonUp_Click(object sender, RoutedEventArgs e)
        {
            DoSomethingWhenClickedUpDown();
        }

        /// <summary>
        /// Event handler for the clicked down event.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="e"> The <see cref="RoutedEventArgs" /> instance containing the event data. </param>
        private void ButtonDown_Click(object sender, RoutedEventArgs e)
        {
            DoSomethingWhenClickedDownDown();
        }

        /// <summary>
        /// Prepares the information shown when the mouse hovers over the up and down arrows.
        /// </summary>
        private void UpdateMinMaxDescription()
        {
            // These tooltip thresholds are 10, 100 and 1000, and each line is only added when the
            // maximum allows that size of step. They do not match the factors GetMultiplier
            // returns.
            var increment = 10;
            var shiftState = 10 * increment;
            var controlState = 10 * shiftState;
            string toolTip = null;

            // The template is applied here so the buttons can be found even before the control is
            // loaded.
            ApplyTemplate();

            if (_upButton == null || _downButton == null)
            {
                return;
            }

            if (!GetUseModifierSteps())
            {
                _upButton.ToolTip = null;
                _downButton.ToolTip = null;

                return;
            }

            if (GetMaximum() == null || GetMaximum() >= increment)
            {
                // The value of toolTip starts as null, and appending to null gives just the
                // formatted text.
                toolTip += string.Format(Localizer.Localize(@"%s - {0}"), 10); // L10N
            }

            if (GetMaximum() == null || GetMaximum() >= shiftState)
            {
                toolTip = StringUtil.AppendIfNotEmpty(toolTip, ResourceStrings.GetString(-1182744412));
                toolTip += string.Format(Localizer.Localize(@"shift + %s - {0}"), 100); // L10N
            }

            if (GetMaximum() == null || GetMaximum() >= controlState)
            {
                toolTip = StringUtil.AppendIfNotEmpty(toolTip, ResourceStrings.GetString(-1182744412));
                toolTip += string.Format(Localizer.Localize(@"ctrl + %s - {0}"), 1000); // L10N
            }

            _upButton.ToolTip = toolTip;
            _downButton.ToolTip = toolTip;
        }

        /// <summary>
        /// Gets the multiplier to use by checking the step setting and global key modifiers.
        /// </summary>
        /// <returns>The step, or the multiplier - 1, 10, 100, or 1000.</returns>
        private decimal GetMultiplier()
        {
            if (!GetUseModifierSteps())
            {
                // Without modifier steps the configured step is used. With them, the step setting
                // is ignored and the keys choose 1, 10, 100 or 1000.
                return GetStep();
            }

            // The checks need exact modifier sets, so Alt together with Ctrl counts as no modifier
            // and gives 1.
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

            return decimal.One;
        }

        /// <summary>
        /// Do something when the mouse wheel is moved up on the numericupdown or the up arrow click evt is fired.
        /// </summary>
        private void DoSomethingWhenClickedUpDown()
        {
            var multiplier = GetMultiplier();
            var val = Value;
            if (val == null)
            {
                // With no minimum this null arithmetic leaves the value null, so stepping an empty
                // box does nothing.
                val = GetMinimum() + multiplier;
            }
            else if (GetMaximum() != null && val + multiplier > GetMaximum())
            {
                // Stepping up stops at the maximum instead of overshooting it; with maximum 100, a
                // value of 95 and a step of 10, the result is 100.
                val = GetMaximum();
            }
            else
            {
                val += multiplier;
            }

            if (MaxLength > 0)
            {
                // A step whose result is longer than MaxLength is dropped entirely rather than
                // clamped.
                if (val.ToString().Length > MaxLength)
                {
                    return;
                }
            }

            Value = val;
        }

        /// <summary>
        /// Do something when the mouse wheel is moved down on the numericupdown or the down arrow click evt is fired.
        /// </summary>
        private void DoSomethingWhenClickedDownDown()
        {
            var multiplier = GetMultiplier();
            var val = Value;
            val = val == null ? GetMinimum() - multiplier : val - multiplier;

            // A null minimum makes this comparison false, so stepping down has no lower bound in
            // that case.
            if (val < GetMinimum())
            {
                val = GetMinimum();
            }

            if (MaxLength > 0)
            {
                if (val.ToString().Length > MaxLength)
                {
                    return;
                }
            }

            Value = val;
        }

        /// <summary>
        /// Checks whether the input is valid and shows a message if it is not.
        /// </summary>
        /// <param name="operationName"> Name of the operation. </param>
        /// <param name="beforeThrow"> Action invoked before the message is shown. </param>
        /// <returns>True if valid. False otherwise.</returns>
        public bool ValidateInput(string operationName, Action beforeThrow)
        {
            // Empty text only fails when an input is required; otherwise it counts as valid.
            if (string.IsNullOrWhiteSpace(Text))
            {
                if (!GetIsRequired())
                {
                    return true;
                }

                // Each failure runs the callback, focuses the box, then shows the message, always
                // in that order.
                beforeThrow?.Invoke();
                Focus();
                MessageDialogs.ShowError(operationName + @", wrog value: leere Angabe nicht zulässig", this); // L10N
                return false;
            }

            var inputValue = NumberUtil.ParseTextToNumber(Text, true);
            if (null == inputValue)
            {
                beforeThrow?.Invoke();
                Focus();
                MessageDialogs.ShowError(operationName + @", wrong value: wrong number format", this); // L10N
                return false;
            }

            // A group separator is rejected even though the parser accepted the text, so "1,000"
            // counts as a wrong format.
            if (Text.Contains(_groupSeparator))
            {
                beforeThrow?.Invoke();
                Focus();
                MessageDialogs.ShowError(operationName + @", wrong value: wrong number format", this); // L10N
                return false;
            }

            var inBound = true;
            if (GetMinimum() != null && inputValue < GetMinimum())
            {
                inBound = false;
            }

            if (GetMaximum() != null && inputValue > GetMaximum())
            {
                inBound = false;
            }

            if (!inBound)
            {
                // The range message names only the bounds that are set. Both null cannot happen
                // here, because then inBound stays true.
                var errorMsg = $@"möglicher Wertebereich für dieses Feld: ";
                if (GetMinimum() != null && GetMaximum() != null)
                {
                    errorMsg += $@"von {GetMinimum()} bis {GetMaximum()}"; // L10N
                }
                else if (GetMinimum() != null)
                {
                    errorMsg += $@"zumindest {GetMinimum()}"; // L10N
                }
                else
                {
                    errorMsg += $@"maximal {GetMaximum()}"; // L10N
                }

                beforeThrow?.Invoke();
                Focus();
                MessageDialogs.ShowError(operationName + @", inkorrekter Wert: " + errorMsg + @"", this); // L10N
                return false;
            }

            if (!GetAllowDecimals())
            {
                // Integer-only fields reject fractions here, since typed input allows a separator
                // only when decimals are allowed, but pasted or bound values are not checked that
                // way.
                if (inputValue.Value != Math.Truncate(inputValue.Value))
                {
                    beforeThrow?.Invoke();
                    Focus();
                    MessageDialogs.ShowError(operationName + @", wrong value: wrong number format", this); // L10N
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the value as an integer. Calls <see cref="Convert.ToInt32(object, IFormatProvider)" />.
        /// </summary>
        /// <returns>The value as an integer or null. </returns>
        public int? GetIntValue()
        {
            try
            {
                // Values outside the int range, or any conversion failure, give null rather than
                // an exception.
                return
                    Value == null
                        ? null
                        : Convert.ToInt32(Value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the text in the edit box with a value from an int. Internally, calls
        /// <see cref="SetTextFromValue(decimal?)" />.
        /// </summary>
        /// <param name="value"> The value. </param>
        public void SetIntValue(int? value)
        {
            SetTextFromValue(value.HasValue ? value.Value : null);
        }

        private static void CoerceValue(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // This is the property-changed callback, so it sees every new Value, including those
            // set by stepping and by bindings, and mirrors it into the text.
            var newValue = e.NewValue == null ? (decimal?)null : Convert.ToDecimal(e.NewValue, CultureInfo.InvariantCulture);
            ((DecimalUpDown)o).SetTextFromValue(newValue);
        }

        /// <summary>
        /// Gets a value from minimum and maximum enveloping parameters.
        /// </summary>
        /// <param name="val"> The value. </param>
        /// <returns>The value inside the boundaries.</returns>
        private decimal ValidateMinMaxRange(decimal val)
        {
            if (GetMinimum() != null)
            {
                if (val < GetMinimum())
                {
                    return (decimal)GetMinimum();
                }
            }

            if (GetMaximum() != null)
            {
                if (val > GetMaximum())
                {
                    return (decimal)GetMaximum();
                }
            }

            return val;
        }

        /// <summary>
        /// Filters invalid text. For example if only integer input is allowed,
        /// then text that is not an integer is dropped.
        /// </summary>
        /// <param name="text"> The input string. </param>
        /// <returns>A filtered string.</returns>
        private string FilterInvalidCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            text = text.Trim();
            if (GetAllowDecimals())
            {
                try
                {
                    // Pasted text has to parse completely with the invariant culture, or it is
                    // dropped.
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
                    // This parse uses the current culture, unlike the decimal case above.
                    Convert.ToInt64(text);
                }
                catch
                {
                    text = string.Empty;
                }
            }

            if (MaxLength > 0 && text.Length > MaxLength)
            {
                // Text that parses but is too long is cut to MaxLength, which can change its
                // value.
                text = text.Substring(0, MaxLength);
            }

            return text;
        }

        /// <summary>
        /// Checks whether the input is numeric by calling <see cref="Char.IsDigit(char)" />. Also
        /// accepts the decimal separator and negative sign where allowed.
        /// </summary>
        /// <param name="input"> The input as a string. </param>
        /// <returns> True if input is valid, false otherwise. </returns>
        private bool IsNumericInput(string input)
        {
            // Handle the case where a single decimal point is parsed as a string
            if (GetAllowDecimals() && input == _decimalSeparator)
            {
                return true;
            }

            // A negative sign is valid given the numeric input can be negative
            if ((GetMinimum() < new decimal(0) || GetMaximum() < new decimal(0) || GetMinimum() == null)
                                          && input == _negativeSign)
            {
                return true;
            }

            // Make sure input is a digit
            foreach (var c in input)
            {
                if (char.IsDigit(c) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a boolean indicating whether to show increment/decrement arrows on the side of the numeric updown.
        /// </summary>
        /// <returns>True if arrows should be shown. False otherwise.</returns>
        public bool GetShowButtons()
        {
            return _showArrows;
        }

        /// <summary>
        /// Sets a value indicating whether to show increment/decrement arrows on the side of the numeric updown.
        /// </summary>
        /// <param name="value">True if arrows should be shown. False otherwise.</param>
        public void SetShowButtons(bool value)
        {
            ApplyTemplate();

            _showArrows = value;

            if (_upButton != null)
            {
                WpfUtil.SetVisibility(_showArrows, _upButton);
            }

            if (_downButton != null)
            {
                WpfUtil.SetVisibility(_showArrows, _downButton);
            }
        }

        /// <summary>
        /// Gets the minimum value of the control.
        /// </summary>
        /// <returns>The minimum or null.</returns>
        public decimal? GetMinimum()
        {
            return _minimum;
        }

        /// <summary>
        /// Sets the minimum value of the control.
        /// </summary>
        /// <param name="value">The minimum or null.</param>
        public void SetMinimum(decimal? value)
        {
            _minimum = value;
            UpdateMinMaxDescription();
        }

        /// <summary>
        /// Gets the maximum value of the control.
        /// </summary>
        /// <returns>The maximum or null.</returns>
        public decimal? GetMaximum()
        {
            return _maximum;
        }

        /// <summary>
        /// Sets the maximum value of the control.
        /// </summary>
        /// <param name="value">The maximum or null.</param>
        public void SetMaximum(decimal? value)
        {
            _maximum = value;
            UpdateMinMaxDescription();
        }

        /// <summary>
        /// Sets a value indicating whether the modifier keys multiply the step.
        /// </summary>
        /// <param name="value">True if the modifier keys multiply the step. False otherwise.</param>
        public void SetUseModifierSteps(bool value)
        {
            _useModifierSteps = value;
            UpdateMinMaxDescription();
        }

        /// <summary>
        /// Gets a boolean indicating whether the modifier keys multiply the step.
        /// </summary>
        /// <returns>True if the modifier keys multiply the step. False otherwise.</returns>
        public bool GetUseModifierSteps()
        {
            return _useModifierSteps;
        }

        /// <summary>
        /// Gets the increment to add to the numeric updown up/down. Expressed in units.
        /// </summary>
        /// <returns>The increment.</returns>
        public decimal GetStep()
        {
            return _increment;
        }

        /// <summary>
        /// Sets the increment to add to the numeric updown up/down. Expressed in units.
        /// </summary>
        /// <param name="increment">The increment to add/subtract.</param>
        public void SetStep(decimal increment)
        {
            _increment = increment;
            UpdateMinMaxDescription();
        }

        /// <summary>
        /// Gets or sets the value of the control.
        /// </summary>
        public decimal? Value
        {
            get
            {
                return (decimal?)GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Sets the text in the edit box with a decimal value or NULL.
        /// <remarks>Does not set a number value, it is set from the text in <see cref="ParseText" />;
        /// a NULL clears the value as well.</remarks>
        /// </summary>
        /// <param name="value"> The value. </param>
        public void SetTextFromValue(decimal? value)
        {
            var toText = value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

            if (Text != toText)
            {
                // The flag is set only when clearing, so text written for a real value is parsed
                // back into Value. That keeps the text and the value the same.
                _isTextChanging = !value.HasValue;
                Text = toText;
                _isTextChanging = false;
                if (!value.HasValue)
                {
                    Value = null;
                }
            }
        }

        /// <summary>
        /// Parses the value from the text. <remarks>Does not set the text property,
        /// the text is instead set using <see cref="SetTextFromValue(decimal?)" />.</remarks>
        /// </summary>
        /// <returns> The parsed value. </returns>
        public decimal? ParseText()
        {
            return NumberUtil.ParseTextToNumber(Text, true);
        }

        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            var pastedText = e.DataObject.GetData(typeof(string)) as string;
            pastedText = FilterInvalidCharacters(pastedText);
            if (!string.IsNullOrEmpty(pastedText))
            {
                // Pasted text replaces the whole text instead of being inserted at the caret.
                Text = pastedText;
            }

            // The built-in paste is always cancelled, even when nothing was written.
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
