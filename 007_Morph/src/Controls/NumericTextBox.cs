/*
 * A WPF text box that accepts only numeric input and mirrors its text in a nullable decimal Value
 * dependency property. Each text change parses the text into Value. Each Value change writes
 * invariant-culture text back only when the text does not already parse to it, so the two stay in
 * step without looping. Typed characters are rebuilt into a normalized string in
 * OnPreviewTextInput, and pastes are checked in OnPasting. Arrow keys, the mouse wheel and the
 * template's spin buttons step Value by an amount chosen from the held modifier keys, bounded by
 * MinValue and MaxValue, and Validate checks the final text on demand and reports the first
 * problem in a message box.
 */
using System;
using System.Globalization;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.Wpf.Common;

namespace Morph.Controls
{
    class NumericTextBox : TextBoxEx
    {
        #region Fields

        /// <summary>
        /// Spin buttons looked up from the template in OnApplyTemplate; they stay null when the
        /// template has no part of that name, and each use checks for that.
        /// </summary>
        private RepeatButton? _btnUp;
        private RepeatButton? _btnDown;
        private bool _showUpDownButtons = true;
        private decimal? _minValue;
        private decimal? _maxValue;
        /// <summary>
        /// Step sizes used while AutoIncrement is on: Shift gives 100, Ctrl gives 10 and Ctrl+Shift
        /// gives 1000; SetToolTips advertises only those not above MaxValue.
        /// </summary>
        private const int ShiftIncrement = 100;
        private const int ControlIncrement = 10;
        private const int ControlShiftIncrement = 1000;
        /// <summary>
        /// The invariant culture's ".", "-" and "," are used whatever the user's culture, matching
        /// the invariant conversions in SetValue and OnPreviewTextInput.
        /// </summary>
        private readonly string _decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator;
        private readonly string _negativeSign = NumberFormatInfo.InvariantInfo.NegativeSign;
        private readonly string _currencyGroupSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
        /// <summary>
        /// When true, the step comes from the modifier keys and Increment is ignored; when false,
        /// Increment is used for every step.
        /// </summary>
        private bool _autoIncrement = true;
        private decimal _increment = 1;

        #endregion

        #region Control Dependency Properties

        /// <summary>
        /// Two-way by default so a binding receives each value parsed from the text; the default is
        /// null, matching empty text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal?), typeof(NumericTextBox),
                                                                                              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// The new value is written to the text unless the text already parses to it, so text
        /// being typed is kept as it is; a null NewValue otherwise leaves the text empty.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Value has already been updated, use the new value with options to the control
            if (((NumericTextBox)obj).GetValue() != (decimal?)args.NewValue)
                ((NumericTextBox)obj).SetValue((decimal?)args.NewValue);

        }

        #endregion

        #region Public properties

        /// <summary>
        /// <para>Gets/sets numeric value of the control.</para>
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
        /// <para>Sets the numeric value of the control to the specified value.</para>
        /// </summary>
        /// <param name="value">Value</param>
        public void SetValue(decimal? value)
        {
            // Null maps to empty text; a number is formatted with the invariant culture so it
            // reparses under the invariant Convert.ToDecimal in OnPreviewTextInput.
            string valStr = string.Empty;
            if (value.HasValue)
            {
                valStr = value.Value.ToString(CultureInfo.InvariantCulture);

            }

            if (Text != valStr)
            {
                Text = valStr;
            }
        }

        /// <summary>
        /// <para>Gets the numeric value parsed from the text of the control.</para>
        /// </summary>
        public decimal? GetValue()
        {
            // Value follows whatever this returns for the current text, since OnTextChanged and
            // OnLostFocus both assign it.
            return NumberUtil.ParseTextToNumber(Text, true);
        }

        /// <summary>
        /// Read by ValidateSymbol (whether "." may be typed), ValidatePastedValue (decimal or
        /// integer parse) and Validate (integer check).
        /// </summary>
        public bool AllowDecimal { get; set; }

        /// <summary>
        /// Only Validate reads this; blank or whitespace text then fails with a "not specified"
        /// message.
        /// </summary>
        public bool IsRequired { get; set; }

        #endregion

        #region Constructors

        public NumericTextBox()
        {
            // The style is assigned first; the Increment setter on the next line calls
            // SetToolTips, which applies the template to look up the spin buttons.
            Style = (Style)FindResource("MorphNumericTextBoxStyle");
           
            Increment = 1;
            // Paste event handler
            DataObject.AddPastingHandler(this, OnPasting);
        }

        #endregion

        #region Base class override

        /// <summary>
        /// <para>Called when template is applied to the control.</para>
        /// <para>Template property must be set to the control prior to calling.</para>
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Find template parts
            _btnUp = (RepeatButton?)GetTemplateChild(@"PART_ButtonUp");
            // Handlers are attached each time a template is applied; a template without these
            // parts leaves the matching button null, while keys and the mouse wheel still step the
            // value.
            if (_btnUp != null)
            {
                _btnUp.Click += btnUp_Click;
            }

            _btnDown = (RepeatButton?)GetTemplateChild(@"PART_ButtonDown");
            if (_btnDown != null)
            {
                _btnDown.Click += btnDown_Click;
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// <para>Modifies events.</para>
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Up and Down step the value with the same modifier-based increment as the spin
            // buttons and are marked handled so the text box does not also act on them.
            if (e.Key == Key.Up)
            {
                IncrementValue();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                DecrementValue();
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Space is marked handled so the text box does not act on the key.
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The wheel steps the value only while spin buttons are shown; a Delta of zero falls
            // to the increment branch.
            if (ShowUpDownButtons)
            {
                if (e.Delta < 0)
                {
                    DecrementValue();
                }
                else
                {
                    IncrementValue();
                }
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// <para>Modifies events.</para>
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // When the text is within one character of MaxLength, this handler returns for a valid
            // symbol without marking the event handled.
            if (MaxLength > 0 && Text.Length >= (MaxLength - 1) && ValidateSymbol(e.Text))
            {
                // Returning without setting Handled lets the base text box insert the character
                // itself, so none of the normalization below runs for it.
                return;
            }

            // Invalid symbols skip this block and are dropped by the Handled flag at the end;
            // valid ones are applied by rebuilding the whole text and caret here.
            if (ValidateSymbol(e.Text))
            {
                int caret = CaretIndex;
                string text = Text;
                bool skipInput = false;
                int caretLength = 0;

                // A selection is cut from the working copy first, so the typed symbol replaces it,
                // and the caret moves to where the selection began.
                if (SelectionLength > 0)
                {
                    text = text.Substring(0, SelectionStart) + text.Substring(SelectionStart + SelectionLength);
                    caret = SelectionStart;
                }

                // Each existing separator is removed, adjusting the caret for those before it, so
                // typing "." moves the separator rather than adding a second one; "1.25" with the
                // caret at the end becomes "125" with the caret at 3, then "125.0".
                if (e.Text == _decimalSeparator)
                {
                    int decInd;
                    while (true)
                    {
                        decInd = text.IndexOf(_decimalSeparator);
                        if (decInd == -1)
                        {
                            break;
                        }

                        text = text.Substring(0, decInd) + text.Substring(decInd + 1);
                        if (caret > decInd)
                        {
                            caret--;
                        }
                    }

                    // Insert 0 before the decimal separator if there is no numeric values
                    if (caret == 0)
                    {
                        // With nothing before the caret the separator would start the number, so
                        // "0" is prefixed and the caret moves past it.
                        text = @"0" + text;
                        caret++;
                    }
                    else if (caret == 1)
                    {
                        // After a lone sign the zero goes behind it; typing "." after "-" gives
                        // "-0", then the auto-appended part turns it into "-0.0".
                        if (string.Empty + text[0] == _negativeSign)
                        {
                            text = _negativeSign + "0" + text.Substring(1);
                            caret++;
                        }
                    }

                    // Auto add decimal part after set decimal separator
                    if (caret == text.Length)
                    {
                        // At the end of the text the separator is added here with a trailing "0"
                        // that is selected afterwards, so the next digit replaces it; "12" becomes
                        // "12.0" with the caret at 3 and one character selected.
                        caretLength = 1;
                        skipInput = true;
                        text = text + _decimalSeparator + "0";
                        caret++;
                    }
                }
                else if (e.Text == _negativeSign)
                {
                    // The sign toggles instead of being inserted at the caret: an existing sign is
                    // removed from the working text, otherwise one is prefixed to the control's
                    // current Text, with the caret shifted to follow the digits.
                    skipInput = true;
                    if (Text.Contains(_negativeSign))
                    {
                        text = text.Replace(_negativeSign, string.Empty);
                        if (caret != 0)
                        {
                            caret--;
                        }
                    }
                    else
                    {
                        text = _negativeSign + Text;
                        caret++;
                    }
                }

                if (skipInput == false)
                {
                    // Replace text
                    text = text.Substring(0, caret) + e.Text + (caret < text.Length ? text.Substring(caret) : string.Empty);
                    caret++;
                }

                // Validate new string of text in the control
                try
                {
                    // Any text that fails to parse, such as a lone "-" or "0.", falls to the catch
                    // below and the whole field becomes "0". A value outside the limits is
                    // replaced by the nearest limit when that limit is closer to zero, so typing
                    // past MaxValue snaps to MaxValue.
                    decimal value = Convert.ToDecimal(text, CultureInfo.InvariantCulture);
                    decimal validatedValue = ValidateLimits(value);
                    // With MinValue 10, typing a first digit "3" keeps "3", since that limit is
                    // farther from zero; with MaxValue 100, "250" becomes "100".
                    if (Math.Abs(validatedValue) < Math.Abs(value))
                    {
                        text = validatedValue.ToString(CultureInfo.InvariantCulture);
                    }
                    // Set correct zero value if text contains zeroes like "-0000" or "00000"
                    else if (value == 0 && text.Contains(_decimalSeparator) == false)
                    {
                        text = @"0";
                    }
                }
                catch
                {
                    text = @"0";
                }

                // Remove redundant zeroes in the integer part of the number in case there is no decimals
                // 0012
                while (text.Length > 1 && text[0] == '0' && string.Empty + text[1] != _decimalSeparator)
                {
                    // The loop stops at a zero directly before the separator, so "0012" becomes
                    // "12" and "0.5" stays; the caret moves left with each removed zero.
                    text = text.Substring(1);
                    if (caret > 0)
                    {
                        caret--;
                    }
                }
                // -0012
                while (text.Length > 2 && string.Empty + text[0] == _negativeSign && text[1] == '0' && (string.Empty + text[2] != _decimalSeparator))
                {
                    // Same for negative numbers after the sign: "-0012" becomes "-12", and the
                    // caret moves left only while it is past the sign.
                    text = _negativeSign + text.Substring(2);
                    if (caret > 1)
                    {
                        caret--;
                    }
                }

                // Validate caret index
                if (caret > text.Length)
                {
                    // Clamping or the "0" fallback can leave the text shorter than the tracked
                    // caret, which would otherwise be out of range for CaretIndex.
                    caret = text.Length;
                }

                // Replace and format text in the control
                Text = text;
                CaretIndex = caret;
                SelectionStart = caret;
                // caretLength is 1 only after the separator was auto-appended with its "0";
                // otherwise the selection is cleared.
                SelectionLength = caretLength;
            }

            // Reached for each symbol outside the MaxLength shortcut, so the base text box never
            // inserts it; rejected symbols are simply dropped.
            e.Handled = true;
        }

        /// <summary>
        /// <para>Used when paste command is processed.</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Get pasted text
            string? value = e.DataObject.GetData(typeof(string)) as string;
            // ValidatePastedValue returns an empty string for anything it rejects, which leaves
            // the text unchanged.
            value = ValidatePastedValue(value);

            // Validate pasted text
            if (!string.IsNullOrEmpty(value))
            {
                // A valid paste replaces the whole text, not only the selection, and bypasses the
                // normalization done for typed input.
                Text = value;
            }

            // The default paste is always cancelled, so clipboard text enters the box only through
            // the assignment above.
            e.CancelCommand();
            e.Handled = true;
        }

        /// <summary>
        /// <para>Modifies events.</para>
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Update value
            Value = GetValue();

            // Value was just set from the parsed text, so OnValueChanged finds the text already
            // matching and writes nothing back.
            base.OnTextChanged(e);
        }

        /// <summary>
        /// <para>Modifies events.</para>
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Update value
            Value = GetValue();

            base.OnLostFocus(e);
        }

        #endregion

        #region Button click events

        private void btnUp_Click(object sender, RoutedEventArgs e)
        {
            IncrementValue();
        }

        private void btnDown_Click(object sender, RoutedEventArgs e)
        {
            DecrementValue();
        }

        #endregion

        #region Class specific methods

        private void SetToolTips()
        {
            int controlIncrement = ControlIncrement;
            int shiftIncrement = ShiftIncrement;
            int ctrlShiftIncrement = ControlShiftIncrement;

            // ApplyTemplate is called so the buttons are looked up even before the control is
            // shown, since the property setters, including the constructor's Increment assignment,
            // reach here early.
            ApplyTemplate();
            // Without both buttons there is nowhere to show the hints, so nothing changes.
            if (_btnUp == null || _btnDown == null)
            {
                return;
            }

            // With AutoIncrement off, GetIncrement ignores the modifier keys, so the hints are
            // removed.
            if (!AutoIncrement)
            {
                _btnUp.ToolTip = null;
                _btnDown.ToolTip = null;
                return;
            }

            string? s = null;

            // Each hint appears only when no MaxValue is set or its step fits under it; with
            // MaxValue 50 only the Ctrl hint for 10 is shown, and with MaxValue below 10 the
            // tooltip ends up null.
            if (MaxValue == null || MaxValue >= controlIncrement)
            {
                // s starts null, and += on null yields just the formatted text; each message
                // passes through Localizer.Localize before the step fills {0}.
                s += string.Format(Localizer.Localize("Press and hold Ctrl to change value by {0}"), ControlIncrement);
            }

            if (MaxValue == null || MaxValue >= shiftIncrement)
            {
                s = StringUtil.AppendIfNotEmpty(s, Environment.NewLine);
                s += string.Format(Localizer.Localize("Press and hold Shift to change value by {0}"), ShiftIncrement);
            }

            if (MaxValue == null || MaxValue >= ctrlShiftIncrement)
            {
                s = StringUtil.AppendIfNotEmpty(s, Environment.NewLine);
                s += string.Format(Localizer.Localize("Press and hold Ctrl+Shift to change value by {0}"), ControlShiftIncrement);
            }

            _btnUp.ToolTip = s;
            _btnDown.ToolTip = s;
        }

        private decimal GetIncrement()
        {
            // With AutoIncrement off every step uses Increment, whatever keys are held.
            if (!AutoIncrement)
            {
                return Increment;
            }

            // Modifiers must match exactly, so Ctrl+Alt or Alt alone fall through to a step of 1.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                return ControlIncrement;
            }

            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                return ShiftIncrement;
            }

            if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                return ControlShiftIncrement;
            }

            return 1;
        }

        /// <summary>
        /// <para>Increments value of the control.</para>
        /// </summary>
        private void IncrementValue()
        {
            decimal increment = GetIncrement();
            decimal? value = Value;

            // When the field is empty, the first step lands at MinValue (0 when unset) plus the
            // step.
            if (value == null)
            {
                value = (MinValue ?? decimal.Zero) + increment;
            }
            else
            {
                // A step that would pass MaxValue lands exactly on MaxValue: with MaxValue 100 and
                // Value 95, Shift gives 100 rather than 195.
                if (MaxValue != null && (value + increment) > MaxValue)
                {
                    value = MaxValue;
                }
                else
                {
                    value = value + increment;
                }
            }

            // If the new value's string is longer than MaxLength the whole step is dropped: with
            // MaxLength 3 and Value 999, a step of 1 gives "1000" and Value stays 999.
            if (MaxLength > 0 && value.ToString()!.Length > MaxLength)
            {
                return;
            }

            // Assigning Value runs OnValueChanged, which writes the new number into the text, and
            // the resulting TextChanged parses it back to the same value.
            Value = value;
        }

        /// <summary>
        /// <para>Decrements value of the control.</para>
        /// </summary>
        private void DecrementValue()
        {
            decimal increment = GetIncrement();
            decimal? value = Value;

            // An empty field or a step below MinValue lands on MinValue: with MinValue 0 and Value
            // 3, Shift gives 0; with MinValue unset an empty field stays null.
            if ((MinValue != null && ((value - increment) < MinValue)) || value == null)
            {
                value = MinValue;
            }
            else
            {
                value = value - increment;
            }

            // For a null result ToString gives an empty string, which passes this length check.
            if (MaxLength > 0 && value.ToString()!.Length > MaxLength)
            {
                return;
            }

            Value = value;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each time invoking
        /// beforeMessageCallback, focusing the box and showing an error naming fieldName; true
        /// means blank text that is not required, or text that passed every check.
        /// </summary>
        public bool Validate(string fieldName, Action? beforeMessageCallback=null)
        {
            bool res = true;
            // Whitespace-only text counts as blank and is valid unless IsRequired is set.
            if (string.IsNullOrWhiteSpace(Text))
            {
                if (IsRequired)
                {
                    beforeMessageCallback?.Invoke();
                    Focus();

                    MessageBoxHelper.ErrorMessageBox(string.Concat(fieldName, " is not specified."), this);
                    return false;
                }
            }
            else
            {
                decimal? value = NumberUtil.ParseTextToNumber(Text, true);
                if (!value.HasValue)
                {
                    beforeMessageCallback?.Invoke();
                    Focus();

                    MessageBoxHelper.ErrorMessageBox(string.Concat(fieldName, " is incorrect."), this);
                    return false;
                }

                // Text containing "," is rejected as incorrect even when
                // NumberUtil.ParseTextToNumber accepted it.
                if (Text.Contains(_currencyGroupSeparator))
                {
                    beforeMessageCallback?.Invoke();
                    Focus();

                    MessageBoxHelper.ErrorMessageBox(string.Concat(fieldName, " is incorrect."), this);
                    return false;
                }

                // res tracks only the two range checks, so a single message can describe both
                // limits.
                if (MinValue != null && value < MinValue)
                {
                    res = false;
                }

                if (MaxValue != null && value > MaxValue)
                {
                    res = false;
                }

                if (!res)
                {
                    string strMessage = "Must be ";

                    if (MinValue != null && MaxValue != null)
                    {
                        strMessage += $"between {MinValue.Value} and {MaxValue.Value}";
                    }
                    else if (MinValue != null)
                    {
                        strMessage += $"greater than or equal to {MinValue.Value}";
                    }
                    else
                    {
                        // Reached only when MinValue is unset, and res can be false then only
                        // because MaxValue is set and exceeded.
                        strMessage += $"less than or equal to {MaxValue!.Value}";
                    }

                    beforeMessageCallback?.Invoke();
                    Focus();

                    MessageBoxHelper.ErrorMessageBox($"{fieldName} is out of range. {strMessage}.", this);
                    return false;
                }

                // Runs after the range check, so an out-of-range fraction reports the range first;
                // "2.0" passes because only a nonzero fractional part fails.
                if (!AllowDecimal && (value.Value != Math.Truncate(value.Value)))
                {
                    beforeMessageCallback?.Invoke();
                    Focus();

                    MessageBoxHelper.ErrorMessageBox(string.Concat(fieldName, " must be an integer number."), this);
                    return false;
                }
            }

            return true;
        }

        public int? IntValue
        {
            get
            {
                try
                {
                    // Convert.ToInt32 on a decimal rounds to the nearest integer, halves going to
                    // the even one (2.5 gives 2, 3.5 gives 4); values outside the int range throw
                    // and come back as null.
                    return Value == null ? null : Convert.ToInt32(Value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return null;
                }
            }
        }

        private decimal ValidateLimits(decimal value)
        {
            // Clamps into MinValue..MaxValue, treating an unset limit as open; OnPreviewTextInput
            // decides whether the clamped result is used.
            if (MinValue != null && value < MinValue)
            {
                return MinValue.Value;
            }

            if (MaxValue != null && value > MaxValue)
            {
                return MaxValue.Value;
            }

            return value;
        }

        /// <summary>
        /// <para>Validates pasted value.</para>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ValidatePastedValue(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Surrounding whitespace is trimmed before parsing, so " 42 " pastes as "42".
            value = value.Trim();
            // With AllowDecimal the text must parse as an invariant decimal; otherwise
            // Convert.ToInt64 with the current culture must accept it; limits and sign are not
            // checked here and are left to Validate.
            if (AllowDecimal)
            {
                // Decimal
                try
                {
                    Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    value = string.Empty;
                }
            }
            else
            {
                // Integer
                try
                {
                    Convert.ToInt64(value);
                }
                catch
                {
                    value = string.Empty;
                }
            }

            // Validate max symbols
            if (MaxLength > 0 && value.Length > MaxLength)
            {
                // The length cut runs after parsing, so " 12345 " with MaxLength 4 is pasted as
                // "1234".
                value = value.Substring(0, MaxLength);
            }

            return value;
        }

        /// <summary>
        /// <para>Validates typed symbol.</para>
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool ValidateSymbol(string str)
        {
            // Skip '.' - decimal value
            // Skip '-' if allow negative number - negative value
            if ((AllowDecimal && str == _decimalSeparator) || ((_minValue < 0 || _maxValue < 0 || _minValue == null) && str == _negativeSign))
            {
                // "." is accepted only with AllowDecimal, and "-" only when MinValue is unset or
                // either limit is negative; with MinValue 0 and MaxValue 10, "-" is rejected.
                return true;
            }

            // Check digits
            string val = str;
            // Each character must be a digit; char.IsDigit accepts any Unicode decimal digit, and
            // an empty string passes since the loop has nothing to reject.
            foreach (char t in val)
            {
                if (!char.IsDigit(t))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// <para>Gets/sets visibility of spin buttons.</para>
        /// </summary>
        public bool ShowUpDownButtons
        {
            get
            {
                return _showUpDownButtons;
            }
            set
            {
                // ApplyTemplate runs first so the buttons exist before their visibility is set;
                // the flag also turns mouse-wheel stepping on or off.
                ApplyTemplate();
                _showUpDownButtons = value;
                if (_btnUp != null)
                {
                    WpfUtil.SetVisibility(_showUpDownButtons, _btnUp);
                }
                if (_btnDown != null)
                {
                    WpfUtil.SetVisibility(_showUpDownButtons, _btnDown);
                }
            }
        }

        /// <summary>
        /// <para>Gets/sets minimum value of the control.</para>
        /// </summary>
        public decimal? MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                // Changing a limit refreshes the tooltips but does not re-check the current Value
                // or text.
                _minValue = value;
                SetToolTips();
            }
        }

        /// <summary>
        /// <para>Gets/sets max value of the control.</para>
        /// </summary>
        public decimal? MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                SetToolTips();
            }
        }

        /// <summary>
        /// <para>Gets/sets auto increment flag.</para>
        /// </summary>
        public bool AutoIncrement
        {
            get
            {
                return _autoIncrement;
            }
            set
            {
                _autoIncrement = value;
                SetToolTips();
            }
        }

        public decimal Increment
        {
            get
            {
                return _increment;
            }
            set
            {
                // Increment takes effect only while AutoIncrement is false, though its setter
                // still rebuilds the tooltips.
                _increment = value;
                SetToolTips();
            }
        }

        #endregion
    }
}
