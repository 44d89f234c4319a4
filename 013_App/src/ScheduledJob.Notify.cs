using System.ComponentModel;

internal sealed partial class ScheduledJob
{
    private void TriggerPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// The status and its text are computed from the session, errors, schedule and flags, so both are notified.
    /// </summary>
    public void NotifyStateChanged()
    {
        TriggerPropertyChanged(nameof(Status));
        TriggerPropertyChanged(nameof(StatusText));
    }
}
