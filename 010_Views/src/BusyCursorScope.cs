using System;
using System.Threading.Tasks;
using System.Windows.Input;

/// <summary>
/// Use the UI 'wait' cursor when this object is instantiated, for a specified time. If the object is
/// disposed of before the time is over, then don't bother waiting. This is so that brief activities
/// don't flicker the cursor on and off, or laggish activities can ignore this.
/// </summary>
public sealed class BusyCursorScope : IDisposable
{
    /// <summary>
    /// The override cursor is shown only if the scope is still open after the delay, by default 600
    /// ms.
    /// </summary>
    private readonly Cursor cursor;
    private readonly TimeSpan wait;

    /// <summary>
    /// Static, so at most one scope owns Mouse.OverrideCursor at a time; other scopes never touch
    /// it.
    /// </summary>
    private static BusyCursorScope instance;
    /// <summary>
    /// This lock belongs to each instance, so it does not serialise access to the shared static
    /// between different scopes.
    /// </summary>
    private readonly object lock_object = new object();
    private bool disposed;

    private BusyCursorScope(Cursor cursor, TimeSpan wait)
    {
        this.cursor = cursor;
        this.wait = wait;

        // Not awaited; the constructor returns at once and the cursor is applied later, after the
        // delay.
        UseWaitCursor_Async();
    }
    public static BusyCursorScope Begin()
    {
        return new BusyCursorScope(Cursors.Wait, TimeSpan.FromMilliseconds(600));
    }
    private async Task UseWaitCursor_Async()
    {
        await Task.Delay(wait);

        ApplyCursor();
    }
    public void ApplyCursor()
    {
        // Don't allow an interloper to lock out instances of this object.
        lock (lock_object)
        {
            if (disposed) { return; } // Dispose() was called before this task normally returned.
            if (instance != null) { return; } // Something else is already using it.

            instance = this;
            System.Windows.Input.Mouse.OverrideCursor = cursor;
        }
    }
    public void Dispose()
    {
        // Cadence the locks here the same as in ApplyCursor().
        lock (lock_object)
        {
            // Only release it if this object had set the cursor.
            if (ReferenceEquals(instance, this))
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                instance = null;
            }

            // Set even when this scope never owned the cursor, so a later ApplyCursor call does
            // nothing.
            disposed = true;
        }
    }
}
