using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;

/// <summary>
/// Base of the parts of a scheduled job that are persisted to xml.
/// </summary>
abstract class JobNodeBase : IXmlPersistable, INotifyPropertyChanged
{
    /// <summary>
    /// Holds the job to which this instance belongs.
    /// </summary>
    private readonly ScheduledJob m_parent_job;

    /// <summary>
    /// Gets the job to which this instance belongs.
    /// </summary>
    /// <value>The job.</value>
    public ScheduledJob Job
    {
        // The job is fixed at construction because the property has only an init accessor and the
        // field is readonly.
        get { return m_parent_job; }
        init { m_parent_job = value; }
    }

    /// <summary>
    /// Gets a human readable name for this instance.
    /// </summary>
    /// <value>The name of the display.</value>
    public abstract string DisplayName { get; }
    /// <summary>
    /// Gets a human readable path for this instance.
    /// </summary>
    /// <value>The display path.</value>
    public abstract string DisplayPath { get; }

    /// <summary>
    /// Gets the job parameter type.
    /// </summary>
    /// <value>The job parameter type.</value>
    public virtual Type JobParameterType
    {
        // Subclasses override this when their job parameters are not NameValueSetting.
        get { return typeof(NameValueSetting); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JobNodeBase"/> class.
    /// </summary>
    /// <param name="parentJob">The parent job.</param>
    public JobNodeBase(ScheduledJob parentJob)
    {
        // The parent job is not checked, so a null job is stored as it is.
        this.Job = parentJob;
    }

    /// <summary>
    /// Reads this instance from an element.
    /// </summary>
    /// <param name="e">The element.</param>
    public abstract void Read(System.Xml.Linq.XElement e);
    /// <summary>
    /// Saves this instance to an element.
    /// </summary>
    /// <param name="p">The base path of a file.</param>
    /// <returns>System.Xml.Linq.XElement.</returns>
    public abstract System.Xml.Linq.XElement Save(string p);
    /// <summary>
    /// Makes a copy of this node that belongs to job p and not to the current job.
    /// </summary>
    public abstract JobNodeBase CloneForJob(ScheduledJob p);

    /// <summary>
    /// A new, empty node of the kind the job's task type names, belonging to the job.
    /// </summary>
    public static JobNodeBase New(ScheduledJob job, ScriptKind kind)
        => kind == ScriptKind.PythonScript ? new PythonScriptStep(job) : new ProjectReference(job);
    public abstract Project GetProject();

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion
}
