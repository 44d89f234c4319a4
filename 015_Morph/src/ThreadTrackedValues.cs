/*
 * Wraps an int in a nested class that records, at construction, the managed id of the thread that
 * created it.
 */
using System.Diagnostics;
using System.Threading;

internal static class ThreadTrackedValues
{
    internal sealed class ThreadBoundValue : ValueBase<int>, IThreadBound, IValueHolder<int>, ITrackable, IThreadAware
    {
        private int value;
        private int state;
        private int ownerThreadId;
        private int extra;
        public int Tag;

        /// <summary>
        /// The debugger steps over this constructor and its breakpoints don't stop here.
        /// </summary>
        [DebuggerHidden]
        public ThreadBoundValue(int value)
        {
            this.value = value;
            ownerThreadId = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
