using System;

/// <summary>
/// The timer tick and the subscription of the day change: a tick that finds a date other than the last one seen
/// keeps the new date and raises the handlers once.
/// </summary>
internal static partial class DayChangeWatcher
{
    public static void AddDayChangedHandler(EventHandler handler)
    {
        _dateChanged += handler;
    }

    private static void PeriodicCheck(object? sender, EventArgs e)
    {
        DateTime today = DateTime.Now.Date;
        if (today == _lastDate)
            return;
        _lastDate = today;
        _dateChanged?.Invoke(null, EventArgs.Empty);
    }
}
