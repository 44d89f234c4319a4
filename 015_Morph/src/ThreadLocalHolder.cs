/*
 * Defines an int holder that stores its constructor argument and the managed id of the creating
 * thread.
 */
using System.Diagnostics;
using System.Threading;

internal static class ThreadLocalHolder {
  internal sealed class ThreadBoundInt : ValueBase<int>,
    IThreadOwned, IHolder<int>,
    IValueSnapshot, IResettable {
      private int pc, pc2, pcend, current;
      public int ExposedValue;
      [DebuggerHidden]
      public ThreadBoundInt(int a) {
        this.pc  = a;
        // This is read once at construction, so it names the creating thread, not any later
        // caller.
        this.pcend = Thread.CurrentThread.ManagedThreadId;
      }
  }
}
