using System;
using Morph.CSContracts.Errors;

/// <summary>
/// The job commands the launcher window calls: disabling and enabling set IsDisabled and notify the status, as
/// Reschedule does; cancelling cancels the job's run session, if it has one; refreshing clears its errors.
/// </summary>
internal sealed partial class ScheduledJob
{
    public void Disable()
    {
        IsDisabled = true;
        NotifyStateChanged();
        TriggerPropertyChanged("IsDisabled");
    }

    public void Enable()
    {
        IsDisabled = false;
        NotifyStateChanged();
        TriggerPropertyChanged("IsDisabled");
    }

    public void Cancel()
    {
        Session?.Cancel();
    }

    /// <summary>
    /// Clears the job's errors (the run tab calls it when it discards a run's outcome, at the step where the older
    /// launcher's run tab calls Job.ClearErrors); the status is notified when errors were held.
    /// </summary>
    public void Refresh()
    {
        Errors = Array.Empty<Error>();
    }

    /// <summary>
    /// Puts the job's commands (its steps and its linked jobs) in the repository the job stands in, as
    /// ElementCollection.ScheduleAll does for each command: the commands dialog calls it before its two lists load
    /// them, so that the commands it shows and edits know the repository of the jobs they run.
    /// </summary>
    public void CloneTo(Morph.Scheduler.TasksRepository<ScheduledJob> repository)
    {
        Steps.ScheduleAll(repository);
        LinkedJobs.ScheduleAll(repository);
    }
}
