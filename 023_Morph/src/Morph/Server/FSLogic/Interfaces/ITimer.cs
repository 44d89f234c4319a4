/*
 * Declares a disposable timer that can be rescheduled, turned off, or triggered.
 */
using System;

namespace Morph.Server.FSLogic.Interfaces;

public interface ITimer : IDisposable
{
    void Change(TimeSpan dueTime, TimeSpan period);

    void TurnOff();

    void Trigger();
}
