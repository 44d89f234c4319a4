/*
 * Shows a modal calendar for picking one day and hands the chosen date back to the caller with the
 * time of day removed. PromptForDate seeds the dialog, and the Loaded handler copies the seed (or
 * today) into the calendar. Either OK or a double-click on a day copies the calendar's selection
 * back and closes the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable disable
namespace App.Views
{
  internal sealed partial class DatePickerDialog2 : DialogWindowBase
  {
    private DateTime? selectedDate;

    public DatePickerDialog2()
    {
      this.InitializeComponent();
      this.Loaded += new RoutedEventHandler(this.OnLoaded);
      this.CalendarControl.CalendarDayButtonStyle = new Style(typeof (System.Windows.Controls.Primitives.CalendarDayButton));
      this.CalendarControl.CalendarDayButtonStyle.BasedOn = (Style) this.FindResource((object) StringResources.Get(1620416411));
      // Every day button gets a double-click handler through the style, so a double-click on a day
      // accepts it just as OK does.
      this.CalendarControl.CalendarDayButtonStyle.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(this.OnDayButtonDoubleClick)));
    }

    public DateTime? GetSelectedDate()
    {
      return this.selectedDate;
    }

    public void SetSelectedDate(DateTime? selectedDate)
    {
      this.selectedDate = selectedDate;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        this.InitializeSelection();
      }
      catch (Exception ex)
      {
        this.OnError(ex, null);
      }
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
      if (!this.TryAcceptSelection())
        return;
      this.DialogResult = new bool?(true);
    }

    private void OnDayButtonDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (!this.TryAcceptSelection())
        return;
      this.DialogResult = new bool?(true);
    }

    private void OnCalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
    {
      // Releases the mouse capture the calendar keeps after a click on a day, so the next click
      // reaches other controls such as OK at once.
      Mouse.Capture(null);
    }

    private void InitializeSelection()
    {
      if (!this.GetSelectedDate().HasValue)
      {
        DateTime now = DateTime.Now;
        // With no seed, today at midnight is used; for example, 14:30 on a day becomes 00:00 of
        // that same day.
        this.SetSelectedDate(new DateTime?(new DateTime(now.Year, now.Month, now.Day)));
      }
      this.CalendarControl.SelectedDate = new DateTime?(this.GetSelectedDate().Value.Date);
      this.CalendarControl.DisplayDate = this.GetSelectedDate().Value;
    }

    private bool TryAcceptSelection()
    {
      try
      {
        // If the calendar has no selection, Value throws, the error is reported, and returning
        // false keeps the dialog open.
        this.SetSelectedDate(new DateTime?(new DateTime(this.CalendarControl.SelectedDate.Value.Year, this.CalendarControl.SelectedDate.Value.Month, this.CalendarControl.SelectedDate.Value.Day)));
        return true;
      }
      catch (Exception ex)
      {
        this.OnError(ex, null);
        return false;
      }
    }

    public static bool PromptForDate(ref DateTime? e, Window s)
    {
      DatePickerDialog2 dialog = new DatePickerDialog2();
      dialog.SetSelectedDate(e);
      dialog.Owner = s;
      bool? nullable = dialog.ShowDialog();
      if (nullable.Value)
        e = dialog.GetSelectedDate();
      return nullable.Value;
    }
  }
}
