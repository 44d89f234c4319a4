/// <summary>
/// Declares an entry type that keeps an integer state passed to its constructor, plus value fields,
/// and records the managed thread id of the thread that built it.
/// </summary>
internal static class ThreadAffineEntries {
    internal sealed class ThreadAffineEntry : EntryBase<int>, IEntryState, IEntryValue<int>, IThreadBound, IEntryMarker {
        private int state;
        private int current;
        private int initialThreadId;
        private int secondaryValue;
        public int PublicValue;
        [System.Diagnostics.DebuggerHiddenAttribute]
        public ThreadAffineEntry(int state) {
            this.state = state;
            // Taken from the thread running this constructor, not from any thread that later uses
            // the entry.
            initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }
    }
}
