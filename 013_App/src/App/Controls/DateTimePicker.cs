using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls;

#region DateTimePicker
internal sealed partial class DateTimePicker : UserControl
{
	public DateTimePicker()
	{
		this.InitializeComponent();
	}

	public DateTime? GetSelectedDateTime()
	{
		DateTime? date = this.datePicker.SelectedDate;
		if (date == null)
		{
			return null;
		}
		// Seconds and fractions are dropped, so 10:30:45 reads back as 10:30:00.
		return new DateTime(date.Value.Year, date.Value.Month, date.Value.Day, this.timePicker.GetHour(), this.timePicker.GetMinute(), 0, 0);
	}

	public void SetSelectedDateTime(DateTime? date)
	{
		// Comparison is made at minute precision against the current value, so resetting an equal
		// value does not touch the pickers.
		if (date == this.GetSelectedDateTime())
		{
			return;
		}
		if (date != null)
		{
			this.datePicker.SelectedDate = new DateTime?(date.Value.Date);
			this.timePicker.SetHour(date.Value.Hour);
			this.timePicker.SetMinute(date.Value.Minute);
			return;
		}
		// A null date also resets the time to 00:00.
		this.datePicker.SelectedDate = null;
		this.timePicker.SetHour(0);
		this.timePicker.SetMinute(0);
	}
}
#endregion
