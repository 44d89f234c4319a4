/*
 * Combines a date picker and a separate hour/minute control into one nullable DateTime, reading
 * and writing both through the same two controls, with seconds held at zero.
 */
using System;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Interaction logic for DateTimeSelector.xaml
    /// </summary>
    internal sealed partial class DateTimeSelector : UserControl
    {
        #region Constructors
        public DateTimeSelector()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Methods
        public DateTime? GetSelectedDateTime()
        {
            // When no date is picked, the result is null whatever the time box shows. Otherwise
            // only the day comes from the picker: 5 March with hour 14 and minute 30 gives 5 March
            // 14:30:00.
            return !DateBox.SelectedDate.HasValue
                ? (DateTime?) null
                : new DateTime(
                    DateBox.SelectedDate.Value.Year,
                    DateBox.SelectedDate.Value.Month,
                    DateBox.SelectedDate.Value.Day,
                    TimeBox.GetHour(),
                    TimeBox.GetMinute(),
                    0);
        }

        public void SetSelectedDateTime(DateTime? value)
        {
            // nothing to do when the value is unchanged
            if (value == GetSelectedDateTime())
            {
                return;
            }
            if (value.HasValue)
            {
                // Date strips the time part, so the picker holds just the day, and any seconds in
                // value are lost.
                DateBox.SelectedDate = value.Value.Date;
                TimeBox.SetHour(value.Value.Hour);
                TimeBox.SetMinute(value.Value.Minute);
            }
            else
            {
                // Clearing resets the time to 00:00 as well as the date.
                DateBox.SelectedDate = null;
                TimeBox.SetHour(0);
                TimeBox.SetMinute(0);
            }
        }
        #endregion
    }
}
