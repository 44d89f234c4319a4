/// <summary>
/// Wraps an integer together with the managed thread ID of the thread that constructed it.
/// </summary>
internal static class ThreadBound {
  internal sealed class ThreadBoundValue : ValueBase<int>, IValueHolder, IValueSource<int>, IThreadBound, IRecord
  {
    private int value;
    private int state;
    private int threadId;
    private int current;
    public int Priority;
    [System.Diagnostics.DebuggerHidden()]
    public ThreadBoundValue(int value) {
      this.value = value;
      // The thread ID is captured once at construction, while state, current and Priority keep
      // their default of zero.
      threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
    }
  }
}
