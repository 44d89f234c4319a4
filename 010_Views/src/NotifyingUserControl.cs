/*
 * A base WPF UserControl that gives derived editors three notifications: content changed, state
 * changed and error raised. They are kept in private delegate fields with explicit add and remove
 * methods instead of C# events. Subscribing and unsubscribing use a lock-free compare-and-swap
 * loop, so concurrent callers do not lose each other's handlers. Derived classes raise the
 * notifications through the protected virtual On* methods and can override the load, unload and
 * description hooks, which do nothing by default.
 */
using System;
using System.Threading;
using System.Windows.Controls;

internal abstract class NotifyingUserControl : UserControl
{
    /// <summary>
    /// Plain delegate fields; outside code can reach them only through the Add and Remove methods
    /// below.
    /// </summary>
    private EventHandler ContentChanged;
    private EventHandler StateChanged;
    private ErrorEventHandler ErrorRaised;

    protected NotifyingUserControl()
    {
    }

    public virtual void OnLoaded() { }
    public virtual void OnUnloaded() { }
    public virtual string GetDescription() => string.Empty;

    /// <summary>
    /// Reads the current list, builds a combined list, and swaps it in only if the field still
    /// holds what was read. If another thread changed it in between, CompareExchange returns that
    /// newer value and the loop retries from it.
    /// </summary>
    public void AddContentChanged(EventHandler value)
    {
        EventHandler handler = ContentChanged;
        EventHandler comparand;
        do
        {
            comparand = handler;
            EventHandler value1 = (EventHandler)Delegate.Combine(comparand, value);
            handler = Interlocked.CompareExchange(ref ContentChanged, value1, comparand);
        } while (handler != comparand);
    }

    /// <summary>
    /// Same swap loop; removing a handler that was never added leaves the list unchanged, so the
    /// first attempt ends the loop.
    /// </summary>
    public void RemoveContentChanged(EventHandler value)
    {
        EventHandler handler = ContentChanged;
        EventHandler comparand;
        do
        {
            comparand = handler;
            EventHandler value1 = (EventHandler)Delegate.Remove(comparand, value);
            handler = Interlocked.CompareExchange(ref ContentChanged, value1, comparand);
        } while (handler != comparand);
    }

    public void AddStateChanged(EventHandler value)
    {
        EventHandler handler = StateChanged;
        EventHandler comparand;
        do
        {
            comparand = handler;
            EventHandler value1 = (EventHandler)Delegate.Combine(comparand, value);
            handler = Interlocked.CompareExchange(ref StateChanged, value1, comparand);
        } while (handler != comparand);
    }

    public void RemoveStateChanged(EventHandler value)
    {
        EventHandler handler = StateChanged;
        EventHandler comparand;
        do
        {
            comparand = handler;
            EventHandler value1 = (EventHandler)Delegate.Remove(comparand, value);
            handler = Interlocked.CompareExchange(ref StateChanged, value1, comparand);
        } while (handler != comparand);
    }

    public void AddErrorRaised(ErrorEventHandler value)
    {
        ErrorEventHandler errorEventHandler = ErrorRaised;
        ErrorEventHandler comparand;
        do
        {
            comparand = errorEventHandler;
            ErrorEventHandler value1 = (ErrorEventHandler)Delegate.Combine(comparand, value);
            errorEventHandler = Interlocked.CompareExchange(ref ErrorRaised, value1, comparand);
        } while (errorEventHandler != comparand);
    }

    public void RemoveErrorRaised(ErrorEventHandler value)
    {
        ErrorEventHandler errorEventHandler = ErrorRaised;
        ErrorEventHandler comparand;
        do
        {
            comparand = errorEventHandler;
            ErrorEventHandler value1 = (ErrorEventHandler)Delegate.Remove(comparand, value);
            errorEventHandler = Interlocked.CompareExchange(ref ErrorRaised, value1, comparand);
        } while (errorEventHandler != comparand);
    }

    protected virtual void OnContentChanged(EventArgs e)
    {
        // The null-conditional reads the field once, so a handler removed during the call can
        // still receive this raise.
        ContentChanged?.Invoke(this, e);
    }

    protected virtual void OnStateChanged(EventArgs e)
    {
        StateChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps the exception and message into ExceptionEventArgs2 so that overrides of the args
    /// overload see every error.
    /// </summary>
    protected virtual void OnErrorRaised(Exception ex, string message)
    {
        OnErrorRaised(new ExceptionEventArgs2(ex, message));
    }

    protected virtual void OnErrorRaised(ExceptionEventArgs2 e)
    {
        ErrorRaised?.Invoke(this, e);
    }
}
