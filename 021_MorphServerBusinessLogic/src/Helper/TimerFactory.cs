using System;
using System.Threading;
using FSLogicTimer = global::Morph.Server.FSLogic.Interfaces.ITimer;

namespace Morph.Server.BusinessLogic.Helper;

/// <summary>
/// Creates timers on System.Threading.Timer.
/// </summary>
public class TimerFactory : ITimerFactory
{
    public FSLogicTimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
    {
        return new ThreadingTimer(callback, state, dueTime, period);
    }

    private sealed class ThreadingTimer : FSLogicTimer
    {
        private readonly Timer _timer;
        private TimeSpan _period;

        public ThreadingTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            _period = period;
            _timer = new Timer(callback, state, dueTime, period);
        }

        public void Change(TimeSpan dueTime, TimeSpan period)
        {
            _period = period;
            _timer.Change(dueTime, period);
        }

        public void TurnOff() => _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

        public void Trigger() => _timer.Change(TimeSpan.Zero, _period);

        public void Dispose() => _timer.Dispose();
    }
}
