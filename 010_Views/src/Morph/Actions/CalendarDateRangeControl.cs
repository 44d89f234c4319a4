/*
 * Edits a range made of two CalendarDate ends, each set to a specific date, to today, or to a
 * number of days. Each end has three radio buttons, a date editor and a days editor. Initialize
 * stores the ends and the MetaDataset, then ShowProperties loads the editors and radio buttons.
 * Radio and editor changes raise PropertyChanged. A caller can then run Validate, list differences
 * with GetPropertyChanges, and write them back with Apply. The stored ends change only in Apply,
 * and at most one end can be in Days mode at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class CalendarDateRangeControl : UserControl
    {
        /// <summary>
        /// The model ends being edited; they are read by ShowProperties and GetPropertyChanges and
        /// written only by Apply.
        /// </summary>
        private CalendarDate _dateFrom;
        private CalendarDate _dateTo;
        /// <summary>
        /// Passed to every date and days editor together with its value.
        /// </summary>
        private MetaDataset _metaDataset;

        public CalendarDateRangeControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must run with non-null ends before Apply or GetPropertyChanges, which dereference both
        /// fields without a check.
        /// </summary>
        public void Initialize(
            CalendarDate dateFrom,
            CalendarDate dateTo,
            MetaDataset metaDataset)
        {
            _metaDataset = metaDataset;
            _dateFrom = dateFrom;
            _dateTo = dateTo;
            ShowProperties();
        }

        public void ShowProperties()
        {
            // With either end missing, the editors and radio buttons keep whatever they showed
            // before.
            if (_dateFrom == null || _dateTo == null)
            {
                return;
            }

            // The editors receive the results of Clone rather than the model's properties, and the
            // radio buttons are set after the editors are loaded.
            ctlFromDate.SetDateAndColumns(_dateFrom.Date.Clone(), _metaDataset);
            ctlFromDays.BindTo(_dateFrom.Days.Clone(), _metaDataset);
            this.FromDateType = _dateFrom.Type;

            ctlToDate.SetDateAndColumns(_dateTo.Date.Clone(), _metaDataset);
            ctlToDays.BindTo(_dateTo.Days.Clone(), _metaDataset);
            this.ToDateType = _dateTo.Type;
        }

        /// <summary>
        /// Only the editor of each end's chosen option is read. A Today end stores only its Type,
        /// and the value of an unselected option stays as it was in the model.
        /// </summary>
        public void Apply()
        {
            _dateFrom.Type = this.FromDateType;

            if (_dateFrom.Type == CalendarDateType.Date)
            {
                _dateFrom.Date = ctlFromDate.TypifiedDate;
            }
            else if (_dateFrom.Type == CalendarDateType.Days)
            {
                _dateFrom.Days = ctlFromDays.TypifiedNumber;
            }

            _dateTo.Type = this.ToDateType;

            if (_dateTo.Type == CalendarDateType.Date)
            {
                _dateTo.Date = ctlToDate.TypifiedDate;
            }
            else if (_dateTo.Type == CalendarDateType.Days)
            {
                _dateTo.Days = ctlToDays.TypifiedNumber;
            }
        }

        /// <summary>
        /// Compares Type, Date and Days of both ends regardless of the chosen option, adding the
        /// owner, property name, old value and new value for each difference. For example,
        /// switching the start end from Today to Date and entering a new date adds two entries,
        /// Type and Date, for the start end.
        /// </summary>
        public void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (_dateFrom.Type != this.FromDateType)
            {
                propertyChanges.AddItem(
                    _dateFrom,
                    "Type",
                    _dateFrom.Type,
                    this.FromDateType);
            }

            if (!_dateFrom.Date.Equals(ctlFromDate.TypifiedDate))
            {
                propertyChanges.AddItem(
                    _dateFrom,
                    "Date",
                    _dateFrom.Date,
                    ctlFromDate.TypifiedDate);
            }
            // The days editor is compared even when Days is not the chosen option, so a value
            // typed there before switching away is still listed.
            if (!_dateFrom.Days.Equals(ctlFromDays.TypifiedNumber))
            {
                propertyChanges.AddItem(
                    _dateFrom,
                    "Days",
                    _dateFrom.Days,
                    ctlFromDays.TypifiedNumber);
            }

            if (_dateTo.Type != this.ToDateType)
            {
                propertyChanges.AddItem(
                    _dateTo,
                    "Type",
                    _dateTo.Type,
                    this.ToDateType);
            }

            if (!_dateTo.Date.Equals(ctlToDate.TypifiedDate))
            {
                propertyChanges.AddItem(
                    _dateTo,
                    "Date",
                    _dateTo.Date,
                    ctlToDate.TypifiedDate);
            }
            if (!_dateTo.Days.Equals(ctlToDays.TypifiedNumber))
            {
                propertyChanges.AddItem(
                    _dateTo,
                    "Days",
                    _dateTo.Days,
                    ctlToDays.TypifiedNumber);
            }
        }

        /// <summary>
        /// Checks, before Apply, the editor of each end's chosen option (its date, or its day count), as the older range
        /// editor's Validate did; a Today end has nothing to check. The names are the built CalendarAction's own
        /// validation names for a date and the page's labels for a day count.
        /// </summary>
        public bool Validate()
        {
            if (this.FromDateType == CalendarDateType.Date && !ctlFromDate.ValidateInput("Specified start date", null))
                return false;
            if (this.FromDateType == CalendarDateType.Days && !ctlFromDays.Validate("Days before end date", null))
                return false;
            if (this.ToDateType == CalendarDateType.Date && !ctlToDate.ValidateInput("Specified end date", null))
                return false;
            if (this.ToDateType == CalendarDateType.Days && !ctlToDays.Validate("Days after start date", null))
                return false;
            return true;
        }

        /// <summary>
        /// Raised with EventArgs.Empty for every editor value change and every radio selection, so
        /// listeners get no detail and must query the control.
        /// </summary>
        public event EventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The four editor handlers only forward their change as PropertyChanged.
        /// </summary>
        void ctlFromDate_ValueOrTypeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        void ctlFromDays_ValueOrTypeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        void ctlToDate_ValueOrTypeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        void ctlToDays_ValueOrTypeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }


        #region rbFromDate_Checked
        /// <summary>
        /// Refreshes which inputs are enabled before moving focus, then notifies listeners.
        /// </summary>
        void rbFromDate_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            ctlFromDate.FocusInput();
            OnPropertyChanged(EventArgs.Empty);
        }
        #endregion rbFromDate_Checked


        #region rbFromToday_Checked
        /// <summary>
        /// Today has no editor, so this handler moves no focus.
        /// </summary>
        void rbFromToday_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            OnPropertyChanged(EventArgs.Empty);
        }
        #endregion rbFromToday_Checked


        #region rbFromDays_Checked
        void rbFromDays_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            ctlFromDays.FocusEditor();
            OnPropertyChanged(EventArgs.Empty);
        }
        #endregion rbFromDays_Checked


        #region rbToDate_Checked
        void rbToDate_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            ctlToDate.FocusInput();
            OnPropertyChanged(EventArgs.Empty);
        }
        #endregion rbToDate_Checked


        #region rbToToday_Checked
        void rbToToday_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            OnPropertyChanged(EventArgs.Empty);
        }
        #endregion rbToToday_Checked


        #region rbToDays_Checked
        void rbToDays_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            ctlToDays.FocusEditor();
            OnPropertyChanged(EventArgs.Empty);
        }
        #endregion rbToDays_Checked


        #region Helper methods


        /// <summary>
        /// Stops both ends from being in Days mode at once. While one end's Days button is checked,
        /// the other end's Days button and editor are disabled. After that, each editor is passed
        /// to WpfUtil.EnableControls with the checked state of its own radio button.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // IsChecked is a nullable bool, and Value throws if it is null.
            if (rbFromDays.IsChecked.Value)
            {
                rbToDays.IsEnabled = false;
                ctlToDays.IsEnabled = false;
            }
            else
            {
                rbToDays.IsEnabled = true;
                ctlToDays.IsEnabled = true;
            }
            if (rbToDays.IsChecked.Value)
            {
                rbFromDays.IsEnabled = false;
                ctlFromDays.IsEnabled = false;
            }
            else
            {
                rbFromDays.IsEnabled = true;
                ctlFromDays.IsEnabled = true;
            }

            WpfUtil.EnableControls(this.rbFromDate.IsChecked.Value, ctlFromDate);
            WpfUtil.EnableControls(this.rbToDate.IsChecked.Value, ctlToDate);
            WpfUtil.EnableControls(this.rbFromDays.IsChecked.Value, ctlFromDays);
            WpfUtil.EnableControls(this.rbToDays.IsChecked.Value, ctlToDays);
        }

        /// <summary>
        /// Maps the start end's radio buttons to a type, checking Date first, then Today, and
        /// otherwise returning Days, even when no button is checked.
        /// </summary>
        private CalendarDateType FromDateType
        {
            get
            {
                if (rbFromDate.IsChecked.Value)
                {
                    return CalendarDateType.Date;
                }
                else if (rbFromToday.IsChecked.Value)
                {
                    return CalendarDateType.Today;
                }
                else
                {
                    return CalendarDateType.Days;
                }
            }
            set
            {
                // Each button is set by comparison with the value, so a value other than these
                // three unchecks all of them and the getter then reports Days.
                rbFromDate.IsChecked = (value == CalendarDateType.Date);
                rbFromToday.IsChecked = (value == CalendarDateType.Today);
                rbFromDays.IsChecked = (value == CalendarDateType.Days);
            }
        }

        /// <summary>
        /// Reads and sets the end's radio buttons with the same rules as FromDateType.
        /// </summary>
        private CalendarDateType ToDateType
        {
            get
            {
                if (rbToDate.IsChecked.Value)
                {
                    return CalendarDateType.Date;
                }
                else if (rbToToday.IsChecked.Value)
                {
                    return CalendarDateType.Today;
                }
                else
                {
                    return CalendarDateType.Days;
                }
            }
            set
            {
                rbToDate.IsChecked = (value == CalendarDateType.Date);
                rbToToday.IsChecked = (value == CalendarDateType.Today);
                rbToDays.IsChecked = (value == CalendarDateType.Days);
            }
        }

        #endregion Helper methods
    }
}
