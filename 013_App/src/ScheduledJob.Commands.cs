/// <summary>
/// The job commands the launcher window calls: disabling and enabling set IsDisabled and notify the status, as
/// Reschedule does; cancelling cancels the job's run session, if it has one.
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
}
