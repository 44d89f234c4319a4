/*
 * Modal date-and-time picker: the caller's value goes in through SetSelectedDateTime, WindowLoaded
 * splits it into a calendar date plus hour, minute and second boxes, and OK rebuilds a DateTime
 * from those controls and stores it back for the caller. When the culture uses an AM/PM
 * designator, the hour box runs 1 to 12 with a separate AM/PM selector; otherwise it runs 0 to 23.
 * EditDateTime wraps the whole round trip, and each event handler passes exceptions to ReportError
 * instead of letting them escape.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for DateTimeDialog.xaml
    /// </summary>
    internal sealed partial class DateTimeDialog : DialogWindowBase
    {
        /// <summary>
        /// Null until a caller sets it; WindowLoaded replaces null with today at midnight, and
        /// OkButtonClick overwrites it with the edited value.
        /// </summary>
        private DateTime? _dateTime = null;
        /// <summary>
        /// Decided once in WindowLoaded and then read by reset and OK, so both must run after
        /// loading to convert hours consistently.
        /// </summary>
        private bool _supportsCulturalAmPmTimeDesignator = false;

        public DateTimeDialog() : base()
        {
            this.InitializeComponent();
        }

        public DateTime? GetSelectedDateTime()
        {
            return _dateTime;
        }

        public void SetSelectedDateTime(DateTime? dateTime)
        {
            _dateTime = dateTime;
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowLoaded();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetButtonClick();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When validation fails nothing is set, so the dialog stays open for correction;
                // setting DialogResult to true closes the modal window and makes ShowDialog return
                // true.
                if (OkButtonClick())
                {
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void calendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //Note: Do not remove. For some reason, this workaround is needed
            //to get the calendar date to be correctly selected after closing this dialog
            Mouse.Capture(null);
        }

        private void WindowLoaded()
        {
            int ampmBeginHour = 1;
            int ampmEndHour = 12;
            int nonAmpmEndHour = 23;

            _supportsCulturalAmPmTimeDesignator = Morph.CSContracts.Util.HelperUtil.IsAmPmTimeDesignatorInUse();
            WpfUtil.SetVisibility(_supportsCulturalAmPmTimeDesignator, this.AmPmSelector);
            // Twelve-hour mode allows 1 to 12 because midnight and noon both display as 12.
            if (_supportsCulturalAmPmTimeDesignator)
            {
                this.HourBox.Minimum = ampmBeginHour;
                this.HourBox.Maximum = ampmEndHour;
            }
            else
            {
                this.HourBox.Minimum = 0;
                this.HourBox.Maximum = nonAmpmEndHour;
            }
            if (GetSelectedDateTime() == null)
            {
                //Intentionally initialize to today's date and 0hrs:0min:0sec
                DateTime now = DateTime.Now;
                SetSelectedDateTime(new DateTime(now.Year, now.Month, now.Day));
            }

            Calendar.SelectedDate = GetSelectedDateTime().Value.Date;
            // DisplayDate brings the calendar to the month of the selected date.
            Calendar.DisplayDate = GetSelectedDateTime().Value;
            if (_supportsCulturalAmPmTimeDesignator)
            {
                //Exceptional Scenario - When hour = 0 (Midnight) we need to force AM instead of calendar which will set PM so that 00 formats to 12 in the UI
                if (GetSelectedDateTime().Value.Hour == 0)
                {
                    HourBox.Value = ampmEndHour;
                    AmPmSelector.SelectedIndex = 0;
                }
                else if (GetSelectedDateTime().Value.Hour > ampmEndHour)
                {
                    // Afternoon hours shift down by 12 and select PM, e.g. 15:30 shows as 3 with
                    // index 1.
                    decimal hourValue = GetSelectedDateTime().Value.Hour - ampmEndHour;
                    HourBox.Value = hourValue;
                    AmPmSelector.SelectedIndex = 1;
                }
                else
                {
                    HourBox.Value = GetSelectedDateTime().Value.Hour;
                    // Hours 1 to 11 are AM; hour 12 is noon, so it stays 12 but selects PM.
                    AmPmSelector.SelectedIndex = GetSelectedDateTime().Value.Hour == ampmEndHour ? 1 : 0;
                }
            }
            else
            {
                HourBox.Value = GetSelectedDateTime().Value.Hour;

            }
            MinuteBox.Value = GetSelectedDateTime().Value.Minute;
            SecondBox.Value = GetSelectedDateTime().Value.Second;
        }

        private void ResetButtonClick()
        {
            // 12 AM in twelve-hour mode is the same midnight as 0 in 24-hour mode.
            this.HourBox.Value = _supportsCulturalAmPmTimeDesignator ? 12 : 0;
            if (_supportsCulturalAmPmTimeDesignator)
            {
                this.AmPmSelector.SelectedIndex = 0;
            }
            this.MinuteBox.Value = 0;
            this.SecondBox.Value = 0;
        }

        private bool OkButtonClick()
        {
            // The && chain stops at the first box that fails, so later boxes are not validated
            // once one fails.
            bool validTimeValues = 
                HourBox.Validate("Hour", null)
                && MinuteBox.Validate("Minute", null)
                && SecondBox.Validate("Second", null);

            if (!validTimeValues)
            {
                return false;
            }
            // Converts back to 24-hour time: 12 AM becomes 0 and PM hours 1 to 11 gain 12 (3 PM
            // becomes 15), while 12 PM and AM hours 1 to 11 are unchanged.
            int hour = HourBox.GetValueAsInt().Value;
            if (_supportsCulturalAmPmTimeDesignator)
            {
                if (AmPmSelector.SelectedIndex == 0)
                {
                    //AM
                    if (hour == 12)
                    {
                        hour = 0;
                    }
                }
                else //PM
                {
                    if (hour < 12)
                    {
                        hour += 12;
                    }
                }
            }

            int minute = MinuteBox.GetValueAsInt().Value;
            int second = SecondBox.GetValueAsInt().Value;
            // The date comes only from the calendar and the time only from the boxes; the cast
            // requires a selected date, which WindowLoaded sets.
            DateTime dateTime = new DateTime(((DateTime)Calendar.SelectedDate).Year, ((DateTime)Calendar.SelectedDate).Month,
                ((DateTime)Calendar.SelectedDate).Day, hour, minute, second);
            SetSelectedDateTime(dateTime);
            return true;
        }

        /// <summary>
        /// Shows the modal dialog and returns true if the user confirmed it.
        /// </summary>
        public static bool EditDateTime(ref DateTime? dateTime, Window owner)
        {
            DateTimeDialog dialog = new();
            dialog.SetSelectedDateTime(dateTime);
            dialog.Owner = owner;
            // The ref argument is replaced only on a true result, so a cancelled dialog leaves the
            // caller's value as it was.
            bool dialogResult = (bool)dialog.ShowDialog();
            if (dialogResult)
            {
                dateTime = dialog.GetSelectedDateTime();
            }
            return dialogResult;
        }
    }
}
