/*
 * Lets the user pick a date on a calendar and a time in hour, minute and second boxes. It uses a
 * 12-hour clock with an AM/PM box when the current culture's short time pattern contains an AM/PM
 * designator. LoadValues runs on load, sets useTwelveHourClock and fills the controls from
 * selectedDate. ResetTime and TryApplyValues read that flag, so they depend on loading having
 * happened first. OK writes the result back to selectedDate, and PickDateTime passes it to the
 * caller only when the dialog was accepted.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class DateTimePickerDialog : DialogWindow
	{
		private DateTime? selectedDate;

		/// <summary>
		/// Set in LoadValues and read by ResetTime and TryApplyValues to interpret the hour box.
		/// </summary>
		private bool useTwelveHourClock;

		public DateTimePickerDialog()
		{
			InitializeComponent();
			base.Loaded += this.OnLoaded;
		}

		public DateTime? GetSelectedDate()
		{
			return this.selectedDate;
		}

		public void SetSelectedDate(DateTime? value)
		{
			this.selectedDate = value;
		}

		private void OnLoaded(object sender, EventArgs e)
		{
			try
			{
				this.LoadValues();
			}
			catch (Exception ex)
			{
				// Exceptions in the handlers are reported rather than rethrown, so the dialog
				// stays open.
				this.ReportError(ex, null);
			}
		}

		private void OnClearClick(object sender, RoutedEventArgs e)
		{
			try
			{
				this.ResetTime();
			}
			catch (Exception ex)
			{
				this.ReportError(ex, null);
			}
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// DialogResult is set only when every box validates, so a failed check keeps the
				// dialog open.
				if (this.TryApplyValues())
				{
					base.DialogResult = true;
				}
			}
			catch (Exception ex)
			{
				this.ReportError(ex, null);
			}
		}

		private void OnCalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			// Releases the mouse capture the calendar holds after a click, so the next click
			// reaches other controls directly.
			Mouse.Capture(null);
		}

		private void LoadValues()
		{
			int minTwelveHour = 1;
			int maxTwelveHour = 12;
			int maxTwentyFourHour = 23;
			this.useTwelveHourClock = this.IsTwelveHourClock();
			WpfUtil.SetVisibility(this.useTwelveHourClock, new UIElement[]
			{
				this.amPmBox
			});
			if (this.useTwelveHourClock)
			{
				this.hourBox.Minimum = minTwelveHour;
				this.hourBox.Maximum = maxTwelveHour;
			}
			else
			{
				this.hourBox.Minimum = 0;
				this.hourBox.Maximum = maxTwentyFourHour;
			}
			// When there is no value, today at midnight is used.
			if (!this.GetSelectedDate().HasValue)
			{
				DateTime now = DateTime.Now;
				this.SetSelectedDate(new DateTime(now.Year, now.Month, now.Day));
			}
			this.calendar.SelectedDate = this.GetSelectedDate().Value.Date;
			this.calendar.DisplayDate = this.GetSelectedDate().Value;
			if (this.useTwelveHourClock)
			{
				// Converts 24-hour to 12-hour time: hour 0 shows 12 AM, 12 shows 12 PM, 15 shows 3
				// PM and 9 shows 9 AM. Index 0 of amPmBox is AM and index 1 is PM.
				if (this.GetSelectedDate().Value.Hour == 0)
				{
					this.hourBox.Value = maxTwelveHour;
					this.amPmBox.SelectedIndex = 0;
				}
				else if (this.GetSelectedDate().Value.Hour >= 12)
				{
					this.hourBox.Value = (this.GetSelectedDate().Value.Hour == 12) ? 12 : (this.GetSelectedDate().Value.Hour - 12);
					this.amPmBox.SelectedIndex = 1;
				}
				else
				{
					this.hourBox.Value = this.GetSelectedDate().Value.Hour;
					this.amPmBox.SelectedIndex = 0;
				}
			}
			else
			{
				this.hourBox.Value = this.GetSelectedDate().Value.Hour;
			}
			this.minuteBox.Value = this.GetSelectedDate().Value.Minute;
			this.secondBox.Value = this.GetSelectedDate().Value.Second;
		}

		private void ResetTime()
		{
			// Midnight is shown as 12 AM on a 12-hour clock and as 0 otherwise.
			this.hourBox.Value = (this.useTwelveHourClock ? 12 : 0);
			if (this.useTwelveHourClock)
			{
				this.amPmBox.SelectedIndex = 0;
			}
			this.minuteBox.Value = 0;
			this.secondBox.Value = 0;
		}

		private bool TryApplyValues()
		{
			if (!this.hourBox.Validate("65536001", null))
			{
				return false;
			}
			if (!this.minuteBox.Validate("65536002", null))
			{
				return false;
			}
			if (!this.secondBox.Validate("65536003", null))
			{
				return false;
			}
			int hour = this.hourBox.GetValueAsInt().Value;
			if (this.useTwelveHourClock)
			{
				// Reverses the conversion in LoadValues: 12 AM becomes 0, 3 PM becomes 15 and 12
				// PM stays 12.
				if (this.amPmBox.SelectedIndex == 0)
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
			int minute = this.minuteBox.GetValueAsInt().Value;
			int second = this.secondBox.GetValueAsInt().Value;
			// Built from the calendar's date and the three boxes, so any milliseconds in the
			// original value are not kept.
			this.SetSelectedDate(new DateTime(this.calendar.SelectedDate.Value.Year, this.calendar.SelectedDate.Value.Month, this.calendar.SelectedDate.Value.Day, hour, minute, second));
			return true;
		}

		private bool IsTwelveHourClock()
		{
			// A short time pattern holding the AM/PM designator "tt" (before or after the hour) is
			// taken to mean a 12-hour clock.
			return DateTimeFormatInfo.CurrentInfo.ShortTimePattern.Contains("tt");
		}

		public static bool PickDateTime(ref DateTime? value, Window owner)
		{
			DateTimePickerDialog dialog = new DateTimePickerDialog();
			dialog.SetSelectedDate(value);
			dialog.Owner = owner;
			// The caller's value is replaced only on OK and is left untouched otherwise.
			bool result = dialog.ShowDialog().Value;
			if (result)
			{
				value = dialog.GetSelectedDate();
			}
			return result;
		}
	}
}
