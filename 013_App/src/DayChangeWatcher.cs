/*
 * Keeps the date last seen and a date-changed handler; its static constructor creates a timer that
 * calls PeriodicCheck.
 */
using System;

internal static partial class DayChangeWatcher
{
    private static DateTime _lastDate = DateTime.Now.Date;
    private static EventHandler? _dateChanged;

    static DayChangeWatcher()
    {
        ControlFactory.CreateTimer
        (
            500,
            true,
            PeriodicCheck
        );

    }
}
