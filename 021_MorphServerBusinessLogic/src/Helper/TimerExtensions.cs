using System;
using System.Threading;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Timer changes that a disposal racing with them (the service stopping) does not break.
    /// </summary>
    public static class TimerExtensions
    {
        /// <summary>
        /// Changes the timer; a timer already disposed is left as it is and false is returned.
        /// </summary>
        public static bool ChangeIfNotDisposed(this Timer timer, int dueTime, int period)
        {
            try
            {
                return timer.Change(dueTime, period);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <inheritdoc cref="ChangeIfNotDisposed(Timer, int, int)"/>
        public static bool ChangeIfNotDisposed(this Timer timer, TimeSpan dueTime, TimeSpan period)
        {
            try
            {
                return timer.Change(dueTime, period);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
