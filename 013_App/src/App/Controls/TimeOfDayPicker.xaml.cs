/*
 * Lets the user choose an hour and a minute, switching between a 24-hour display and a 12-hour
 * display with an AM/PM selector according to the current culture. The constructor fills the
 * selectors and fixes the mode in useAmPm. The hour and minute accessors convert between the 0 to
 * 23 hour used by callers and the displayed selection. Minute items are strings, so GetMinute
 * parses them back to numbers.
 */
using System.Linq;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for TimeOfDayPicker.xaml
    /// </summary>
    internal sealed partial class TimeOfDayPicker : System.Windows.Controls.UserControl
    {
        public TimeOfDayPicker()
        {
            InitializeComponent();

            this.useAmPm = Morph.CSContracts.Util.HelperUtil.IsAmPmTimeDesignatorInUse();
            // In 12-hour mode the hour list runs from 1 to 12, and otherwise from 0 to 23.
            HourSelector.ItemsSource = this.useAmPm ? Morph.CSContracts.Util.CollectionUtil.IntList(1, 12, 1) : Morph.CSContracts.Util.CollectionUtil.IntList(0, 23, 1);
            // Minute items are formatted with "00", so they are strings, not integers.
            MinuteSelector.ItemsSource = Morph.CSContracts.Util.CollectionUtil.IntList(0, 55, 5).Select(minute => minute.ToString("00"));

            // Starting every selector at index 0 ensures each getter has a selected item to read
            // before any setter runs.
            HourSelector.SelectedIndex = 0;
            MinuteSelector.SelectedIndex = 0;
            AmPmSelector.SelectedIndex = 0;

            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(useAmPm, AmPmSelector);
        }

        public int GetHour()
        {
            int hour = (int)(HourSelector.SelectedItem);

            // Converts the 12-hour selection to 24-hour form. For example, 12 AM gives 0, 3 PM
            // gives 15, and 12 PM stays 12.
            if (this.useAmPm)
            {
                if (AmPmSelector.SelectedIndex == 0)
                {
                    if (hour == 12)
                    {
                        hour = 0;
                    }
                }
                else
                {
                    if (hour < 12)
                    {
                        hour += 12;
                    }
                }

                return hour;
            }

            return (int)(HourSelector.SelectedItem);
        }

        /// <summary>
        /// Takes a 24-hour value and maps it to the displayed form when in 12-hour mode.
        /// </summary>
        public void SetHour(int hour)
        {
            if (this.useAmPm)
            {
                // Midnight is shown as 12 AM.
                if (hour == 0)
                {
                    HourSelector.SelectedItem = 12;
                    AmPmSelector.SelectedIndex = 0;
                }
                else if (hour >= 12)
                {
                    // Noon stays 12 PM. Later hours subtract 12, so 15 becomes 3 PM.
                    HourSelector.SelectedItem = hour == 12 ? 12 : hour - 12;
                    AmPmSelector.SelectedIndex = 1;
                }
                else
                {
                    HourSelector.SelectedItem = hour;
                    AmPmSelector.SelectedIndex = 0;
                }
            }
            else
            {
                HourSelector.SelectedItem = hour;
            }
        }

        public int GetMinute()
        {
            // Parses the selected minute string back into a number, so "05" becomes 5.
            return System.Convert.ToInt32(MinuteSelector.SelectedItem);
        }

        public void SetMinute(int minute)
        {
            // The selected item is a string, so the selection takes effect only when the formatted
            // value equals one of the listed minute strings.
            MinuteSelector.SelectedItem = minute.ToString(ResourceStrings.GetString(-1182740562));
        }

        /// <summary>
        /// Set once in the constructor. It decides both the hour range and whether the AM/PM
        /// selector is visible and used.
        /// </summary>
        bool useAmPm;
    }
}
