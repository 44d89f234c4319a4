/*
 * Date picker with a themed style and calendar style that opens its calendar on F4. It can lock
 * its text by hiding the drop-down button and swapping the text box background, and it reports a
 * missing date through an error dialog. Template parts are cached in OnApplyTemplate, and the
 * setters call ApplyTemplate first so they work before the control is shown.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Controls
{
    internal sealed class ThemedDatePicker : DatePicker
    {
        private DatePickerTextBox textBox;
        private Button dropDownButton;
        private bool textLocked;

        public ThemedDatePicker()
        {
            this.Style = (Style)this.FindResource((object)ResourceStrings.aau(-1182744392));
            this.CalendarStyle = (Style)this.FindResource((object)ResourceStrings.aau(-1182744427));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Base handling runs first; F4 then only opens the drop-down and never closes it.
            if (e.Key != Key.F4)
                return;
            this.IsDropDownOpen = true;
        }

        public override void OnApplyTemplate()
        {
            this.textBox = (DatePickerTextBox)this.GetTemplateChild(ResourceStrings.aau(-1182744340));
            this.dropDownButton = (Button)this.GetTemplateChild(ResourceStrings.aau(-1182744383));
            base.OnApplyTemplate();
        }

        public void ReapplyTemplateStyle()
        {
            this.ApplyTemplate();
            if (this.textBox == null)
                return;
            // The text box is made editable again before the resource style is applied.
            this.textBox.IsReadOnly = false;
            this.textBox.Style = (Style)this.FindResource((object)ResourceStrings.aau(-1182744365));
        }

        public bool ValidateDate(bool validate, Action focus)
        {
            // Without validate an empty date passes; otherwise the caller's focus action runs
            // before the picker takes focus and the error is shown.
            if (validate && !this.SelectedDate.HasValue)
            {
                if (focus != null)
                    focus();
                this.Focus();
                MessageDialogs.ShowError(ResourceStrings.aau(-1182740684), this);
                return false;
            }
            return true;
        }

        public void SetTextBoxBackground(Brush value)
        {
            this.ApplyTemplate();
            if (this.textBox == null)
                return;
            this.textBox.Background = value;
        }

        public bool IsTextLocked() => this.textLocked;

        public void SetTextLocked(bool value)
        {
            this.textLocked = value;
            this.ApplyTemplate();
            if (this.dropDownButton != null)
                WpfUtil.SetVisibility(!value, this.dropDownButton);
            if (this.textBox == null)
                return;
            // Locking only hides the button and switches between two background brushes; the text
            // box's IsReadOnly is not changed here.
            this.textBox.Background = value ? (Brush)this.FindResource((object)ResourceStrings.aau(-1182740720)) : (Brush)this.FindResource((object)ResourceStrings.aau(-1182742828));
        }
    }
}
