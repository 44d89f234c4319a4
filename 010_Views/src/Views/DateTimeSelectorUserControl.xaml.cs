/*
 * Combines a date picker and a separate time input into one nullable date-time value. Reading
 * takes the day from the picker and two values from the time input as hour and minute, with
 * seconds fixed at zero; writing splits a value back into the two controls.
 */
using System;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class DateTimePicker : UserControl
    {
        public DateTimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when no date is chosen. Otherwise it builds a new value from the picker's
        /// year, month and day plus the time input's hour and minute, so seconds are always 0.
        /// </summary>
        public DateTime? GetSelectedDateTime()
        {
            DateTime? dateTime = datePicker.SelectedDate;
            if (!dateTime.HasValue)
            {
                dateTime = null;
                return dateTime;
            }
            dateTime = datePicker.SelectedDate;
            int year = dateTime.Value.Year;
            dateTime = datePicker.SelectedDate;
            int month = dateTime.Value.Month;
            dateTime = datePicker.SelectedDate;
            return new DateTime(year, month, dateTime.Value.Day, timeInput.aafn(), timeInput.aafp(), 0);
        }

        public void SetSelectedDateTime(DateTime? value)
        {
            DateTime? dateTime = value;
            DateTime? dateTime2 = GetSelectedDateTime();
            // Returns early when the new value equals the current one, including when both are
            // null, so the controls are not rewritten with an unchanged value.
            if (dateTime.HasValue == dateTime2.HasValue ? ((!dateTime.HasValue) || dateTime.GetValueOrDefault() == dateTime2.GetValueOrDefault()) : false)
            {
                return;
            }
            if (value.HasValue)
            {
                // Only the date part goes to the picker; hour and minute go to the time input
                // separately.
                datePicker.SelectedDate = value.Value.Date;
                timeInput.aafo(value.Value.Hour);
                timeInput.aafq(value.Value.Minute);
            }
            else
            {
                // Clearing the date also resets both time parts to zero.
                datePicker.SelectedDate = null;
                timeInput.aafo(0);
                timeInput.aafq(0);
            }
        }
    }
}
