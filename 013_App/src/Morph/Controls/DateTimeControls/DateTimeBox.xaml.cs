/*
 * Combines a date picker and a time box into one nullable DateTime with minute precision. Reading
 * rebuilds the value from both controls, and writing splits it back into them.
 */
using System;
using System.Windows.Controls;

namespace Morph.Controls.DateTimeControls
{
    /// <summary>
    /// Interaction logic for DateTimeBox.xaml
    /// </summary>
    internal partial class DateTimeBox : UserControl
    {
        public DateTimeBox()
        {
            InitializeComponent();
        }

        public DateTime? SelectedDateTime
        {
            get
            {
                // Seconds are always zero, so a value set at 14:35:20 reads back as 14:35:00. With
                // no selected date, the result is null whatever the time shows.
                return ctlDate.SelectedDate.HasValue ? new DateTime(ctlDate.SelectedDate.Value.Year, ctlDate.SelectedDate.Value.Month, ctlDate.SelectedDate.Value.Day, ctlTime.Hour, ctlTime.Minute, 0) : null;
            }
            set
            {
                if(value == SelectedDateTime)
                {
                    return;
                }

                if(value.HasValue)
                {
                    ctlDate.SelectedDate = value.Value.Date;
                    ctlTime.Hour = value.Value.Hour;
                    ctlTime.Minute = value.Value.Minute;
                }
                else
                {
                    // Clearing resets the time to 00:00 along with the date.
                    ctlDate.SelectedDate = null;
                    ctlTime.Hour = 0;
                    ctlTime.Minute = 0;
                }
            }
        }
    }
}
