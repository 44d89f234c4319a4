/*
 * Numeric text box whose nullable decimal Value is a two-way bindable dependency property kept in
 * step with Text. A change to Value rewrites Text, and every text change or loss of focus parses
 * Text back into Value. Each accepted keystroke rebuilds the text by hand in OnPreviewTextInput. A
 * paste replaces the whole text only when it parses. Up/Down keys or the template's repeat buttons
 * step Value by Step within Minimum and Maximum. Callers run Validate separately; it reports the
 * first problem in a message box and returns false.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Editors {
    sealed class DecimalTextBox : TextBox {
        /// <summary>
        /// Nullable decimal, null by default and two-way by default, so bindings receive user
        /// edits; each change goes through onValueChanged to rewrite Text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal?), typeof(DecimalTextBox),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  new PropertyChangedCallback(onValueChanged)));

        public DecimalTextBox() {
            // FindResource throws if the style key cannot be resolved from this control, so the
            // resource must be reachable when the box is constructed.
            var style = (Style)FindResource("NoBorderTextBoxStyle");
            this.Style = style;

            // Step defaults to one, so the arrow keys and buttons move by whole units unless a
            // caller sets it.
            Step = decimal.One;
            // Pastes are routed to onPasting, which cancels the normal paste and replaces the
            // whole text instead.
            DataObject.AddPastingHandler(this, onPasting);
        }

        /// <summary>
        /// Optional bounds used by stepping, by the clamp while typing, by which keys are accepted
        /// and by Validate; null means unbounded on that side.
        /// </summary>
        public decimal? Minimum { get; set; }
        public decimal? Maximum { get; set; }
        public decimal Step { get; set; }
        /// <summary>
        /// When false, the decimal separator key is rejected and pasted text must parse as a 64-bit
        /// integer; Validate also rejects fractional values.
        /// </summary>
        public bool AllowsFractions { get; set; }
        public bool IsRequired { get; set; }

        public override void OnApplyTemplate() {
            // Both parts are optional and a template without them just has no buttons, but a part
            // of another type makes the cast throw.
            var up = (RepeatButton)GetTemplateChild("PART_Up");
            if (up != null) {
                up.Click += upButton_Click;
            }

            var down = (RepeatButton)GetTemplateChild("PART_Down");
            if (down != null) {
                down.Click += downButton_Click;
            }

            base.OnApplyTemplate();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            // Up and Down step the value, and the key then continues into the base handling.
            if (e.Key == Key.Up) {
                increment();
            }
            else if (e.Key == Key.Down) {
                decrement();
            }

            // e.Handled is never set.
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Rebuilds the text for each accepted keystroke and then marks the event handled, so the
        /// default insertion never runs. Example: with text 12 and the caret at the end, typing the
        /// separator gives 12.0 with the trailing zero selected, so the next digit replaces it.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
            bool isValid = isValidInput(e.Text);
            e.Handled = !isValid;
            if (!isValid) return;

            int caretIndex = CaretIndex;
            string newString = Text;
            bool needsReplacement = false;
            int selectionLength = 0;

            // A selection is cut out first so the typed character takes its place, and the caret
            // moves to where the selection began.
            if (SelectionLength > 0) {
                newString = newString.Substring(0, SelectionStart) + newString.Substring(SelectionStart + SelectionLength);
                caretIndex = SelectionStart;
            }

            if (e.Text == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) {
                // Only allow one decimal separator
                while (true) {
                    int i = newString.IndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                    if (i == -1) break;
                    newString = newString.Substring(0, i) + newString.Substring(i + 1);
                    if (caretIndex > i) caretIndex--;
                }

                // A separator typed at the start gets a leading zero: with text 5 and caret 0 the
                // string becomes 05 with caret 1, and the insertion below yields 0.5.
                if (caretIndex == 0) {
                    newString = "0" + newString;
                    caretIndex++;
                }
                else if (caretIndex == 1 && newString[0].ToString() == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign) { // prevent "-.4" (must be -0.4)
                    newString = System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign + "0" + newString.Substring(1);
                    caretIndex++;
                }

                // At the end of the text a placeholder zero is appended and selected
                // (selectionLength 1), so the general insertion below is skipped.
                if (caretIndex == newString.Length) { // at end, add
                    selectionLength = 1;
                    needsReplacement = true;
                    newString = newString + System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + "0";
                    caretIndex++;
                }
            }
            else if (e.Text == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign) {
                // The negative sign toggles: it is removed wherever it appears or is prepended;
                // presence is tested on Text and the prepended form is built from Text.
                needsReplacement = true;
                if (Text.Contains(System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)) {
                    newString = newString.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign, string.Empty);
                    if (caretIndex != 0) caretIndex--;
                }
                else {
                    newString = System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign + Text;
                    caretIndex++;
                }
            }

            if (!needsReplacement) {
                // The tail test uses the length of the text being edited, which may differ from Text
                // after a selection was removed or a leading zero was added.
                newString = newString.Substring(0, caretIndex) + e.Text + (caretIndex < newString.Length ? newString.Substring(caretIndex) : String.Empty);
                caretIndex++;
            }

            // Now test the new value
            try {
                // Convert.ToDecimal parses with the current culture and throws on malformed or
                // overflowing text, which the catch turns into 0. With Maximum 100, typing a third
                // 0 into 100 gives 1000, replaced by 100; with Minimum 10, typing 5 keeps 5.
                var newValue = Convert.ToDecimal(newString);
                decimal applicableValue = clampValue(newValue);
                if (Math.Abs(applicableValue) < Math.Abs(newValue)) {
                    // A bound replaces the value only when it is closer to zero, so a value on
                    // its way into the range is kept and the text never grows past a bound.
                    newString = applicableValue.ToString();
                }
                else if (newValue == decimal.Zero && !newString.Contains(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)) {
                    newString = "0";
                }
            }
            catch {
                newString = "0";
            }

            // Strips leading zeros unless one precedes the separator, moving the caret back one
            // place per removed digit: 007 becomes 7, while 0.5 stays.
            while (newString.Length > 1 && newString[0] == '0' && newString[1].ToString() != System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator) {
                newString = newString.Substring(1);
                if (caretIndex > 0) caretIndex--;
            }

            while (newString.Length > 2 && newString[0].ToString() == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign
                                        && newString[1] == '0'
                                        && newString[2].ToString() != System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator
            ) { // -03.4 -> -3.4
                newString = System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign + newString.Substring(2);
                if (caretIndex > 1) caretIndex--;
            }

            // Keeps the caret inside the string after clamping or zero stripping has shortened it.
            if (caretIndex > newString.Length) caretIndex = newString.Length;

            // Final Check

            Text = newString;
            // Caret and selection are set after Text so they apply to the new string; assigning
            // Text also updates Value through OnTextChanged.
            CaretIndex = caretIndex;
            SelectionStart = caretIndex;
            SelectionLength = selectionLength;

            e.Handled = true;
        }

        /// <summary>
        /// Pasted text replaces the entire content, not just the selection, and only when it parses
        /// under the current AllowsFractions setting; otherwise nothing changes. The paste command
        /// is cancelled either way, and pasted values are not clamped to Minimum or Maximum.
        /// </summary>
        void onPasting(object sender, DataObjectPastingEventArgs e) {
            string text = e.DataObject.GetData(typeof(string)) as string;
            text = MakeValidString(text);
            if (!string.IsNullOrEmpty(text)) {
                Text = text;
            }
            e.CancelCommand();
            e.Handled = true;
        }

        void upButton_Click(object sender, RoutedEventArgs e) {
            increment();
        }

        void downButton_Click(object sender, RoutedEventArgs e) {
            decrement();
        }

        void increment() {
            // With no value, stepping up starts from Minimum plus Step (Minimum 0 and Step 1 give
            // 1); without a Minimum nothing happens. Otherwise the result stops at Maximum: Value
            // 9.5, Step 1 and Maximum 10 give 10.
            if (!Value.HasValue) {
                if (Minimum.HasValue) {
                    Value = Minimum.Value + Step;
                }
            }
            else if (Maximum.HasValue && Value + Step > Maximum) {
                Value = Maximum;
            }
            else {
                Value = Value + Step;
            }
        }

        void decrement() {
            // && binds tighter than ||, so this reads (below Minimum after the step) or (no
            // value). Either way Value becomes Minimum, which is null when no Minimum is set;
            // Value 0.5, Step 1 and Minimum 0 give 0.
            if (Minimum.HasValue && Value - Step < Minimum || Value == null) {
                Value = Minimum;
            }
            else {
                Value = Value - Step;
            }
        }


        /// <summary>
        /// Checks in order: blank text (accepted unless IsRequired), parse failure, any currency
        /// group separator, range, then fractions. The first failure calls isFocused when given,
        /// focuses the box, shows an error built from name and caption, and returns false. It reads
        /// Text, not Value.
        /// </summary>
        public bool Validate(string name, string caption, Action isFocused) {
            if (string.IsNullOrWhiteSpace(Text)) {
                if (!IsRequired) {
                    return true;
                }

                if (isFocused != null) { isFocused(); }
                this.Focus();
                MessageBoxUtil.ErrorMessageBox(
                    string.Format(Strings.XMustContainValidNumberText, name),
                    caption);
                return false;
            }

            decimal? value = NumberUtil.ParseTextToNumber(Text);
            if (!value.HasValue) {
                if (isFocused != null) isFocused();
                this.Focus();
                MessageBoxUtil.ErrorMessageBox(
                    string.Format(Strings.XMustContainValidNumberText, name),
                    caption);
                return false;
            }

            if (Text.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator)) {
                if (isFocused != null) isFocused();
                this.Focus();
                MessageBoxUtil.ErrorMessageBox(
                    string.Format(Strings.XMustContainValidNumberText, name),
                    caption);
                return false;
            }

            bool inRange = true;
            if (Minimum.HasValue) {
                if (value.Value < Minimum.Value) {
                    inRange = false;
                }
            }
            if (Maximum.HasValue) {
                if (value.Value > Maximum.Value) {
                    inRange = false;
                }
            }
            if (!inRange) {
                // Builds the range phrase: Minimum 1 and Maximum 10 give "- from 1 to 10". The
                // else branch runs only with a Maximum, since a range failure needs at least one
                // bound.
                string range = "-";
                if (Minimum.HasValue) {
                    if (Maximum.HasValue)
                        range = string.Concat(range, " from ",
                            Minimum.Value, " to ",
                            Maximum.Value);
                    else
                        range = string.Concat(range, " at least ",
                            Minimum.Value);
                }
                else {
                    range = string.Concat(range, " at most ",
                        Maximum.Value);
                }
                if (isFocused != null) isFocused();
                this.Focus();
                MessageBoxUtil.ErrorMessageBox(
                    string.Format(Strings.XMustBeWithinRangeY, name, range),
                    caption);
                return false;
            }

            // Math.Truncate drops the fraction, so 2.5 differs from 2 and fails, while 3.0 equals
            // 3 and passes.
            if (!AllowsFractions && value.Value != Math.Truncate(value.Value)) {
                if (isFocused != null) isFocused();
                this.Focus();
                MessageBoxUtil.ErrorMessageBox(
                    string.Format(Strings.XMustContainNonFractional, name),
                    caption);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert.ToInt32 rounds a decimal to the nearest integer, taking halves to even (2.5
        /// gives 2), and throws outside the int range, which yields null here.
        /// </summary>
        public int? ToIntOrNull() {
            try {
                return Value.HasValue ? Convert.ToInt32(Value) : null;
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Returns the nearest bound for an out-of-range value, so 150 with Maximum 100 gives 100;
        /// Minimum is checked first.
        /// </summary>
        decimal clampValue(decimal value) {
            if (Minimum.HasValue && value < Minimum) return Minimum.Value;
            if (Maximum.HasValue && value > Maximum) return Maximum.Value;
            return value;
        }

        /// <summary>
        /// Returns the trimmed text if it parses as a 64-bit integer (no fractions) or as a
        /// decimal, otherwise empty. The parsed number is discarded, so the trimmed text itself is
        /// pasted, not a reformatted value.
        /// </summary>
        string MakeValidString(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }

            text = text.Trim();
            if (!AllowsFractions) {
                try {
                    Convert.ToInt64(text);
                    return text;
                }
                catch {; }
                return string.Empty;
            }
            else {
                try {
                    Convert.ToDecimal(text);
                    return text;
                }
                catch {; }
                return string.Empty;
            }
        }

        /// <summary>
        /// Accepts the separator only with AllowsFractions, and the negative sign when a negative
        /// value is possible: Minimum or Maximum below zero, or no Minimum. Anything else must be
        /// all digits, and multi-character input passes when every character is a digit.
        /// </summary>
        bool isValidInput(string str) {
            if (AllowsFractions && str == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)
                return true;
            if ((Minimum.HasValue && Minimum < decimal.Zero || Maximum.HasValue && Maximum < decimal.Zero || !Minimum.HasValue) && str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
                return true;
            return str.All(char.IsDigit);
        }

        static void onValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            ((DecimalTextBox)obj).SetTextFromValue((decimal?)args.NewValue);
        }

        public decimal? Value {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Formats with the current culture; a null value empties the text, which in turn parses
        /// back to null.
        /// </summary>
        public void SetTextFromValue(decimal? value) {
            if (value.HasValue) {
                Text = value.Value.ToString();
            }
            else {
                Text = string.Empty;
            }
        }

        /// <summary>
        /// decimal.TryParse uses the current culture and yields null for blank or partial text such
        /// as a lone minus sign.
        /// </summary>
        public decimal? ParseTextToValue() {
            decimal result;
            if (decimal.TryParse(Text, out result)) {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Every text change, typed or set from code, parses back into Value, and text that does
        /// not parse sets Value to null. The round trip with onValueChanged stops because the
        /// property raises a change only when the new value differs.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e) {
            Value = ParseTextToValue();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Parses once more when focus leaves, so bindings get the value of the text as it stands.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e) {
            Value = ParseTextToValue();
            base.OnLostFocus(e);
        }
    }
}
