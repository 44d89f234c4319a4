/// <summary>
/// Holds an int together with the managed thread id of the thread that constructed it, while the
/// other counters and Marker start at zero.
/// </summary>
internal static class ThreadAffinity
{
    internal sealed class ThreadBoundValue : u<int>, m, ax<int>, ae, ar
    {
        private int initialValue;

        private int current;

        private int ownerThreadId;

        private int state;

        public int Marker;

        [System.Diagnostics.DebuggerHidden]
        public ThreadBoundValue(int value)
        {
            this.initialValue = value;
            this.ownerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }
}
