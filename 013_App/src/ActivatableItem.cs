/*
 * Holds a string tag and an active flag, and calls OnPropertyChanged with the property name only
 * when the flag really changes. The PropertyChanged event has custom add and remove accessors.
 * They keep the handler list in a private delegate field and update it without locks, so
 * subscriptions from several threads are not lost.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// An activatable item that implements INotifyPropertyChanged.
/// </summary>
internal sealed partial class ActivatableItem : System.ComponentModel.INotifyPropertyChanged
{
    string tag = string.Empty;
    public string Tag
    {
        get => this.tag;
        // The Tag setter sends no notification, unlike IsActive.
        set => this.tag = value;
    }

    bool isActive;
    public bool IsActive
    {
        get { return this.isActive; }
        set
        {
            // An unchanged value is ignored, so setting true twice in a row notifies only once.
            if (this.isActive != value)
            {
                this.isActive = value;
                OnPropertyChanged(nameof(this.IsActive));
            }
        }
    }

    /// <summary>
    /// Backing delegate for PropertyChanged. It starts null and holds the combined list of
    /// subscribed handlers.
    /// </summary>
    System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler;

    public ActivatableItem(string tag)
    {
        this.Tag = tag;
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedEventHandler;
            System.ComponentModel.PropertyChangedEventHandler tempHandler;
            do
            {
                tempHandler = handler;
                System.ComponentModel.PropertyChangedEventHandler newHandler = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(tempHandler, value);
                // CompareExchange publishes the combined delegate only if the field still holds
                // the snapshot it was built from. If another thread changed the field meanwhile,
                // the call returns that newer value and the loop retries with it.
                handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEventHandler, newHandler, tempHandler);
            }
            while (handler != tempHandler);
        }
        remove
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChangedEventHandler;
            System.ComponentModel.PropertyChangedEventHandler tempHandler;
            do
            {
                tempHandler = handler;
                // Delegate.Remove returns null when the last handler goes, and returns the list
                // unchanged when the handler was never subscribed.
                System.ComponentModel.PropertyChangedEventHandler newHandler = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(tempHandler, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEventHandler, newHandler, tempHandler);
            }
            while (handler != tempHandler);
        }
    }
}
