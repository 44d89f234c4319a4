/*
 * A modal dialog that picks a date on a calendar and a time from hour, minute and second boxes.
 * When the current culture's short time pattern ends with a resource suffix, it shows hours in
 * 12-hour form with an AM/PM selector. selectedDateTime is both input and output: PromptForTime
 * sets it, LoadValues reads it when the window loads, and ApplyValues rebuilds it from the
 * controls on OK. use12HourClock is decided in LoadValues and then read by ResetTime and
 * ApplyValues. Each event handler catches exceptions and passes them to ReportError.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class TimePickerDialog : DialogWindow
    {
        private DateTime? selectedDateTime;
        /// <summary>
        /// Set in LoadValues, so it is meaningful only after Loaded has fired.
        /// </summary>
        private bool use12HourClock;

        public TimePickerDialog()
        {
            InitializeComponent();
            Loaded += Window_Loaded;
        }

        public DateTime? GetSelectedDateTime()
        {
            return selectedDateTime;
        }

        public void SetSelectedDateTime(DateTime? value)
        {
            selectedDateTime = value;
        }

        private void Window_Loaded(object sender, EventArgs e)
        {
            try
            {
                LoadValues();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetTime();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ApplyValues())
                {
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private void DateCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Releases any mouse capture left after a calendar selection, so the next click
            // reaches the control under the pointer.
            Mouse.Capture(null);
        }

        private void LoadValues()
        {
            int minHour12 = 1;
            int maxHour12 = 12;
            int maxHour24 = 23;

            use12HourClock = Uses12HourClock();
            WpfUtil.SetVisibility(use12HourClock, new UIElement[] { AmPmBox });
            if (use12HourClock)
            {
                HourBox.Minimum = minHour12;
                HourBox.Maximum = maxHour12;
            }
            else
            {
                // In 24-hour mode the hour range is 0 to 23.
                HourBox.Minimum = 0m;
                HourBox.Maximum = maxHour24;
            }

            // With no input value, the dialog starts at today's date at midnight.
            if (!GetSelectedDateTime().HasValue)
            {
                DateTime now = DateTime.Now;
                SetSelectedDateTime(new DateTime(now.Year, now.Month, now.Day));
            }

            DateTime value = GetSelectedDateTime().Value;
            DateCalendar.SelectedDate = value.Date;
            // DisplayDate scrolls the calendar to the month of the value.
            DateCalendar.DisplayDate = value;

            if (use12HourClock)
            {
                // Mapping from 24-hour to 12-hour: 0 becomes 12 AM, 1 to 11 stay AM, 12 becomes 12
                // PM, and 13 to 23 drop by 12 as PM. Example: 15:40 shows 3 with PM (index 1).
                if (value.Hour == 0)
                {
                    HourBox.Value = maxHour12;
                    AmPmBox.SelectedIndex = 0;
                }
                else if (value.Hour > 12)
                {
                    HourBox.Value = value.Hour - 12;
                    AmPmBox.SelectedIndex = 1;
                }
                else if (value.Hour == 12)
                {
                    HourBox.Value = maxHour12;
                    AmPmBox.SelectedIndex = 1;
                }
                else
                {
                    HourBox.Value = value.Hour;
                    AmPmBox.SelectedIndex = 0;
                }
            }
            else
            {
                HourBox.Value = value.Hour;
            }

            MinuteBox.Value = value.Minute;
            SecondBox.Value = value.Second;
        }

        private void ResetTime()
        {
            // Reset means midnight: 12 AM in 12-hour mode, or 0 in 24-hour mode.
            HourBox.Value = use12HourClock ? 12 : 0;
            if (use12HourClock)
            {
                AmPmBox.SelectedIndex = 0;
            }
            MinuteBox.Value = 0m;
            SecondBox.Value = 0m;
        }

        private bool ApplyValues()
        {
            // Each box is validated under its own field-name resource, and the first failure keeps
            // the dialog open.
            if (!HourBox.Validate(ResourceStrings.ade(-272426974), null, null))
            {
                return false;
            }
            if (!MinuteBox.Validate(ResourceStrings.ade(-272426795), null, null))
            {
                return false;
            }
            if (!SecondBox.Validate(ResourceStrings.ade(-272426803), null, null))
            {
                return false;
            }

            // Reverse mapping: 12 AM becomes 0, 1 to 11 PM gain 12, and 12 PM stays 12. Example: 3
            // PM gives 15.
            int hour = HourBox.ToIntOrNull().Value;
            if (use12HourClock)
            {
                if (AmPmBox.SelectedIndex == 0)
                {
                    if (hour == 12)
                    {
                        hour = 0;
                    }
                }
                else if (hour < 12)
                {
                    hour += 12;
                }
            }

            int minute = MinuteBox.ToIntOrNull().Value;
            int second = SecondBox.ToIntOrNull().Value;
            DateTime date = DateCalendar.SelectedDate.Value;
            // The date part comes from the calendar and the time from the boxes, so the result has
            // no fractional seconds.
            SetSelectedDateTime(new DateTime(date.Year, date.Month, date.Day, hour, minute, second));
            return true;
        }

        private bool Uses12HourClock()
        {
            // The choice follows the current culture's ShortTimePattern, read when the window
            // loads.
            return DateTimeFormatInfo.CurrentInfo.ShortTimePattern.EndsWith(ResourceStrings.ade(-272426779));
        }

        public static bool PromptForTime(ref DateTime? value, Window owner)
        {
            TimePickerDialog dialog = new TimePickerDialog();
            dialog.SetSelectedDateTime(value);
            dialog.Owner = owner;
            bool result = dialog.ShowDialog().Value;
            // On cancel, value keeps its original contents.
            if (result)
            {
                value = dialog.GetSelectedDateTime();
            }
            return result;
        }
    }
}
