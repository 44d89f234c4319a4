/*
 * Editor for a TypifiedNumber that holds either a literal decimal or a parameter name. A small
 * type button switches modes. The numeric text box and the parameter selector share one grid
 * position, and only the one matching the current type is visible. The two-way TypifiedNumber
 * dependency property feeds ApplyTypifiedNumber, which caches the decimal or name. User edits
 * update those caches, write straight into the same TypifiedNumber object and raise ValueChanged.
 * A type switch restores the cached value for the new mode and raises TypeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using System.Windows.Controls.Primitives;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class TypifiedNumberEditor : UserControl {
        #region "Fields"
        private TypeSelectorButton cmb_TypeOfNumber;
        private NumericTextBox tbx_Value;
        private ListSelector cmb_Parameter;
        /// <summary>
        /// Last decimal read from the text box. It is kept while in parameter mode, so switching
        /// back to Value restores it.
        /// </summary>
        private decimal? decimalNumber = null;
        /// <summary>
        /// Last parameter name chosen. It plays the same role as decimalNumber for parameter mode.
        /// </summary>
        private string paramName = String.Empty;
        /// <summary>
        /// The object being edited. Edits change its members in place and never call SetValue with
        /// a new instance.
        /// </summary>
        private TypifiedNumber typifiedNumber;
        #endregion Fields

        /// <summary>
        /// Binds two-way by default. Every change of value goes through OnTypifiedNumberChanged to
        /// ApplyTypifiedNumber.
        /// </summary>
        public static readonly DependencyProperty TypifiedNumberProperty =
            DependencyProperty.Register("TypifiedNumber", typeof(TypifiedNumber), typeof(TypifiedNumberEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTypifiedNumberChanged));

        public TypifiedNumberEditor() {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            cmb_TypeOfNumber = new TypeSelectorButton() {
                Width = 24,
                Height = 24,
                Margin = new Thickness(0),
                ToolTip = StringTable.Get(-891055628),
                IconName = StringTable.Get(-891055651)
            };
            cmb_TypeOfNumber.SelectionChanged += new EventHandler(cmb_TypeOfNumber_SelectionChanged);
            WpfUtil.AddToGrid(cmb_TypeOfNumber, grid, 1, 0, 1, 1);

            tbx_Value = new NumericTextBox() { Height = 24 };
            tbx_Value.TextChanged += new TextChangedEventHandler(tbx_Value_TextChanged);
            // The text box and the selector get the same grid arguments, so they overlap;
            // UpdateUIFromTypifiedNumber shows one and hides the other.
            WpfUtil.AddToGrid(tbx_Value, grid, 0, 0, 1, 1);

            cmb_Parameter = new ListSelector() { Height = 24, Margin = new Thickness(0) };
            cmb_Parameter.SelectionChanged += new SelectionChangedEventHandler(cmb_Parameter_SelectionChanged);
            WpfUtil.AddToGrid(cmb_Parameter, grid, 0, 0, 1, 1);

            Content = grid;
        }

        private void cmb_TypeOfNumber_SelectionChanged(object sender, EventArgs e) {
            if (typifiedNumber != null && cmb_TypeOfNumber != null) {
                // SelectedIndex is cast straight to the enum. The button's item order must
                // therefore match TypifiedNumberType, just as ApplyTypifiedNumber casts the other
                // way.
                typifiedNumber.Type = (TypifiedNumberType)cmb_TypeOfNumber.SelectedIndex;
                if (typifiedNumber.Type == TypifiedNumberType.Value) {
                    typifiedNumber.DecimalNumberValue = decimalNumber;
                }
                else {
                    // Every type other than Value takes the cached parameter name.
                    typifiedNumber.Value = paramName;
                }
                UpdateUIFromTypifiedNumber();
                OnTypeChanged(EventArgs.Empty);
            }
        }

        private void tbx_Value_TextChanged(object sender, TextChangedEventArgs e) {
            decimalNumber = tbx_Value.Value;
            // The handler is detached during the sync so that any SelectionChanged raised by
            // SetSelectedValue does not overwrite paramName with the number's text. Removing a new
            // delegate works because delegates compare by target and method.
            cmb_Parameter.SelectionChanged -= new SelectionChangedEventHandler(cmb_Parameter_SelectionChanged);
            if (decimalNumber != null)
                cmb_Parameter.SetSelectedValue(decimalNumber.ToString());
            else
                cmb_Parameter.SetSelectedValue(string.Empty);
            cmb_Parameter.SelectionChanged += new SelectionChangedEventHandler(cmb_Parameter_SelectionChanged);
            UpdateTypifiedNumber();
            OnValueChanged(e);
        }

        private void cmb_Parameter_SelectionChanged(object sender, EventArgs e) {
            paramName = cmb_Parameter.SelectedValue;
            UpdateTypifiedNumber();
            OnValueChanged(e);
        }

        /// <summary>
        /// Types other than Value and Parameter leave the object unchanged.
        /// </summary>
        private void UpdateTypifiedNumber() {
            if (typifiedNumber != null) {
                if (typifiedNumber.Type == TypifiedNumberType.Value) {
                    typifiedNumber.DecimalNumberValue = decimalNumber;
                }
                else if (typifiedNumber.Type == TypifiedNumberType.Parameter) {
                    // Reads the selector's current value rather than paramName.
                    typifiedNumber.Value = cmb_Parameter.SelectedValue;
                }
            }
        }

        /// <summary>
        /// Requires a non-null typifiedNumber. Both callers check for null before calling.
        /// </summary>
        private void UpdateUIFromTypifiedNumber() {
            if (typifiedNumber.Type == TypifiedNumberType.Value) {
                WpfUtil.SetVisibility(true, tbx_Value);
                WpfUtil.SetVisibility(false, cmb_Parameter);

                tbx_Value.Value = decimalNumber;
            }
            else if (typifiedNumber.Type == TypifiedNumberType.Parameter) {
                WpfUtil.SetVisibility(true, cmb_Parameter);
                WpfUtil.SetVisibility(false, tbx_Value);

                cmb_Parameter.SelectionChanged -= new SelectionChangedEventHandler(cmb_Parameter_SelectionChanged);
                // Names are reloaded from the model on every switch to parameter mode and
                // paramName is preselected. The handler is detached so that loading does not count
                // as a user edit.
                cmb_Parameter.SetItemsSource(AppContext.GetModel().Parameters.Names, paramName);
                cmb_Parameter.SelectionChanged += new SelectionChangedEventHandler(cmb_Parameter_SelectionChanged);
            }
        }

        /// <summary>
        /// Static callback required by the dependency property system; it forwards the new value to
        /// the instance.
        /// </summary>
        private static void OnTypifiedNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((TypifiedNumberEditor)d).ApplyTypifiedNumber((TypifiedNumber)e.NewValue);
        }

        public TypifiedNumber BuildTypifiedNumber() {
            // Dereferences typifiedNumber without a check, so a non-null value must have been
            // applied first. It syncs the type from the button before copying the current input.
            typifiedNumber.Type = (TypifiedNumberType)cmb_TypeOfNumber.SelectedIndex;
            UpdateTypifiedNumber();
            return typifiedNumber;
        }

        public void ApplyTypifiedNumber(TypifiedNumber pNumber) {
            typifiedNumber = pNumber;
            if (typifiedNumber != null) {
                if (typifiedNumber.Type == TypifiedNumberType.Value) {
                    decimalNumber = typifiedNumber.DecimalNumberValue;
                }
                else {
                    paramName = typifiedNumber.Value;
                }
                cmb_TypeOfNumber.SelectedIndex = (int)typifiedNumber.Type;
                UpdateUIFromTypifiedNumber();
            }
            else {
                // A null number resets the type index to 0 and hides both editors, leaving only
                // the type button.
                cmb_TypeOfNumber.SelectedIndex = 0;
                WpfUtil.SetVisibility(false, tbx_Value, cmb_Parameter);
            }
        }

        public bool ValidateInput(string value) {
            // Uses the text box when no number is set or in Value mode, and otherwise tries to
            // select the value in the parameter list. A null or empty value is checked as "0" in
            // both branches.
            if (typifiedNumber == null || typifiedNumber.Type == TypifiedNumberType.Value) {
                if (string.IsNullOrEmpty(value))
                    value = "0";
                return tbx_Value.Validate(value, null);
            }
            else {
                if (string.IsNullOrEmpty(value))
                    value = "0";
                return cmb_Parameter.SetItem(value, null);
            }
        }

        public void FocusEditor() {
            // With no number set, both editors are hidden, so there is nothing to focus.
            if (typifiedNumber == null) { return; }

            if (typifiedNumber.Type == TypifiedNumberType.Value) { tbx_Value.Focus(); }
            else { cmb_Parameter.Focus(); }
        }
        
        #region "Properties"
        
        /// <summary>
        /// Forwards to the text box's Minimum, and OptionalDecimal below forwards to its Maximum.
        /// </summary>
        public decimal? DecimalNumber {
            get { return tbx_Value.Minimum; }
            set { tbx_Value.Minimum = value; }
        }

        public decimal? OptionalDecimal {
            get { return tbx_Value.Maximum; }
            set { tbx_Value.Maximum = value; }
        }

        /// <summary>
        /// Forwards to AllowNegativeNumbers; ShowSpinner below forwards to IsRequired.
        /// </summary>
        public bool AllowEmpty {
            get { return tbx_Value.AllowNegativeNumbers; }
            set { tbx_Value.AllowNegativeNumbers = value; }
        }

        public decimal Increment {
            get { return tbx_Value.Increment; }
            set { tbx_Value.Increment = value; }
        }

        public bool ShowSpinner {
            get { return tbx_Value.IsRequired; }
            set { tbx_Value.IsRequired = value; }
        }

        public string Caption {
            get { return cmb_Parameter.Caption; }
            set { cmb_Parameter.Caption = value; }
        }

        /// <summary>
        /// CLR wrapper for the dependency property. Setting a new instance runs ApplyTypifiedNumber
        /// through the change callback.
        /// </summary>
        public TypifiedNumber TypifiedNumber {
            get { return (TypifiedNumber)GetValue(TypifiedNumberProperty); }
            set { SetValue(TypifiedNumberProperty, value); }
        }
        #endregion "Properties"

        #region "Events"

        /// <summary>
        /// Raised after text edits and parameter selections, passing on the original event args.
        /// TypeChanged below is raised only after a type switch on a non-null number.
        /// </summary>
        private EventHandler valueChanged;
        protected void OnValueChanged(EventArgs e) {
            if (valueChanged != null) { valueChanged(this, e); }
        }
        public event EventHandler ValueChanged {
            add { valueChanged += value; }
            remove { valueChanged -= value; }
        }

        private EventHandler typeChanged;
        protected void OnTypeChanged(EventArgs e) {
            if (typeChanged != null) { typeChanged(this, e); }
        }
        public event EventHandler TypeChanged {
            add { typeChanged += value; }
            remove { typeChanged -= value; }
        }

        #endregion "Events"
    }
}
