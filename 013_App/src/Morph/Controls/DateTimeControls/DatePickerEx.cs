/*
 * Extends the WPF DatePicker with custom styles, an F4 shortcut that opens the calendar, an opt-in
 * editable text box and a required-date check. OnApplyTemplate captures the template text box, and
 * MakeEditable then changes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Morph.Controls.DateTimeControls
{
    internal class DatePickerEx : DatePicker
    {
        private DatePickerTextBox _textBox;

        public DatePickerEx()
        {
            // FindResource throws if a style key cannot be resolved, so construction fails without
            // both styles.
            Style = (Style)FindResource("MorphDatePickerStyle");

            CalendarStyle = (Style)FindResource("MorphCalendarStyle");
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.F4)
            {
                IsDropDownOpen = true;
            }
        }

        public override void OnApplyTemplate()
        {
            _textBox = (DatePickerTextBox)GetTemplateChild("PART_TextBox");
            _textBox.IsUndoEnabled = false;
            base.OnApplyTemplate();
        }

        public void MakeEditable()
        {
            // ApplyTemplate makes sure OnApplyTemplate has run and set _textBox before it is used
            // below.
            ApplyTemplate();
            _textBox.IsReadOnly = false;
            _textBox.Style = (Style)FindResource("DatePickerTextBoxNoWatermark");
        }

        public bool Validate(bool required = true, Action beforeMessageCallback = null)
        {
            if(required)
            {
                // When a date is required but unset, the callback runs first, then the picker
                // takes focus and the error is shown, and the method returns false.
                if(!SelectedDate.HasValue)
                {
                    if(beforeMessageCallback != null)
                    {
                        beforeMessageCallback.Invoke();
                    }

                    this.Focus();

                    MessageBoxHelper.ErrorMessageBox("Please select a date.");

                    return false;
                }
            }

            return true;
        }
    }
}
