using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Views
{
    /// <summary>
    /// The DateTimePickerControl interacts with the user for date-time information.
    /// </summary>
    sealed internal partial class DateTimePickerControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// Constructs a new instance of the DateTimePickerControl.
        /// </summary>
        public DateTimePickerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the selected date, including time info
        /// </summary>
        public System.DateTime? GetSelectedDateTime()
        {
            // A null date means no value at all, whatever the time picker holds, so the time is
            // never returned on its own.
            if (this.DatePicker.SelectedDate == null)
                return null;
            // Seconds are always zero, because the picker has no seconds, so a value read back can
            // differ from one that was set with seconds.
            return new System.DateTime
                (this.DatePicker.SelectedDate.Value.Year,
                 this.DatePicker.SelectedDate.Value.Month,
                 this.DatePicker.SelectedDate.Value.Day,
                 this.TimePicker.GetHour24(),
                 this.TimePicker.GetMinute(),
                 0);
        }

        /// <summary>
        /// Sets the selected date, including time info
        /// </summary>
        /// <param name="selectedDateAndTime">
        /// The date to set.
        /// </param>
        public void SetSelectedDateTime(System.DateTime? selectedDateAndTime)
        {
            // Do nothing if there's nothing to change
            if (selectedDateAndTime == this.GetSelectedDateTime())
                return;

            // Set the new date and time
            if (selectedDateAndTime != null)
            {
                // Only the date part is handed to the date picker; the hour and minute go to the
                // time picker separately.
                this.DatePicker.SelectedDate = selectedDateAndTime.Value.Date;
                this.TimePicker.SetHour24(selectedDateAndTime.Value.Hour);
                this.TimePicker.SetMinute(selectedDateAndTime.Value.Minute);
            }

            // Clear both date and time if input is null
            else
            {
                // A cleared value resets the time to midnight, so a later date selection starts
                // from 00:00 and not from the old time.
                this.DatePicker.SelectedDate = null;
                this.TimePicker.SetHour24(0);
                this.TimePicker.SetMinute(0);
            }
        }
    }
}
