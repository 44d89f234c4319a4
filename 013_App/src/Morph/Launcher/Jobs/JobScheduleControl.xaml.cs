/*
 * Edits a job's schedule through a combo box that chooses between none, once, hourly, continuous
 * and daily. Each choice has its own panel of inputs. ShowProperties copies the Job's schedule
 * into the inputs. Validate checks the once and daily inputs. Apply then builds a new schedule
 * object from the selected kind and assigns it to Job. Apply assumes Validate has passed, because
 * it reads the once date's Value and the daily day selection without checking them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Util;


namespace Morph.Launcher.Jobs
{
    /// <summary>
    /// Interaction logic for JobScheduleControl.xaml
    /// </summary>
    internal partial class JobScheduleControl : UserControl
    {
        #region Constants
        /// <summary>
        /// These indexes must match the order of the items in cboSchedule. The switch statements
        /// and the panel visibility all depend on that order.
        /// </summary>
        private const int NoScheduleIndex = 0;
        private const int OnceScheduleIndex = 1;
        private const int HourlyScheduleIndex = 2;
        private const int ContinuousScheduleIndex = 3;
        private const int DailyScheduleIndex = 4;
        #endregion


        #region Initialization
        public JobScheduleControl()
        {
            InitializeComponent();

            // Initialize options for hourly control
            cboHourly.ItemsSource = CollectionUtil.IntList(0, 55, 5);
            // Hourly starts at the first value of the list built from 0 to 55 in steps of 5.
            cboHourly.SelectedIndex = 0;

            // Initialize options for continuous control
            var interValItems = new System.Collections.Generic.List<Tuple<string, int>>()
                {
                    new Tuple<string, int>("5 minutes", 5),
                    new Tuple<string, int>("10 minutes", 10),
                    new Tuple<string, int>("15 minutes", 15),
                    new Tuple<string, int>("20 minutes", 20),
                    new Tuple<string, int>("30 minutes", 30),
                    new Tuple<string, int>("1 hour", 60),
                    new Tuple<string, int>("2 hours", 120),
                    new Tuple<string, int>("3 hours", 180),
                    new Tuple<string, int>("4 hours", 240),
                    new Tuple<string, int>("6 hours", 360)
                };
            // Each entry pairs a label with its interval in minutes, for example "2 hours" with
            // 120. Apply reads the selected value back as that int.
            cboInterval.ItemsSource = interValItems;
            cboInterval.SelectedIndex = 0;

            // Initialize options for daily control
            for (int i = 0; i <= 6; i++)
            {
                // The invariant DayNames array runs from Sunday at index 0 to Saturday at index 6.
                // A checkbox's index therefore matches the same position in a DailySchedule's Days
                // array.
                chkselDays.AddItem(
                    System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.DayNames[i],
                    false);
            }
        }
        #endregion


        #region Event Handlers
        /// <summary>
        /// This also fires when ShowProperties sets SelectedIndex. In that case the default applied
        /// here is overwritten straight afterwards by the stored date.
        /// </summary>
        private void cboSchedule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cboSchedule.SelectedIndex)
            {
                case OnceScheduleIndex:
                    // A default is set only when the job's schedule is not already a once
                    // schedule, so a stored date is not replaced.
                    if (!(Job.Schedule is OnceSchedule))
                    {
                        // Set once date time to the current date & time
                        DateTime now = DateTime.Now;
                        // The date is rebuilt from its parts to drop fractions of a second while
                        // keeping Kind. For example, 14:05:07.843 becomes 14:05:07.
                        now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute,
                            now.Second, now.Kind);
                        dtbOnce.SelectedDateTime = now;
                    }
                    break;
                default:
                    break;
            }

            // Set availability of the controls
            SetAvailabilityOfControls();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Returns or sets the job.
        /// </summary>
        public JobBase Job { get; set; }

        public void ShowProperties()
        {
            if (Job == null)
            {
                return;
            }
            // Show the schedule
            if (Job.Schedule is NoSchedule)
            {
                cboSchedule.SelectedIndex = NoScheduleIndex;
            }
            else if (Job.Schedule is OnceSchedule)
            {
                cboSchedule.SelectedIndex = OnceScheduleIndex;
                dtbOnce.SelectedDateTime = ((OnceSchedule)Job.Schedule).DateTime;
            }
            else if (Job.Schedule is HourlySchedule)
            {
                cboSchedule.SelectedIndex = HourlyScheduleIndex;
                // This selection matches by value against the hourly list, so a minute such as 15
                // selects the entry 15.
                cboHourly.SelectedItem = ((HourlySchedule)Job.Schedule).Minute;
            }
            else if (Job.Schedule is ContinuousSchedule)
            {
                cboSchedule.SelectedIndex = ContinuousScheduleIndex;
                ContinuousSchedule cs = (ContinuousSchedule)Job.Schedule;
                // The stored interval in minutes is matched against the value of each interval
                // entry.
                cboInterval.SelectedValue = cs.Interval;
                tmbStart.Hour = cs.HourStart;
                tmbStart.Minute = cs.MinuteStart;
                tmbEnd.Hour = cs.HourEnd;
                tmbEnd.Minute = cs.MinuteEnd;
            }
            else if (Job.Schedule is DailySchedule)
            {
                cboSchedule.SelectedIndex = DailyScheduleIndex;
                DailySchedule ds = (DailySchedule)Job.Schedule;
                tmbTime.Hour = ds.Hour;
                tmbTime.Minute = ds.Minute;
                System.Collections.Generic.List<int> days = new System.Collections.Generic.List<int>();
                // This turns the seven Days flags into checkbox indexes. For example, flags set at
                // positions 1 and 5 give [1, 5], which are Monday and Friday.
                for (int i = 0; i <= 6; i++)
                {
                    if (ds.Days[i])
                    {
                        days.Add(i);
                    }
                }
                chkselDays.SelectedIndexes = days;
            }

            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            // Only the panel of the chosen kind is shown. The none kind shows no panel.
            WpfUtil.SetVisibility(cboSchedule.SelectedIndex == OnceScheduleIndex, grdOnce);
            WpfUtil.SetVisibility(cboSchedule.SelectedIndex == HourlyScheduleIndex, grdHourly);
            WpfUtil.SetVisibility(cboSchedule.SelectedIndex == ContinuousScheduleIndex, grdContinuous);
            WpfUtil.SetVisibility(cboSchedule.SelectedIndex == DailyScheduleIndex, grdDaily);
        }

        public bool Validate(Action beforeMessageCallback = null)
        {
            switch (cboSchedule.SelectedIndex)
            {
                // Only the once and daily schedules need checking; every other selection passes.
                case OnceScheduleIndex:
                    // Validate selected date
                    if (dtbOnce.SelectedDateTime == null)
                    {
                        if (beforeMessageCallback != null)
                        {
                            beforeMessageCallback();
                        }
                        // Focus moves before the message box so the missing input is highlighted
                        // when the box closes.
                        dtbOnce.Focus();
                        MessageBoxHelper.ErrorMessageBox("Please select a date and time.");
                        return false;
                    }
                    break;
                case DailyScheduleIndex:
                    // Validate selected days
                    if (CollectionUtil.IsListNullOrEmpty(chkselDays.SelectedIndexes))
                    {
                        if (beforeMessageCallback != null)
                        {
                            beforeMessageCallback();
                        }
                        chkselDays.Focus();
                        MessageBoxHelper.ErrorMessageBox("Please select at least one day of week.");
                        return false;
                    }
                    break;
            }

            return true;
        }

        public void Apply()
        {
            switch (cboSchedule.SelectedIndex)
            {
                case NoScheduleIndex:
                    Job.Schedule = new NoSchedule();
                    break;
                case OnceScheduleIndex:
                    {
                        // Value is read without a check because Validate has already rejected an
                        // empty date.
                        Job.Schedule = new OnceSchedule(dtbOnce.SelectedDateTime.Value);
                        break;
                    }
                case HourlyScheduleIndex:
                    {
                        // The cast expects the hourly combo to have a selected item. It is
                        // initialised to index 0 for that reason.
                        Job.Schedule = new HourlySchedule((int)cboHourly.SelectedItem);
                        break;
                    }
                case ContinuousScheduleIndex:
                    {
                        Job.Schedule = new ContinuousSchedule(tmbStart.Hour, tmbStart.Minute,
                            tmbEnd.Hour, tmbEnd.Minute, (int)cboInterval.SelectedValue);
                        break;
                    }
                case DailyScheduleIndex:
                    {
                        // Days not ticked stay false. For example, ticks at 0 and 6 give Sunday
                        // and Saturday only.
                        bool[] days = new bool[7];
                        foreach (int i in chkselDays.SelectedIndexes)
                        {
                            days[i] = true;
                        }
                        Job.Schedule = new DailySchedule(tmbTime.Hour, tmbTime.Minute, days);
                        break;
                    }
                default:
                    // A SelectedIndex of -1 or an unknown index falls through here and leaves
                    // Job.Schedule unchanged.
                    break;
            }
        }
        #endregion
    }
}
