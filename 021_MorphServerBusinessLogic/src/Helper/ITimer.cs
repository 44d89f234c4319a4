/*
 * Declares a disposable timer whose due time and period can be changed.
 */
using System;

namespace Morph.Server.BusinessLogic.Helper;

public interface ITimer : IDisposable
{
    void Change(TimeSpan dueTime, TimeSpan period);
    void TurnOff();
    void Trigger();
}
