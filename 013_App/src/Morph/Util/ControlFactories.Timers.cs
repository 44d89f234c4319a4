using System;
using System.Windows.Threading;

namespace Morph.Util
{
    internal static partial class ControlFactories
    {
        /// <summary>
        /// A dispatcher timer that ticks every <paramref name="intervalMilliseconds"/> into <paramref name="tick"/>;
        /// started at once when <paramref name="start"/> is true, otherwise left for the caller to start.
        /// </summary>
        public static DispatcherTimer CreateDispatcherTimer(int intervalMilliseconds, bool start, EventHandler tick)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMilliseconds) };
            timer.Tick += tick;
            if (start)
                timer.Start();
            return timer;
        }
    }
}
