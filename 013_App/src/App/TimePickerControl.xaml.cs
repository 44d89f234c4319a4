/*
 * Lets the user pick a time of day from hour and minute boxes, plus an AM/PM box when that
 * designator is in use. It converts between the shown values and 24-hour numbers.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App
{

	internal sealed partial class TimePickerControl : UserControl
	{
		private bool useAmPm;


		
		public TimePickerControl()
		{
			InitializeComponent();

			useAmPm = HelperUtil.IsAmPmTimeDesignatorInUse();


			// Hours are offered as 1 to 12 with the AM/PM box, or 0 to 23 without it; minutes are
			// two-digit strings in steps of five.
			HourBox.ItemsSource = (useAmPm == true) ? CollectionUtil.IntList(1, 12, 1) : CollectionUtil.IntList(0, 23, 1);

			MinuteBox.ItemsSource = from minute in CollectionUtil.IntList(0, 55, 5)
								  select minute.ToString("00");

			
			HourBox.SelectedIndex = 0;
			MinuteBox.SelectedIndex = 0;
			AmPmBox.SelectedIndex = 0;

			WpfUtil.SetVisibility(useAmPm, AmPmBox);
		}


		public int GetHour()
		{
			int hour = (int)HourBox.SelectedItem;

			// Converts the 12-hour display to 24-hour time: 12 AM becomes 0, 3 PM becomes 15 and
			// 12 PM stays 12.
			if (useAmPm == true)
			{
				if (AmPmBox.SelectedIndex == 0)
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
						hour = hour + 12;
					}
				}

				return hour;
			}
			else
			{
				return (int)HourBox.SelectedItem;
			}
		}

		
		public void SetHour(int hour)
		{
			if (useAmPm == true)
			{
				if (hour == 0)
				{
					HourBox.SelectedItem = 12;
					AmPmBox.SelectedIndex = 0;
				}
				else if (hour >= 12)
				{
					// Inverse of GetHour: 0 shows as 12 AM, 12 as 12 PM and 15 as 3 PM.
					HourBox.SelectedItem = (hour == 12) ? 12 : hour - 12;
					AmPmBox.SelectedIndex = 1;
				}
				else
				{
					HourBox.SelectedItem = hour;
					AmPmBox.SelectedIndex = 0;
				}
			}
			else
			{
				HourBox.SelectedItem = hour;
			}
		}

		
		public int GetMinute()
		{
			// Minute items are strings such as "05", so the selection is converted back to an
			// integer.
			return Convert.ToInt32(MinuteBox.SelectedItem);
		}
		
		public void SetMinute(int minute)
		{
			// Formats with two digits to match the minute list, e.g. 5 becomes "05".
			MinuteBox.SelectedItem = minute.ToString("00");
		}
	}
}
