using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Views;

namespace Morph.Controls
{
    // Dialog used to allow the user to select a date.
    //
    internal partial class DateDialog : DialogWindowBase
    {
        public DateDialog()
        {
            InitializeComponent();
            UseLayoutRounding = false;
            // Day buttons reuse the grid cell style so days look like grid cells; FindResource
            // throws if that resource cannot be found.
            ctlCalendar.CalendarDayButtonStyle = new Style(typeof(CalendarDayButton))
            {
                BasedOn = (Style)FindResource("StyleDataGridCell"),
            };
            // The double-click handler is attached through the day button style, so only day
            // buttons accept on double-click.
            ctlCalendar.CalendarDayButtonStyle.Setters.Add(
                new EventSetter(Control.MouseDoubleClickEvent,
                    new MouseButtonEventHandler(HandleDayDoubleClick)));
        }

        // -- Properties --

        public DateTime? SelectedDate { get; set; }

        // -- Handles the Loaded event of the window control --
        //
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ShowData();
            }
            catch (Exception exc)
            {
                DialogWindowBase.ReportError(exc, null);
            }
        }

        // -- Handles the Click event of the btnOK control --
        //
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Accept())
            {
                this.DialogResult = true;
            }
        }

        // MouseCapture is sometimes causing a problem with the double click
        // event since the mouse isn't replased after the first click event.
        private void ctlCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Releasing capture after each selection lets the next click reach the day button, so
            // the double-click is not lost.
            Mouse.Capture(null);
        }

        // This event is only raised for days, not the header buttons
        // (e.g. titles, next button, previous button).
        private void HandleDayDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Accept())
            {
                this.DialogResult = true;
            }
        }

        // Displays all the data.
        //
        private void ShowData()
        {
            // With no date supplied, today at midnight is shown, so the time part is always zero.
            if (SelectedDate == null)
            {
                var now = DateTime.Now;
                SelectedDate = new DateTime(now.Year, now.Month, now.Day);
            }

            ctlCalendar.SelectedDate = SelectedDate.Value.Date;
            // DisplayDate makes the calendar open on the month that holds the selected date.
            ctlCalendar.DisplayDate = SelectedDate.Value;
        }

        // -- Accepts the data entered by the user --
        //
        // Return True if everything is fine otherwise False.
        //
        private bool Accept()
        {
            // If nothing is selected, SelectedDate.Value throws; the error is reported and false
            // keeps the dialog open.
            try
            {
                // Uses just the date. This is important when the records are
                // read from a database where the datatime servers as the key.
                //
                SelectedDate = new DateTime(
                    ctlCalendar.SelectedDate.Value.Year,
                    ctlCalendar.SelectedDate.Value.Month,
                    ctlCalendar.SelectedDate.Value.Day);
                return true;
            }
            catch (Exception exc)
            {
                DialogWindowBase.ReportError(exc, null);
                return false;
            }
        }

        // -- Shows the dialog --
        //
        // Returns true if user selects ok button, otherwise
        // false if user cancels dialog.
        //
        public static bool ShowDateDialog(ref DateTime? selectedDate, Window owner)
        {
            var dlg = new DateDialog
            {
                SelectedDate = selectedDate,
                Owner = owner,
            };
            // ShowDialog returns false on Cancel or close, so the caller's date is then left
            // unchanged.
            var result = dlg.ShowDialog().Value;

            if (result)
            {
                selectedDate = dlg.SelectedDate;
            }

            return result;
        }
    }
}
