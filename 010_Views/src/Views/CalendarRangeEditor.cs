namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Transformations;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    sealed class CalendarRangeEditor : UserControl, IComponentConnector
    {
        CalendarDate startDate = null;
        CalendarDate endDate = null;

        internal RadioButton startDateRadio;
        internal TypifiedDatePicker startDatePicker;
        internal RadioButton startOtherRadio;
        internal RadioButton startDaysRadio;
        internal TypifiedNumberEditor startDaysBox;
        internal RadioButton endDateRadio;
        internal TypifiedDatePicker endDatePicker;
        internal RadioButton endOtherRadio;
        internal RadioButton endDaysRadio;
        internal TypifiedNumberEditor endDaysBox;
        bool contentLoaded;

        public CalendarRangeEditor()
        {
            this.InitializeComponent();
        }

        public void SetDates(CalendarDate e, CalendarDate v)
        {
            this.startDate = e;
            this.endDate = v;
            this.RefreshEditors();
        }

        public void RefreshEditors()
        {
            if (startDate == null || endDate == null)
                return;

            startDatePicker.TypifiedDate = startDate.Date.Clone();
            startDaysBox.TypifiedNumber = startDate.Days.Clone();
            SetStartType(startDate.Type);

            endDatePicker.TypifiedDate = endDate.Date.Clone();
            endDaysBox.TypifiedNumber = endDate.Days.Clone();
            SetEndType(endDate.Type);
        }

        public bool Validate()
        {
            if (startDateRadio.IsChecked.Value && !startDatePicker.IsValid())
                return false;
            if (startDaysRadio.IsChecked.Value && !startDaysBox.BindAction(ResourceStrings.Lookup(1419662119), null))
                return false;
            if (endDateRadio.IsChecked.Value && !endDatePicker.IsValid())
                return false;
            if (endDaysRadio.IsChecked.Value && !endDaysBox.BindAction(ResourceStrings.Lookup(1419662141), null))
                return false;
            return true;
        }

        public void ApplyToDates()
        {
            startDate.Type = GetStartType();

            if (startDate.Type == CalendarDateType.Absolute)
                startDate.Date = startDatePicker.TypifiedDate;
            else if (startDate.Type == CalendarDateType.Relative)
                startDate.Days = startDaysBox.TypifiedNumber;

            endDate.Type = GetEndType();

            if (endDate.Type == CalendarDateType.Absolute)
                endDate.Date = endDatePicker.TypifiedDate;
            else if (endDate.Type == CalendarDateType.Relative)
                endDate.Days = endDaysBox.TypifiedNumber;
        }

        public void ReportChanges(ChangeRecorder e)
        {
            if (startDate.Type != GetStartType())
                e.AddChange(startDate, ResourceStrings.Lookup(1419672330), startDate.Type, GetStartType());
            if (!startDate.Date.Equals(startDatePicker.TypifiedDate))
                e.AddChange(startDate, ResourceStrings.Lookup(1419662298), startDate.Date, startDatePicker.TypifiedDate);
            if (!startDate.Days.Equals(startDaysBox.TypifiedNumber))
                e.AddChange(startDate, ResourceStrings.Lookup(1419662311), startDate.Days, startDaysBox.TypifiedNumber);

            if (endDate.Type != GetEndType())
                e.AddChange(endDate, ResourceStrings.Lookup(1419672330), endDate.Type, GetEndType());
            if (!endDate.Date.Equals(endDatePicker.TypifiedDate))
                e.AddChange(endDate, ResourceStrings.Lookup(1419662298), endDate.Date, endDatePicker.TypifiedDate);
            if (!endDate.Days.Equals(endDaysBox.TypifiedNumber))
                e.AddChange(endDate, ResourceStrings.Lookup(1419662311), endDate.Days, endDaysBox.TypifiedNumber);
        }

        void dje_qRFRZZT66P9Y2F8QTPJ6TWBZHY6QRKVBC26K9GSURTS7VBA59CZ7A_ejd(object e, EventArgs v)
        {
            this.OnDateChanged(EventArgs.Empty);
        }

        void dje_qXNX9SPZMW3Z46JZK25LERB8U782LDDPUXLNNJK5N4AZGMMHPVJMQ_ejd(object e, EventArgs v)
        {
            this.OnDateChanged(EventArgs.Empty);
        }

        void dje_qM8784E86JQ2TN8YR6EJLALL8PTJSCA5G3GUPJXYGY4UCWV2SEPZA_ejd(object e, EventArgs v)
        {
            this.OnDateChanged(EventArgs.Empty);
        }

        void dje_qRPGH8GW9MNQE25DPAR76K4ZZVV9X8SSLA5QFLHW979SFZKSQZ8NQ_ejd(object e, EventArgs v)
        {
            this.OnDateChanged(EventArgs.Empty);
        }

        void StartDateChecked(object e, RoutedEventArgs v)
        {
            this.UpdateEnabledState();
            this.startDatePicker.FocusInput();
            this.OnDateChanged(EventArgs.Empty);
        }

        void EndDaysChecked(object e, RoutedEventArgs v)
        {
            this.UpdateEnabledState();
            this.endDaysBox.FocusInput();
            this.OnDateChanged(EventArgs.Empty);
        }

        void UpdateEnabledState()
        {
            if (this.startDaysRadio.IsChecked.Value)
            {
                this.endDaysRadio.IsEnabled = false;
                this.endDaysBox.IsEnabled = false;

                if (this.endDaysRadio.IsChecked.Value)
                    this.endDateRadio.IsChecked = true;
            }
            else
            {
                this.endDaysRadio.IsEnabled = true;
                this.endDaysBox.IsEnabled = true;
            }

            if (this.endDaysRadio.IsChecked.Value)
            {
                this.startDaysRadio.IsEnabled = false;
                this.startDaysBox.IsEnabled = false;

                if (this.startDaysRadio.IsChecked.Value)
                    this.startDateRadio.IsChecked = true;
            }
            else
            {
                this.startDaysRadio.IsEnabled = true;
                this.startDaysBox.IsEnabled = true;
            }
        }

        CalendarDateType GetStartType()
        {
            if (startDateRadio.IsChecked.Value)
                return CalendarDateType.Absolute;
            else if (startOtherRadio.IsChecked.Value)
                return CalendarDateType.Mixed;
            else
                return CalendarDateType.Relative;
        }

        void SetStartType(CalendarDateType e)
        {
            startDateRadio.IsChecked = e == CalendarDateType.Absolute;
            startOtherRadio.IsChecked = e == CalendarDateType.Mixed;
            startDaysRadio.IsChecked = e == CalendarDateType.Relative;
        }

        CalendarDateType GetEndType()
        {
            if (endDateRadio.IsChecked.Value)
                return CalendarDateType.Absolute;
            else if (endOtherRadio.IsChecked.Value)
                return CalendarDateType.Mixed;
            else
                return CalendarDateType.Relative;
        }

        void SetEndType(CalendarDateType e)
        {
            endDateRadio.IsChecked = e == CalendarDateType.Absolute;
            endOtherRadio.IsChecked = e == CalendarDateType.Mixed;
            endDaysRadio.IsChecked = e == CalendarDateType.Relative;
        }

        EventHandler dateChanged = null;
        public void AddDateChanged(EventHandler e)
        {
            EventHandler current = this.dateChanged;
            EventHandler previous;
            do
            {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dateChanged, (EventHandler)Delegate.Combine(previous, e), previous);
            } while (current != previous);
        }

        public void RemoveDateChanged(EventHandler e)
        {
            EventHandler current = this.dateChanged;
            EventHandler previous;
            do
            {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dateChanged, (EventHandler)Delegate.Remove(previous, e), previous);
            } while (current != previous);
        }

        protected void OnDateChanged(EventArgs e)
        {
            if (this.dateChanged != null)
                this.dateChanged(this, e);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
                return;

            this.contentLoaded = true;

            Uri uri = new Uri(ResourceStrings.Lookup(1419662316), UriKind.Relative);

            Application.LoadComponent(this, uri);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal System.Delegate CreateHandler(Type e, string v)
        {
            return Delegate.CreateDelegate(e, this, v);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int e, object v)
        {
            switch (e)
            {
                case 1:
                    this.startDateRadio = ((RadioButton)(v));
                    this.startDateRadio.Checked += new RoutedEventHandler(StartDateChecked);
                    break;

                case 2:
                    this.startDatePicker = ((TypifiedDatePicker)(v));
                    break;

                case 3:
                    this.startOtherRadio = ((RadioButton)(v));
                    this.startOtherRadio.Checked += new RoutedEventHandler((o, rea) =>
                    {
                        this.UpdateEnabledState();
                        this.OnDateChanged(EventArgs.Empty);
                    });
                    break;

                case 4:
                    this.startDaysRadio = ((RadioButton)(v));
                    this.startDaysRadio.Checked += new RoutedEventHandler((o, rea) =>
                    {
                        this.UpdateEnabledState();
                        this.startDaysBox.FocusInput();
                        this.OnDateChanged(EventArgs.Empty);
                    });
                    break;

                case 5:
                    this.startDaysBox = ((TypifiedNumberEditor)(v));
                    break;

                case 6:
                    this.endDateRadio = ((RadioButton)(v));
                    this.endDateRadio.Checked += new RoutedEventHandler((o, rea) =>
                    {
                        this.UpdateEnabledState();
                        this.endDatePicker.FocusInput();
                        this.OnDateChanged(EventArgs.Empty);
                    });
                    break;

                case 7:
                    this.endDatePicker = ((TypifiedDatePicker)(v));
                    break;

                case 8:
                    this.endOtherRadio = ((RadioButton)(v));
                    this.endOtherRadio.Checked += new RoutedEventHandler((o, rea) =>
                    {
                        this.UpdateEnabledState();
                        this.OnDateChanged(EventArgs.Empty);
                    });
                    break;

                case 9:
                    this.endDaysRadio = ((RadioButton)(v));
                    this.endDaysRadio.Checked += new RoutedEventHandler(EndDaysChecked);
                    break;

                case 10:
                    this.endDaysBox = ((TypifiedNumberEditor)(v));
                    break;

                default:
                    this.contentLoaded = true;
                    break;
            }
        }
    }
}
