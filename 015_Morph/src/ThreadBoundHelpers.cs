/// <summary>
/// Nests an int type whose constructor stores the initial value as its interval and records the ID
/// of the thread that creates it.
/// </summary>
internal static class ThreadBoundHelpers
{
  internal sealed class ThreadBoundInt : ThreadBoundBase<int>, IOwnedResource, IValueSource<int>, IStateful, IIdentified
  {
    private int _interval;
    private int _timeout;
    private int _ownerThreadId;
    private int _received;
    public int sequence;
    [System.Diagnostics.DebuggerHiddenAttribute]
    public ThreadBoundInt(int initial)
    {
      this._interval = initial;
      // The owner is whichever thread runs this constructor.
      this._ownerThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
    }
  }
}
