/*
 * Represents a schedulable job that pairs a task definition, chosen by its script kind, with a
 * schedule, a run session, review settings and errors. It derives a status and status text from
 * those values and saves itself to, and restores itself from, an XML document. Setting Schedule or
 * calling Reschedule computes the next time from the current local clock. Changing Session, or
 * setting an Errors list when either the old or the new list is non-empty, raises a state
 * notification. LoadXml must set TaskType before reading the task, because setting TaskType
 * replaces TaskDefinition with a fresh node.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.Engine.RunSession;
using Morph.FSContracts;
using Morph.Scheduler;
using RunSession = Morph.Engine.RunSession.RunSession;


internal sealed partial class ScheduledJob : IJob, INotifyPropertyChanged, ISchedulable<ScheduledJob>, IXmlPersistedJob
{
    #region ID and Names

    /// <summary>
    /// Each new instance gets a fresh ID; LoadXml replaces it with the stored one.
    /// </summary>
    public Guid ID { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Throws while SpaceName is still its empty default, so it is usable only after SetSpaceName
    /// or LoadXml supplies a name; otherwise it reads like "Report (guid) in Main".
    /// </summary>
    public string LongID =>
        !string.IsNullOrEmpty(SpaceName)
            ? $"{DisplayName} ({ID}) in {SpaceName}"
            : throw new Exception($"No space name declared for this job: {ID}");

    /// <summary>
    /// Null until a task type has been set, since TaskDefinition starts null.
    /// </summary>
    public string DisplayName => TaskDefinition?.DisplayName;

    public string DisplayPath => TaskDefinition?.DisplayPath;

    public bool CloseOnSuccess { get; set; } = false;


    /// <summary>
    /// The "D" format gives 32 hex digits in hyphen-separated groups, without braces.
    /// </summary>
    public string IdAsString => ID.ToString("D");

    public string SpaceName { get; private set; } = string.Empty;

    public void SetSpaceName (String spaceName) {
        SpaceName = spaceName;
    }

    #endregion

    public bool RunImmediately { get; set; } = false;

    /// <summary>
    /// Zero when there is no session or its elapsed time is not yet set.
    /// </summary>
    public TimeSpan TaskExecutionDuration => Session != null && OptionExt.IsSome(Session.Elapsed)
        ? Session.Elapsed.Value
        : TimeSpan.Zero;

    #region Task

    /// <summary>
    /// Setting the type builds a new, empty task node of that kind, so any earlier task content is
    /// discarded.
    /// </summary>
    public ScriptKind TaskType
    {
        get => taskType;
        set
        {
            taskType = value;
            TaskDefinition = JobNodeBase.New(this, TaskType);
        }
    }

    public JobNodeBase TaskDefinition
    {
        get => task;
        set => task = value;
    }

    public ProjectReference ProjectTaskDefinition => TaskDefinition as ProjectReference;

    public PythonScriptStep PythonTaskDefinition => TaskDefinition as PythonScriptStep;

    #endregion

    #region Session
    
    public RunSession Session
    {
        get
        {
            return session;
        }
        
        set
        {
            // Assigning the same session again raises no notifications.
            if (Equals(session, value))
            {
                return;
            }

            session = value;
            TriggerPropertyChanged("Session");
            NotifyStateChanged();
        }
    }

    /// <summary>
    /// Without a session, the checks run in this order: disabled, then errors, then a Never time,
    /// then scheduled. A disabled job with errors therefore reports Disabled. With a session, only
    /// its state counts: running, else aborted or cancelling gives Stopping, else Idle.
    /// </summary>
    public JobStatus Status
    {
        get
        {
            if (Session == null)
            {
                return IsDisabled
                    ? JobStatus.Disabled
                    : Errors.Length != 0
                        ? JobStatus.Failed
                        : ScheduledTime.Equals(ScheduledTime.Never)
                            ? JobStatus.Idle
                            : JobStatus.Scheduled;
            }

            if (Session?.State?.IsRunning == true)
            {
                return JobStatus.Running;
            }

            return Session?.State?.IsAborted == true || Session?.State?.IsCancelling == true ? JobStatus.Stopping : JobStatus.Idle;
        }
    }

    public string StatusText
    {
        get
        {
            // The preparing/running flag overrides every other status, even when no session exists
            // yet.
            if (IsPreparingOrRunning)
            {
                return "Running";
            }

            // A custom status from the session is shown only while that session is running.
            if ((Session?.IsRunning ?? false) && Session?.LastCustomStatus != null)
            {
                return Session?.LastCustomStatus.Value;
            }

            if (Status.Equals(JobStatus.Scheduled))
            {
                // A concrete time is formatted as a date; any other schedule kind falls back to
                // its own ToString.
                return ScheduledTime.IsNever
                    ? "Never"
                    : ScheduledTime is ScheduledTime.Time s
                        ? "at " + Helpers.Formatter.date(s.Item, false)
                        : ScheduledTime.ToString();
            }

            if (Status.Equals(JobStatus.Failed))
            {
                return "With Errors";
            }

            return Status.ToString();
        }
    }

    /// <summary>
    /// A plain flag with no change notification; the code that sets it must also refresh any views
    /// that use it.
    /// </summary>
    public bool IsPreparingOrRunning
    {
        get => isPreparingOrRunning;
        set => isPreparingOrRunning = value;
    }

    /// <summary>
    /// Compares against the Cancelling state only, whereas Status also treats an aborted session as
    /// stopping.
    /// </summary>
    public bool IsCancelling => Session?.State?.Equals(RunSessionState.Cancelling) == true;

    public bool IsRunning => Session?.IsRunning == true;

    #endregion

    #region Scheduling

    public ScheduleBase Schedule
    {
        get => schedule;
        // A new schedule gives the job its next time at once (the launcher's repository does not reschedule the jobs
        // it adds or updates, and the scheduler starts a job only at its scheduled time).
        set
        {
            schedule = value;
            Reschedule();
        }
    }

    
    public ScheduledTime ScheduledTime
    {
        get => scheduledTime;
        set => scheduledTime = value;
    }

    public string Description => Schedule.Description;

    /// <summary>
    /// Uses DateTime.Now, so the next time is computed from local time at the moment of the call.
    /// </summary>
    public void Reschedule()
    {
        ScheduledTime = Schedule.NextScheduledTime(DateTime.Now);

        NotifyStateChanged();

        TriggerPropertyChanged("IsDisabled");
    }

    #endregion

    #region Review properties

    public string Note
    {
        get => note;
        set
        {
            note = value;
            TriggerPropertyChanged("Note");
        }
    }

    public bool PromptParameters
    {
        get => _promptParameters;
        set
        {
            _promptParameters = value;
            TriggerPropertyChanged("PromptParameters");
        }
    }

    public JobParameterList Parameters
    {
        get => parameters;
        set
        {
            parameters = value;
            TriggerPropertyChanged("Parameters");
        }
    }

    public bool ShowResultTable
    {
        get => showResultTable;
        set
        {
            showResultTable = value;
            TriggerPropertyChanged("ShowResultTable");
        }
    }

    public StringCollection Tags
    {
        get => tags;
        set
        {
            // The windows give their tag collections other item names; the job keeps the one LoadXml reads them by.
            value.ElementName = tags.ElementName;
            tags = value;
            TriggerPropertyChanged("Tags");
        }
    }

    public Error[] Errors
    {
        get => errors;
        set
        {
            // Notifies only when either the old or the new list is non-empty, so replacing an
            // empty list with another empty list is silent, while replacing one error with none
            // still notifies.
            var count = errors.Length;
            errors = value;
            if (value.Length != 0 || count != 0)
            {
                NotifyStateChanged();
            }
        }
    }
    
    public bool IsDisabled
    {
        get => isDisabled;
        // No notification is raised here; Reschedule raises the IsDisabled change.
        set => isDisabled = value;
    }
    #endregion

    #region Load/Save XML

    public void LoadXml(XDocument doc)
    {
        ID = doc.Root.GetXElementGuidValue("ID");

        // TaskType defaults to Project when the element is missing, and it must be set before the
        // task is read because setting it replaces TaskDefinition.
        TaskType = doc.Root.GetXElementEnumValue("TaskType", ScriptKind.Project);
        TaskDefinition.Read(doc.Root.Element("Task"));

        SpaceName = doc.Root.GetXElementValue("SpaceName", string.Empty);

        IsDisabled = doc.Root.GetXElementBoolValue("IsDisabled", false);
        
        PromptParameters = doc.Root.GetXElementBoolValue("PromptParameters", false);
        
        CloseOnSuccess = doc.Root.GetXElementBoolValue("CloseOnSuccess", false);

        ShowResultTable = doc.Root.GetXElementBoolValue("ShowResultTable", false);

        Note = doc.Root.GetXElementValue("Note", string.Empty);

        // Tags is read even when its element is absent, which ToXml produces for an empty tag
        // list, so Tags.Read then receives null.
        Tags.Read(doc.Root.Element("Tags"));

        if (doc.Root.Element("Steps") != null)
            Steps.Read(doc.Root.Element("Steps"));

        if (doc.Root.Element("LinkedJobs") != null)
            LinkedJobs.Read(doc.Root.Element("LinkedJobs"));

        // The parameters are read with the task's parameter type, so this step depends on the task
        // having been loaded above.
        if (doc.Root.Element("Parameters") != null)
            Parameters.Read(doc.Root.Element("Parameters"), TaskDefinition.JobParameterType);

        if (doc.Root.Element("Schedule") != null)
        {
            // Only the first child element of Schedule matters. If the element is empty or has an
            // unknown name, the current schedule is kept and no reschedule happens.
            var scheduleElement = doc.Root.Element("Schedule")?.Elements().FirstOrDefault();
            switch (scheduleElement?.Name.LocalName)
            {
                case "NoSchedule":
                    // Each assignment goes through the Schedule setter, so the job's next time is
                    // recomputed as soon as the schedule is loaded.
                    Schedule = new NoSchedule();
                    break;
                case "OnceSchedule":
                    Schedule = new OnceScheduleFactory().FromXml(scheduleElement);
                    break;
                case "HourlySchedule":
                    Schedule = new HourlyScheduleFactory().FromXml(scheduleElement);
                    break;
                case "DailySchedule":
                    Schedule = new DailyScheduleFactory().FromXml(scheduleElement);
                    break;
                case "ContinuousSchedule":
                    Schedule = new ContinuousScheduleFactory().FromXml(scheduleElement);
                    break;
                case "MonthlySchedule":
                    Schedule = new MonthlyScheduleFactory().FromXml(scheduleElement);
                    break;
                default:
                    break;
            }
        }
    }

    public XDocument ToXml()
    {
        // The root is "job" with a version attribute, and LoadXml reads child elements only by
        // name, so their order does not matter to it.
        var jobcode = new XElement("job",
                XmlUtil.CreateAttribute("version", LauncherJobVersion.Job));

        var doc = new XDocument(jobcode);
        doc.Root.Add(
            new XElement("ID", ID),
            new XElement("SpaceName", SpaceName),
            new XElement("IsDisabled", IsDisabled),
            new XElement("CloseOnSuccess", CloseOnSuccess),
            new XElement("PromptParameters", PromptParameters),
            new XElement("ShowResultTable", ShowResultTable),
            new XElement("Note", Note),
            new XElement("Schedule", Schedule.XmlSerialize())
        );

        // The four lists are written only when they hold items, and LoadXml skips the same
        // sections when they are absent.
        if (!Tags.IsListNullOrEmpty())
            doc.Root.Add(Tags.Save("Tags"));

        if (!Steps.IsListNullOrEmpty())
            doc.Root.Add(Steps.Save("Steps"));

        if (!LinkedJobs.IsListNullOrEmpty())
            doc.Root.Add(LinkedJobs.Save("LinkedJobs"));

        if (!Parameters.IsListNullOrEmpty())
            doc.Root.Add(Parameters.Save("Parameters"));

        // TaskType is written as its enum name, which LoadXml parses back.
        doc.Root.Add(new XElement("TaskType", TaskType),
            TaskDefinition.Save("Task"));

        return doc;
    }

    #endregion

    #region IJob
    public event PropertyChangedEventHandler PropertyChanged;
    
    public override string ToString() {
        // Returns null when no task definition exists.
        return DisplayName;
    }
    #endregion

    #region Private fields

    /// <summary>
    /// A new job starts with no schedule and a Never time, so its status is Idle until something
    /// else changes.
    /// </summary>
    private ScheduleBase schedule = new NoSchedule();
    private ScheduledTime scheduledTime = ScheduledTime.Never;

    private RunSession session;
    private bool isPreparingOrRunning;

    public ElementCollection<NullParameterEditor> Steps = new ElementCollection<NullParameterEditor>();
    public ElementCollection<JobEntry> LinkedJobs = new ElementCollection<JobEntry>();

    private string note = string.Empty;
    private bool _promptParameters;

    private JobParameterList parameters = new JobParameterList();
    
    private bool showResultTable;
    /// <summary>
    /// The "Tags" element name set here is the one the Tags setter copies onto every replacement
    /// collection.
    /// </summary>
    private StringCollection tags = new StringCollection {ElementName = "Tags"};
    /// <summary>
    /// Starts empty rather than null, so the Errors setter can read the old length on its first
    /// assignment.
    /// </summary>
    private Error[] errors = Array.Empty<Error>();

    private bool isDisabled;

    #endregion

    #region TaskDefinition

    private JobNodeBase task;
    private ScriptKind taskType;
    #endregion
}
