/*
 * Edits the schedule of one scheduled job through a type combo whose index picks one of five
 * forms: 0 none, 1 once, 2 hourly, 3 continuous, 4 daily. The constructor fills the minute and
 * interval combos and adds one day option per weekday name of the current language. LoadSchedule
 * copies the job's schedule into the controls and ValidateDaysSelected checks the daily case.
 * SaveSchedule builds a new schedule object from the index and the controls and replaces the job's
 * schedule. LoadSchedule, IndexChanged, ValidateDaysSelected and SaveSchedule all share this index
 * numbering, so they must change together.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Morph.Scheduler;

namespace App.Controls
{
    /// <summary>
    /// Displays and edits the schedule of a <see cref="ScheduledJob"/>.
    /// </summary>
    internal sealed partial class ScheduleEditor : UserControl
    {
        #region Fields
        private ScheduledJob _applicationTask;

        #endregion

        #region Constructors
        public ScheduleEditor()
        {
            InitializeComponent();
            // The minute items come from CollectionUtil.IntList(0, 55, 5), and SaveSchedule reads
            // the selected one back by unboxing it to int.
            MinuteCombo.ItemsSource = CollectionUtil.IntList(0, 55, 5);
            MinuteCombo.SelectedIndex = 0;
            string minutes = Localize("OnceSchedule_Minutes"), hour = Localize("OnceSchedule_HourSingular"), hours = Localize("OnceSchedule_HoursPlural");
            int day;
            // Each entry pairs a displayed label with an interval in minutes; for example, "1
            // hour" is stored as 60 and "6 hours" as 360.
            List<Tuple<string, int>> intervals = [];
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 5 " + minutes, 5));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 10 " + minutes, 10));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 15 " + minutes, 15));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 20 " + minutes, 20));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 30 " + minutes, 30));
            // Each label is the localized prefix, the count and the localized unit word, e.g. 120
            // minutes is shown as 2 with the plural hours word.
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 1 " + hour, 60));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 2 " + hours, 120));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 3 " + hours, 180));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 4 " + hours, 240));
            intervals.Add(new Tuple<string, int>(Localize("OnceSchedule_Every") + " 6 " + hours, 360));
            var intervalItems = intervals;
            IntervalCombo.ItemsSource = intervalItems;
            // Index 0, every 5 minutes, is the default until a schedule is loaded.
            IntervalCombo.SelectedIndex = 0;
            System.Globalization.CultureInfo culture;
            // The culture name is the localizer's language in lower case. The CultureInfo
            // constructor throws CultureNotFoundException for a name .NET does not recognise.
            culture = new System.Globalization.CultureInfo(Localizer.Language.ToString().ToLower());
            // DayNames starts at Sunday, so option index 0 is Sunday and index 6 is Saturday.
            // DailySchedule.Days uses the same indexes.
            for (day = 0; day <= 6; day += 1)
            {
                DaysPicker.AddOption(culture.DateTimeFormat.DayNames[day], false, null, null);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="ScheduledJob"/> whose schedule is being displayed.
        /// </summary>
        public ScheduledJob Task()
        {
            return _applicationTask;
        }

        /// <summary>
        /// Sets the <see cref="ScheduledJob"/> whose schedule is being displayed.
        /// </summary>
        public void SetTask(ScheduledJob value)
        {
            _applicationTask = value;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Displays the content of the scheduling sections according to the schedule of the <see cref="ScheduledJob"/>.
        /// </summary>
        public void LoadSchedule()
        {
            // Without a job nothing is loaded, and the controls keep their defaults.
            if (Task() == null)
            {
                return;
            }
            // A schedule of none of these types leaves the type combo unchanged, but section
            // visibility is still updated at the end.
            if (Task().Schedule is NoSchedule)
            {
                ScheduleType.SelectedIndex = 0;
            }
            else if (Task().Schedule is OnceSchedule)
            {
                var s = Task().Schedule as OnceSchedule;
                ScheduleType.SelectedIndex = 1;
                OnceDatePicker.SetSelectedDateTime(s.DateTime);
            }
            else if (Task().Schedule is HourlySchedule)
            {
                var s = Task().Schedule as HourlySchedule;
                ScheduleType.SelectedIndex = 2;
                MinuteCombo.SelectedItem = s.Minute;
            }
            else if (Task().Schedule is ContinuousSchedule)
            {
                var s = Task().Schedule as ContinuousSchedule;
                ScheduleType.SelectedIndex = 3;
                // Selects by SelectedValue, the same property SaveSchedule reads back.
                IntervalCombo.SelectedValue = s.Interval;
                StartTimePicker.SetHour(s.HourStart);
                StartTimePicker.SetMinute(s.MinuteStart);
                EndTimePicker.SetHour(s.HourEnd);
                EndTimePicker.SetMinute(s.MinuteEnd);
            }
            else if (Task().Schedule is DailySchedule)
            {
                var s = Task().Schedule as DailySchedule;
                ScheduleType.SelectedIndex = 4;
                DailyTimePicker.SetHour(s.Hour);
                DailyTimePicker.SetMinute(s.Minute);
                var checkedDays = new List<int>();
                // Days holds one flag per weekday, indexes 0 to 6, in the same order as the day
                // options. For example, flags set at 1 and 5 check the second and sixth options.
                for (int i = 0; i <= 6; i++)
                {
                    if (s.Days[i])
                    {
                        checkedDays.Add(i);
                    }
                }
                DaysPicker.SetCheckedIndexes(checkedDays);
            }
            // Runs for every schedule type so that only the section for the loaded type is
            // visible.
            IndexChanged();
        }

        private void TypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Switching to Once seeds the picker with the current time only when the job's
            // schedule is not already Once. A job that already has a Once schedule keeps its
            // loaded date.
            if (ScheduleType.SelectedIndex == 1 && !(Task().Schedule is OnceSchedule))
            {
                var now = DateTime.Now;
                // Rebuilding the value from its parts drops fractions of a second and keeps Kind;
                // for example, 14:03:27.845 becomes 14:03:27.
                now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Kind);
                OnceDatePicker.SetSelectedDateTime(now);
            }
            IndexChanged();
        }

        private void IndexChanged()
        {
            // At most one section is visible at a time. Index 0 or -1 hides all four sections.
            WpfUtil.SetVisibility(ScheduleType.SelectedIndex == 1, OnceSection);
            WpfUtil.SetVisibility(ScheduleType.SelectedIndex == 2, HourlySection);
            WpfUtil.SetVisibility(ScheduleType.SelectedIndex == 3, ContinuousSection);
            WpfUtil.SetVisibility(ScheduleType.SelectedIndex == 4, DailySection);
        }

        /// <summary>
        /// Gets whether at least one day is selected for a daily schedule.
        /// </summary>
        /// <param name="afterInvalidDisplay">Function called before the missing selection is reported.</param>
        /// <returns>True the parameters are valid, false otherwise.</returns>
        public bool ValidateDaysSelected(Action afterInvalidDisplay)
        {
            // Only the daily type is checked; every other type passes.
            if (ScheduleType.SelectedIndex == 4 && CollectionUtil.IsListNullOrEmpty(DaysPicker.GetCheckedIndexes()))
            {
                // The callback runs first, then focus moves to the first day option, then the
                // error is shown.
                afterInvalidDisplay?.Invoke();
                DaysPicker.FocusFirst();
                MessageDialogs.ShowError(Localize("DayListIsRequired"), this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a new <see cref="Schedule"/> based on the displayed parameters and
        /// assigns it to the current <see cref="ScheduledJob"/>.
        /// </summary>
        public void SaveSchedule()
        {
            // An index outside 0 to 4, such as -1, leaves the job's schedule unchanged.
            switch (ScheduleType.SelectedIndex)
            {
                case 0:
                    {
                        Task().Schedule = new NoSchedule();
                        break;
                    }

                case 1:
                    {
                        // Reads Value on the picker's nullable result, so a date must be set. An
                        // empty result throws InvalidOperationException.
                        Task().Schedule = new OnceSchedule(OnceDatePicker.GetSelectedDateTime().Value);
                        break;
                    }

                case 2:
                    {
                        Task().Schedule = new HourlySchedule((int)MinuteCombo.SelectedItem);
                        break;
                    }

                case 3:
                    {
                        // Falls back to 5 minutes when no interval is selected.
                        Task().Schedule = new ContinuousSchedule(StartTimePicker.GetHour(), StartTimePicker.GetMinute(), EndTimePicker.GetHour(), EndTimePicker.GetMinute(), (int)(IntervalCombo.SelectedValue ?? 5));
                        break;
                    }

                case 4:
                    {
                        // Unchecked days stay false. For example, checked indexes 0 and 6 give a
                        // schedule for Sunday and Saturday.
                        var days = new bool[7];
                        foreach (var i in DaysPicker.GetCheckedIndexes())
                        {
                            days[i] = true;
                        }
                        Task().Schedule = new DailySchedule(DailyTimePicker.GetHour(), DailyTimePicker.GetMinute(), days);
                        break;
                    }
            }
        }
        private string Localize(string text)
        {
            return Localizer.Localize(this, text);
        }
        #endregion
    }
}
