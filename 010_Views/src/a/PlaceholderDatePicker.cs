/*
 * Extends the WPF date picker with resource-defined styles, an F4 shortcut that opens the
 * calendar, and a kept reference to the template's text box. Callers can later enable typing
 * through that text box, and ValidateRequired checks for a selected date.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace a
{
    sealed class PlaceholderDatePicker : 
        DatePicker
    {

        DatePickerTextBox textBox;

        public PlaceholderDatePicker()
        {
            Style = (Style)FindResource(sk.ine(752553936));
            CalendarStyle = (Style)FindResource(sk.ine(752553911));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // F4 only opens the drop-down and never closes it.
            if (e.Key == Key.F4)
            {
                IsDropDownOpen = true;
            }
        }

        public override void OnApplyTemplate()
        {
            textBox = (DatePickerTextBox)GetTemplateChild(sk.ine(752553900));
            textBox.IsUndoEnabled = false;
            base.OnApplyTemplate();
        }

        public void EnableTextInput()
        {
            // Forces OnApplyTemplate to run so textBox is assigned even before the control is
            // shown.
            ApplyTemplate();
            textBox.IsReadOnly = false;
            textBox.Style = (Style)FindResource(sk.ine(752553883));
        }

        public bool ValidateRequired(bool isRequired, Action onInvalid)
        {
            // A missing date counts as invalid only when isRequired is true. Then the optional
            // callback runs, focus moves here, and the result is false.
            if (isRequired)
            {
                if (!SelectedDate.HasValue)
                {
                    if (onInvalid != null)
                    {
                        onInvalid();
                    }
                    Focus();
                    gs.eri(sk.ine(752553574), this);
                    return false;
                }
            }
            return true;
        }
    }
}
