/*
 * Shows a modal calendar for picking one day and returns it as a date with no time of day.
 * PickDate seeds the dialog with the caller's value. On load, InitializeSelection falls back to
 * today and positions the calendar. OK or a double-click on a day copies the selection back
 * through TryAcceptSelection and closes with a true result. The caller's ref argument changes only
 * when the dialog is accepted.
 */
namespace Editors {
    internal sealed partial class DateSelectionDialog : DialogWindowBase {
        /// <summary>
        /// Holds the caller's starting date until load, and the accepted date afterwards; null
        /// means no starting date.
        /// </summary>
        private System.Nullable<System.DateTime> selectedDate;
        
        public DateSelectionDialog() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            // The new style keeps the resource look through BasedOn and adds an EventSetter, so
            // every day button sends double-clicks to OnDayButtonDoubleClick, which accepts the
            // date like OK does.
            this.DateCalendar.CalendarDayButtonStyle = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.CalendarDayButton));
            this.DateCalendar.CalendarDayButtonStyle.BasedOn = ((System.Windows.Style)(this.FindResource(StringTable.bgw(1647246158))));
            this.DateCalendar.CalendarDayButtonStyle.Setters.Add(new System.Windows.EventSetter(System.Windows.Controls.Control.MouseDoubleClickEvent, new System.Windows.Input.MouseButtonEventHandler(this.OnDayButtonDoubleClick)));
        }
        
        public System.Nullable<System.DateTime> GetSelectedDate() {
            return this.selectedDate;
        }
        
        public void SetSelectedDate(System.Nullable<System.DateTime> e) {
            this.selectedDate = e;
        }
        
        private void OnLoaded(object e, System.Windows.RoutedEventArgs s) {
            try {
                this.InitializeSelection();
            }
            catch (System.Exception ex) {
                // A failure while seeding the calendar is reported through ReportError instead of
                // escaping the Loaded event.
                ReportError(ex, null);
            }
        }
        
        private void OnOkClick(object e, System.Windows.RoutedEventArgs s) {
            if (this.TryAcceptSelection()) {
                this.DialogResult = new System.Nullable<bool>(true);
            }
        }
        
        private void OnSelectedDatesChanged(object e, System.Windows.Controls.SelectionChangedEventArgs s) {
            // Releasing capture after a selection lets the next click reach the control under the
            // pointer, such as OK, instead of the calendar.
            System.Windows.Input.Mouse.Capture(null);
        }
        
        private void OnDayButtonDoubleClick(object e, System.Windows.Input.MouseButtonEventArgs s) {
            if (this.TryAcceptSelection()) {
                this.DialogResult = new System.Nullable<bool>(true);
            }
        }
        
        private void InitializeSelection() {
            // Example: with no starting date at 14:30 on some day, the stored value becomes that
            // day at 00:00, and DisplayDate then opens the calendar on that month.
            if ((false == this.GetSelectedDate().HasValue)) {
                System.DateTime now = System.DateTime.Now;
                this.SetSelectedDate(new System.Nullable<System.DateTime>(new System.DateTime(now.Year, now.Month, now.Day)));
            }
            this.DateCalendar.SelectedDate = new System.Nullable<System.DateTime>(this.GetSelectedDate().Value.Date);
            this.DateCalendar.DisplayDate = this.GetSelectedDate().Value;
        }
        
        private bool TryAcceptSelection() {
            try {
                // With no day selected, SelectedDate.Value throws InvalidOperationException, which
                // is caught below; false keeps the dialog open. Rebuilding from year, month and
                // day drops any time part.
                this.SetSelectedDate(new System.Nullable<System.DateTime>(new System.DateTime(this.DateCalendar.SelectedDate.Value.Year, this.DateCalendar.SelectedDate.Value.Month, this.DateCalendar.SelectedDate.Value.Day)));
                return true;
            }
            catch (System.Exception ex) {
                ReportError(ex, null);
                return false;
            }
        }
        
        public static bool PickDate(ref System.Nullable<System.DateTime> e, System.Windows.Window s) {
            DateSelectionDialog dialog = new DateSelectionDialog();
            dialog.SetSelectedDate(e);
            dialog.Owner = s;
            DateSelectionDialog shownDialog = dialog;
            // A close without an accepted selection leaves DialogResult unset, so ShowDialog
            // yields false.
            bool accepted = shownDialog.ShowDialog().Value;
            if (accepted) {
                e = shownDialog.GetSelectedDate();
            }
            return accepted;
        }
    }
}
