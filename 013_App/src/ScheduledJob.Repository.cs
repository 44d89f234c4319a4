using Morph.Scheduler;

/// <summary>
/// The job read again from its repository: the run tab calls Refresh(repository) when it loads the job, so the run
/// sees the job as it was saved (an edit saves a new copy under the job's id, SpaceTasks.UpdateJob).
/// </summary>
internal sealed partial class ScheduledJob
{
    /// <summary>
    /// Takes the settings of the copy the repository holds under this job's id (read from what that copy saves);
    /// the lists that a saved job leaves out when they are empty are cleared first.
    /// </summary>
    public void Refresh(TasksRepository<ScheduledJob> repository)
    {
        ScheduledJob stored = repository.SpaceTasks.GetJobById(ID);
        if (stored != null && stored != this)
        {
            Steps.Clear();
            LinkedJobs.Clear();
            Parameters.Clear();
            LoadXml(stored.ToXml());
        }
    }
}
