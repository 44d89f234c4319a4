/*
 * Builds timers from a callback, state, delay and period, returning the FSLogic ITimer type.
 */
using System;
using System.Threading;

namespace Morph.Server.BusinessLogic.Helper;

public interface ITimerFactory
{
    global::Morph.Server.FSLogic.Interfaces.ITimer CreateTimer(
        TimerCallback callback,
        object state,
        TimeSpan dueTime,
        TimeSpan period);
}
