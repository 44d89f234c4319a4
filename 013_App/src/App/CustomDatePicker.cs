/*
 * A DatePicker that takes its look from application resources, opens its calendar on F4 and can
 * check that a date has been chosen. It holds on to the template's text box and clear button once
 * the template is applied. The methods that change those parts call ApplyTemplate first and skip
 * the change when a part is absent.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App
{
    internal sealed class CustomDatePicker : DatePicker
    {
        // Construction

        public CustomDatePicker()
        {
            this.Style = (Style)this.FindResource(StyleKeys.DatePicker);
            this.CalendarStyle = (Style)this.FindResource(StyleKeys.DatePickerCalendar);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == System.Windows.Input.Key.F4)
            {
                // Runs after the base handling, so F4 opens the drop-down on top of whatever the
                // base class does with the key.
                this.IsDropDownOpen = true;
            }
        }

        public override void OnApplyTemplate()
        {
            // The parts are looked up by template name, and a template that lacks them leaves
            // these fields null.
            this.datePickerTextBox = (DatePickerTextBox)this.GetTemplateChild("PART_TextBox");
            this.clearButton = (Button)this.GetTemplateChild("PART_DateClear");

            base.OnApplyTemplate();
        }

        public void ResetTextBoxStyle()
        {
            this.ApplyTemplate();
            if (this.datePickerTextBox != null)
            {
                this.datePickerTextBox.IsReadOnly = false;
                this.datePickerTextBox.Style = (Style)this.FindResource(StyleKeys.TextBoxWithoutValidationTriggers);
            }
        }

        public bool ValidateSelectedDate(bool validateDate, Action validationFailedAction)
        {
            // When validateDate is false the check always passes. On failure the callback runs,
            // focus moves to this picker and an error is shown.
            if (validateDate && !this.SelectedDate.HasValue)
            {
                validationFailedAction?.Invoke();
                this.Focus();

                MessageDisplay.Error("No date specified. Please select a date.", this);
                return false;
            }
            return true;
        }

        public void SetTextBoxBackground(System.Windows.Media.Brush background)
        {
            this.ApplyTemplate();
            if (this.datePickerTextBox != null)
            {
                this.datePickerTextBox.Background = background;
            }
        }

        // Builder support

        public bool GetReadOnlyMode() => this.readOnlyMode;

        public void SetReadOnlyMode(bool value)
        {
            // In this method, read-only mode hides the clear button and switches the text box
            // background between two resource brushes.
            this.readOnlyMode = value;

            this.ApplyTemplate();
            if (this.clearButton != null)
            {
                WpfUtil.SetVisibility(!value, this.clearButton);
            }
            if (this.datePickerTextBox != null)
            {
                this.datePickerTextBox.Background = value
                    ? (System.Windows.Media.Brush)this.FindResource(StyleKeys.CellTextBoxBrush)
                    : (System.Windows.Media.Brush)this.FindResource(Brushes.QuaternaryBrushKey);
            }
        }

        // Fields and variables

        private DatePickerTextBox datePickerTextBox;

        private Button clearButton;

        private bool readOnlyMode;
    }
}
