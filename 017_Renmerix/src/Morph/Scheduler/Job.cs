using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using System.IO;
using System.Linq;
using Helpers;

using FSharpFunc =
    Microsoft.FSharp.Core.FSharpFunc<Morph.Scheduler.Job, Microsoft.FSharp.Core.Unit>;

namespace Morph.Scheduler
{
    /// <summary>
    /// Represents a task to execute.
    /// </summary>
    [Serializable]
    public partial class Job : INotifyPropertyChanged
    {
        internal string spaceName;

        internal Guid jobId;

        /// <summary>
        /// Global id for job
        /// </summary>
        public virtual Guid ID => jobId;

        /// <summary>
        /// Id + Name
        /// </summary>
        public string LongID => $"'{ProjectName}' ({ID} in '{spaceName}')";

        /// <summary>
        /// Id as string
        /// </summary>
        public string IdAsString => ID.ToString("D");

        internal FSharpRef<Job> @this;

        internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>
            changedEvent;

        internal FSharpOption<TaskLogger> taskLogger;
        /// <summary>
        /// For logging.
        /// </summary>
        public FSharpOption<TaskLogger> Logger => taskLogger;

        internal object _lockobject;

        internal FSharpOption<DateTime> _taskStartTime;

        internal bool _isRunning;

        /// <summary>
        /// Returns True if IsRunning is False
        /// </summary>
        public bool IsNotRunning => !_isRunning;

        internal bool _isDisabled;

        internal JobParameterCollection _parameters;

        internal JobExecutionError[] _runErrors;

        internal bool _generateReport;

        /// <summary>
        /// The errors if the job has errors.
        /// </summary>
        public JobExecutionError[] Errors
        {
            get => _runErrors;
            set
            {
                // Reads the old array's length before the swap, so the current value must not be
                // null. A null value would fail at value.Length below.
                var prevErrors = _runErrors.Length;
                _runErrors = value;

                // Skips the change notifications only when the errors were empty and stay empty.
                // Any other move, such as empty to non-empty, non-empty to empty or one error list
                // to another, refreshes Status and StatusText.
                if (!(value.Length == 0 && prevErrors == 0)) statusChanged();
            }

        }

        /// <summary>
        /// Clears the errors, if any.
        /// </summary>
        public void ClearErrors()
        {
            // Goes through the Errors setter instead of the field, so that clearing a non-empty
            // list raises statusChanged and the user interface drops the Failed state.
            Errors = new JobExecutionError[0];
        }

        internal FSharpOption<FSharpFunc> failureHandler;

        /// <summary>
        /// A function to call when the job fails.
        /// </summary>
        public FSharpOption<FSharpFunc> OnFailure
        {
            get => failureHandler;
            set => failureHandler = value;
        }

        internal FSharpOption<FSharpFunc> successHandler;

        /// <summary>
        /// A function to call when the job succeeds.
        /// </summary>
        public FSharpOption<FSharpFunc> OnSuccess
        {
            get => successHandler;
            set => successHandler = value;
        }

        internal bool reportRequested;

        /// <summary>
        /// If true, a test report will be generated. 
        /// Default is false.
        /// </summary>
        public bool GenerateReport
        {
            get => reportRequested;
            set => reportRequested = value;
        }

        internal ScheduledTime _scheduledTime;

        /// <summary>
        /// The next scheduled start time. 
        /// (Hint: Use this to get a job's next scheduled start time.)
        /// </summary>
        public ScheduledTime ScheduledTime => _scheduledTime;

        /// <summary>
        /// When did the task start?
        /// </summary>
        public FSharpOption<DateTime> TaskStartTime => _taskStartTime;

        /// <summary>
        /// Is the task running?
        /// </summary>
        public virtual bool IsRunning => _isRunning;


        /// <summary>
        /// True if the job is disabled.
        /// </summary>
        public bool IsDisabled => _isDisabled;

        internal FSharpOption<RunSession> lastSession;

        public FSharpOption<RunSession> LastRunSession
        {
            get => lastSession;
            set => lastSession = value;
        }

        /// <summary>
        /// The time since the task began.
        /// </summary>
        public TimeSpan TaskExecutionDuration
        {
            get
            {
                if (_taskStartTime != null)
                {
                    var time = _taskStartTime.Value;
                    return DateTime.Now - time;
                }
                return TimeSpan.Zero;
            }
        }


        /// <summary>
        /// The status of the job.
        /// </summary>
        public JobStatus Status
        {
            get
            {
                if (_isRunning)
                {
                    // A job whose cancellation has been requested still counts as running until
                    // setIsRunning(false). In that window it reports Stopping, so Cancel must
                    // raise statusChanged for the user interface to see it.
                    if (tokenSource != null && tokenSource.Value.IsCancellationRequested)
                        return JobStatus.Stopping;

                    return JobStatus.Running;
                }
                // The order of the checks sets the priority. Running or Stopping beats Disabled,
                // Disabled beats Failed, and Failed beats Scheduled. A disabled job that still has
                // errors therefore reports Disabled.
                if (_isDisabled) return JobStatus.Disabled;
                if (!ArrayModule.IsEmpty(_runErrors)) return JobStatus.Failed;
                // Idle is reached only when the job is not running, not disabled, has no errors,
                // and the schedule has no next time.
                if (_scheduledTime.IsTime) return JobStatus.Scheduled;

                return JobStatus.Idle;

            }
        }

        internal FSharpOption<string> _runProjectStatus;
        /// <summary>
        /// The last 'Status' message set from the running project.
        /// </summary>
        public FSharpOption<string> RunProjectStatus
        {
            get => _runProjectStatus;
            internal set
            {
                _runProjectStatus = value;
                // StatusText also depends on this value while the job is running, so both names
                // are raised. Otherwise bound views would keep showing the old text.
                changedEvent.Trigger(this,
                    new PropertyChangedEventArgs(nameof(RunProjectStatus)));
                changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(StatusText)));
            }
        }

        /// <summary>
        /// If job is running returns last status message (If none: the status)
        /// If scheduled, returns next scheduled start time.
        /// </summary>
        public string StatusText
        {
            get
            {
                switch (Status.Tag)
                {
                    case JobStatus.Tags.Running:
                        // A running job shows the project's last status message when there is one.
                        // With no message it falls back to the status name.
                        if (_runProjectStatus != null)
                            return _runProjectStatus.Value;
                        return $"{Status}";
                    case JobStatus.Tags.Scheduled:
                        // The Scheduled status comes from IsTime, but the time is read through the
                        // Time case. If they ever disagree, the text is "Never" instead of an
                        // exception.
                        if (_scheduledTime is ScheduledTime.Time t)
                            return $"Next run {Formatter.date(t.item)}";
                        return "Never";
                    case JobStatus.Tags.Failed:
                        return "Failed. See log for details.";
                    default:
                        return $"{Status}";
                }
            }
        }

        internal ScheduleBase scheduleRule;

        /// <summary>
        /// A job's schedule.
        /// </summary>
        public ScheduleBase Schedule
        {
            get => scheduleRule;
            set => scheduleRule = value;
        }

        /// <summary>
        /// A description of interval schedule
        /// </summary>
        public string Description => Schedule.Description;

        /// <summary>
        /// A description of parameter.
        /// </summary>
        public string ParameterDescription
        {
            get { 
                // Parameter values are joined with ';'. For example, values "a" and "b" give
                // "a;b", and an empty collection gives an empty string.
                var seq = _parameters.Select(p => p.StringValue);
                return String.Join(";", seq);
            }
        }

        internal string _projectPath;
        /// <summary>
        /// The path to the project to execute.
        /// </summary>
        public string ProjectPath
        {
            get => _projectPath;
            set
            {
                _projectPath = value;
                changedEvent.Trigger(this, new PropertyChangedEventArgs("ProjectPath"));
            }
        }

        internal string _note;
        /// <summary>
        /// A user's note for the task.
        /// </summary>
        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(Note)));
            }
        }

        internal bool _promptParameters;
        /// <summary>
        /// True if the user should be prompted to edit parameters
        /// before the task is run. 
        /// </summary>
        public bool PromptParameters
        {
            get => _promptParameters;
            set
            {
                _promptParameters = value;
                changedEvent.Trigger(this,
                    new PropertyChangedEventArgs(nameof(PromptParameters)));
            }
        }

        internal bool _closeOnSuccess;
        /// <summary>
        /// If true the running project is closed when
        /// the task succesfully completes.
        /// </summary>
        public bool CloseOnSuccess
        {
            get => _closeOnSuccess;
            set
            {
                _closeOnSuccess = value;
                changedEvent.Trigger(this,
                    new PropertyChangedEventArgs(nameof(CloseOnSuccess)));
            }
        }

        internal bool _isGetTriggerEnabled;
        /// <summary>
        /// If true the task will respond to file system 
        /// [GET] triggers. 
        /// </summary>
        public bool IsGetTriggerEnabled
        {
            get => _isGetTriggerEnabled;
            set
            {
                _isGetTriggerEnabled = value;
                changedEvent.Trigger(this,
                    new PropertyChangedEventArgs(nameof(IsGetTriggerEnabled)));
            }
        }

        /// <summary>
        /// The project's file name without suffix.
        /// </summary>
        public string ProjectName
        {
            get
            {
                // This is derived from the path every time it is read and raises no change event
                // of its own. Views that show it refresh only when ProjectPath changes.
                return Path.GetFileNameWithoutExtension(_projectPath);
            }
        }


        internal FSharpOption<Guid> _runSessionId;
        /// <summary>
        /// When the task last ran, it created a Morph.Server.Sdk
        /// JobExecution with an ID. (To identify log messages.)
        /// </summary>
        public FSharpOption<Guid> JobExecutionId => _runSessionId;

        internal FSharpOption<CancellationTokenSource> tokenSource;

        /// <summary>
        /// A job's parameters.
        /// </summary>
        public JobParameterCollection Parameters
        {
            get => _parameters;
            set
            {
                _parameters = value;
                changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(Parameters)));
            }
        }

        internal bool _showResultTable;
        /// <summary>
        /// If true a new results window will open when
        /// the job is executed.
        /// </summary>
        public bool ShowResultTable
        {
            get => _showResultTable;
            set
            {
                _showResultTable = value;
                changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(ShowResultTable)));
            }
        }

        internal string _resultTableName;
        /// <summary>
        /// The name of the results window to open.
        /// </summary>
        public string ResultTableName
        {
            get => _resultTableName;
            set
            {
                _resultTableName = value;
                changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(ResultTableName)));
            }
        }
        /// <summary>
        /// Raises every property whose value depends on the running, disabled, error or schedule
        /// state. Any new property derived from these fields needs to be added here, or bound views
        /// will go stale.
        /// </summary>
        internal void statusChanged()
        {
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(IsRunning)));
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(IsNotRunning)));
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(StatusText)));
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(Status)));
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(TaskStartTime)));
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(IsDisabled)));
        }
        /// <summary>
        /// Implemented explicitly, so subscribers must go through INotifyPropertyChanged. All
        /// notifications are routed through the F# event in changedEvent.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => changedEvent.Publish.AddHandler(value);
            remove => changedEvent.Publish.RemoveHandler(value);
        }

        /// <summary>
        /// The start time is set only while the job is running and cleared when it stops.
        /// TaskExecutionDuration relies on this and returns zero when there is no start time.
        /// </summary>
        internal void setIsRunning(bool trueOrFalse)
        {
            _isRunning = trueOrFalse;
            if (_isRunning)
                _taskStartTime = FSharpOption<DateTime>.Some(DateTime.Now);
            else
                _taskStartTime = null;

            statusChanged();
        }

        /// <summary>
        /// Enable the task. If not running, sets scheduled time.
        /// </summary>
        public void Enable()
        {
            // Rescheduling happens before the disabled flag is cleared and only when the job is
            // idle. A running job keeps its current scheduled time until it is rescheduled later.
            if (!_isRunning) Reschedule();
            _isDisabled = false;

            statusChanged();
        }

        /// <summary>
        /// Disable the task. 
        /// </summary>
        public void Disable()
        {
            // Disabling does not stop a run that is in progress and does not clear the scheduled
            // time. Status reports Running until the run ends and Disabled after that.
            _isDisabled = true;

            statusChanged();
        }

        /// <summary>
        /// Removes the existing logger and replaces it with the new one.
        /// </summary>
        /// <param name="newTaskLogger"></param>
        public void ReplaceLogger(FSharpOption<TaskLogger> newTaskLogger)
        {
            taskLogger = newTaskLogger;
        }

        /// <summary>
        /// Reschedules the task.
        /// </summary>
        public void Reschedule()
        {
            // The next time is calculated from the current local clock, not from the previous
            // scheduled time. A late reschedule therefore moves the next run forward.
            _scheduledTime = Schedule.NextScheduledTime(DateTime.Now);
            changedEvent.Trigger(this, new PropertyChangedEventArgs(nameof(ScheduledTime)));
        }

        /// <summary>
        /// If task is running, attempts to cancel it's execution.
        /// </summary>
        public void Cancel()
        {
            // Does nothing when the job is idle or has no token source. In both cases nothing is
            // logged and no event is raised.
            if (_isRunning)
            {
                if (tokenSource != null)
                {
                    // Only signals the token. The job stays running until its runner calls
                    // setIsRunning(false), and Status shows Stopping until then.
                    tokenSource.Value.Cancel();

                    statusChanged();

                    log(LogRecordType.Info, "Task canceled: attempting to stop.");
                }
            }
        }

        internal void log(LogRecordType recType, string message)
        {
            // When there is no logger, messages are dropped without any error.
            if (taskLogger != null) taskLogger.Value.Log(recType, message);
        }

        /// <summary>
        /// Logs a message to this task's log.
        /// Use to log to this job's log.
        /// </summary>
        public void Log(LogRecordType msgType, string msg) => log(msgType, msg);

        /// <summary>
        /// Returns path to log if one is available for this Job.
        /// </summary>
        /// <returns>Maybe string</returns>
        public FSharpOption<string> GetLogPath()
        {
            if (taskLogger != null)
            {
                var tasklogger = taskLogger.Value;
                return FSharpOption<string>.Some(tasklogger.logFilePath);
            }
            return null;
        }

        /// <summary>
        /// Blank or whitespace-only input clears the status without writing to the log. Any other
        /// input is stored and also logged as a Status record.
        /// </summary>
        public void UpdateRunProjectStatus(string status)
        {
            if (String.IsNullOrWhiteSpace(status))
            {
                RunProjectStatus = null;
                return;
            }

            // Line breaks are stripped and the text is capped at 1000 characters, so the status
            // fits on a single display line and a single log line.
            var strippedDown = Helper.stripv2(ListModule.OfArray(new[] { '\n', '\r' }), status);
            var truncd = Helper.truncate(1000, strippedDown);

            RunProjectStatus = FSharpOption<string>.Some(truncd);
            log(LogRecordType.Status, truncd);
        }


        /// <summary>
        /// Serialize job to XML.
        /// </summary>
        public XDocument XmlSerialize()
        {
            var paramsElement = new XElement(XName.Get("Parameters"));
            foreach (var paramElement in Parameters.Select(p => p.XmlSerialize()))
                paramsElement.Add(paramElement);

            var taskElement = new XElement(XName.Get("Task"),
                new XElement(XName.Get("TordaNixProject"),
                    new XElement(XName.Get("ProjectPath"), _projectPath),
                    paramsElement));

            var jobTag =
                new XElement(XName.Get("Job"), new XAttribute(XName.Get("Version"), 3), new XAttribute(XName.Get("GenerateReport"), GenerateReport),
                    new XElement(XName.Get("ID"), ID.ToString()), taskElement,
                        new XElement(XName.Get("Note"), _note),
                        new XElement(XName.Get("IsDisabled"), _isDisabled),
                        new XElement(XName.Get("IsGetTriggerEnabled"), _isGetTriggerEnabled),
                        new XElement(XName.Get("PromptParameters"), _promptParameters),
                        new XElement(XName.Get("CloseOnSuccess"), _closeOnSuccess),
                        new XElement(XName.Get("ShowResultTable"), _showResultTable),
                        new XElement(XName.Get("ResultTableName"), _resultTableName),
                        new XElement(XName.Get("Schedule"), Schedule.XmlSerialize()));

            return new XDocument(jobTag);
        }

        /// <summary>
        /// Deserialize job from xml.
        /// </summary>
        public static Job XmlDeSerialize(string spaceName, TaskLoggerBuilder taskLoggerBuilder, XDocument xdoc)
        {
            var jobRoot = xdoc.Element(XName.Get("Job"));
            var id = Guid.Parse(jobRoot.Element(XName.Get("ID")).Value);
            // Only the first child of Schedule is used. An empty Schedule element throws an index
            // exception here.
            var scheduleElement = jobRoot.Element(XName.Get("Schedule"))
                                    .Elements()
                                    .ToArray()[0];

            Job job;
            // The element name chooses the schedule type. Each name here has to match what that
            // schedule's XmlSerialize writes, and a new schedule type needs its own case.
            switch (scheduleElement.Name.LocalName)
            {
                case "NoSchedule":
                    job = buildFrom<NoSchedule>(spaceName, taskLoggerBuilder, id,
                        scheduleElement, new NoScheduleFactory());
                    break;
                case "OnceSchedule":
                    job = buildFrom<OnceSchedule>(spaceName, taskLoggerBuilder, id,
                        scheduleElement, new OnceScheduleFactory());
                    break;
                case "HourlySchedule":
                    job = buildFrom<HourlySchedule>(spaceName, taskLoggerBuilder, id,
                        scheduleElement, new HourlyScheduleFactory());
                    break;
                case "DailySchedule":
                    job = buildFrom<DailySchedule>(spaceName, taskLoggerBuilder, id,
                        scheduleElement, new DailyScheduleFactory());
                    break;
                case "ContinuousSchedule":
                    job = buildFrom<ContinuousSchedule>(spaceName, taskLoggerBuilder, id,
                        scheduleElement, new ContinuousScheduleFactory());
                    break;
                case "MonthlySchedule":
                    job = buildFrom<MonthlySchedule>(spaceName, taskLoggerBuilder, id,
                            scheduleElement, new MonthlyScheduleFactory());
                    break;
                default:
                    throw new Exception("Unknown schedule.");
            }

            var taskElement = jobRoot.Element(XName.Get("Task"));
            // Only the first child of Task is read, and TordaNixProject is the only task kind that
            // is accepted.
            var taskDescription = taskElement.Elements().ToArray()[0];
            switch (taskDescription.Name.LocalName)
            {
                case "TordaNixProject":
                    job.ProjectPath = taskDescription.Element(XName.Get("ProjectPath")).Value;

                    // Parameters are added to the collection the job was built with, after the
                    // schedule has been set up. Each Parameter element is passed to Add as it is.
                    foreach (var p in taskDescription
                        .Element(XName.Get("Parameters"))
                        .Elements(XName.Get("Parameter")))
                        job.Parameters.Add(p);
                    break;
                default:
                    throw new Exception($"Unknown task : {taskDescription.Name.LocalName}");
            }

            // Optional elements default to an empty string or false when missing, so older files
            // still load. GenerateReport is required, and a missing attribute throws at .Value.
            job.Note = Helper.xValueOrEmptyString(jobRoot.Element(XName.Get("Note")));
            job.IsGetTriggerEnabled = 
                    Helper.xValueOrFalse(jobRoot.Element(XName.Get("IsGetTriggerEnabled")));
            job.PromptParameters =
                    Helper.xValueOrFalse(jobRoot.Element(XName.Get("PromptParameters")));
            job.GenerateReport = 
                    XmlConvert.ToBoolean(jobRoot.Attribute(XName.Get("GenerateReport")).Value);
            job.CloseOnSuccess = 
                    Helper.xValueOrFalse(jobRoot.Element(XName.Get("CloseOnSuccess")));
            job.ShowResultTable = 
                    Helper.xValueOrFalse(jobRoot.Element(XName.Get("ShowResultTable")));
            job.ResultTableName =
                    Helper.xValueOrEmptyString(jobRoot.Element(XName.Get("ResultTableName")));
            // Disable is called last, after every other setting has been applied. Disable raises
            // statusChanged, so the loaded job reports Disabled straight away.
            if (Helper.xValueOrFalse(jobRoot.Element(XName.Get("IsDisabled")))) job.Disable();

            return job;
        }

        /// <summary>
        /// Deserialize a job from the file in the a path.
        /// </summary>
        public static Job Read(string fileName, string spaceName, TaskLoggerBuilder taskLoggerBuilder, Converter.JobConversionFactory jobConvertor)
            => XmlDeSerialize(spaceName, taskLoggerBuilder, jobConvertor.Convert(XDocument.Load(fileName)));
    }
}
