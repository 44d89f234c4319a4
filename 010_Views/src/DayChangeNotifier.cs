/*
 * Raises dayChanged when the local date moves past the stored date. A timer started in the static
 * constructor polls it, and the stored date is updated only after handlers have run.
 */
using System;

internal static class DayChangeNotifier
{
	private static DateTime currentDate;
	private static EventHandler? dayChanged;

	static DayChangeNotifier()
	{
		currentDate = DateTime.Now.Date;
		ControlFactory.CreateTimer(500, true, OnTimerTick);
	}

	private static void OnTimerTick(object? sender, EventArgs e)
	{
		if (currentDate != DateTime.Now.Date)
		{
			OnDayChanged(EventArgs.Empty);
			currentDate = DateTime.Now.Date;
		}
	}

	public static void AddDayChanged(EventHandler handler)
	{
		dayChanged += handler;
	}

	public static void RemoveDayChanged(EventHandler handler)
	{
		dayChanged -= handler;
	}

	private static void OnDayChanged(EventArgs e)
	{
		dayChanged?.Invoke(null, e);
	}
}
