/*
 * Base class for wizard pages. Subclasses override the button flags, Validate, Apply and MoveNext
 * or MoveNextAsync, and so decide what the wizard shows and which page follows. A shared
 * PurchaseState and a link to the previous page are handed in from outside through setters. Five
 * notifications are kept in plain delegate fields whose Add and Remove methods update them with a
 * lock-free compare-and-swap loop. The protected On methods raise them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Morph.CSContracts;

[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
[SuppressMessage("Style", "IDE0040:Add accessibility modifiers")]
abstract class WizardPage : UserControl
{
    #region Private Fields
    /// <summary>
    /// Shared across pages and assigned by whoever drives the wizard; a page does not create it.
    /// </summary>
    private PurchaseState _wizardState;
    /// <summary>
    /// Back-navigation link, only stored and returned here.
    /// </summary>
    private WizardPage _previousPage;
    /// <summary>
    /// Held as fields rather than C# events, so the Add and Remove methods below are the only way
    /// to subscribe.
    /// </summary>
    private ObjectEventHandler<WizardPage> _pageChanged;
    private EventHandler _activated;
    private EventHandler _deactivated;
    private EventHandler _finished;
    private EventHandler _cancelled;
    #endregion
    #region Constructors

    protected WizardPage()
    {
    }

    #endregion
    #region Properties

    public virtual bool HasBackButton
    {
        get
        {
            return false;
        }
    }
    public virtual bool HasNextButton
    {
        get
        {
            return false;
        }
    }

    public virtual bool IsAsync
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// The resolved resource string is passed through LocalizeText, so subclasses overriding this
    /// skip that step unless they call it.
    /// </summary>
    public virtual string NextButtonText
    {
        get
        {
            return LocalizeText(ResourceStrings.ResolveString(548416241));
        }
    }

    public virtual void ShowProperties()
    {
    }

    public virtual bool Validate()
    {
        return true;
    }

    public virtual void Apply()
    {
    }

    /// <summary>
    /// Null means the base page has no next page.
    /// </summary>
    public virtual WizardPage MoveNext()
    {
        return null;
    }

    public virtual Task<WizardPage> MoveNextAsync()
    {
        // Returns a null Task reference, not a task whose result is null, so this cannot be
        // awaited directly on a page that does not override it.
        return null;
    }

    public PurchaseState GetWizardState()
    {
        return this._wizardState;
    }

    public void SetWizardState(PurchaseState wizardState)
    {
        this._wizardState = wizardState;
    }

    public WizardPage GetPreviousPage()
    {
        return this._previousPage;
    }

    public void SetPreviousPage(WizardPage previousPage)
    {
        this._previousPage = previousPage;
    }


    public virtual bool CanMoveNext
    {
        get
        {
            return true;
        }
    }

    #endregion
    #region Events

    /// <summary>
    /// Delegates are immutable, so Combine builds a new list. CompareExchange installs it only if
    /// the field still holds the list it was built from; otherwise the loop retries with the value
    /// another thread stored. A null value leaves the list unchanged.
    /// </summary>
    public void AddPageChanged(ObjectEventHandler<WizardPage> value)
    {
        ObjectEventHandler<WizardPage> current = _pageChanged;
        ObjectEventHandler<WizardPage> expected;
        do
        {
            expected = current;
            ObjectEventHandler<WizardPage> updated = (ObjectEventHandler<WizardPage>)Delegate.Combine(expected, value);
            current = Interlocked.CompareExchange(ref _pageChanged, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same loop as AddPageChanged. Delegate.Remove drops the last matching entry, leaves the list
    /// unchanged when there is no match, and yields null when the last handler goes.
    /// </summary>
    public void RemovePageChanged(ObjectEventHandler<WizardPage> value)
    {
        ObjectEventHandler<WizardPage> current = _pageChanged;
        ObjectEventHandler<WizardPage> expected;
        do
        {
            expected = current;
            ObjectEventHandler<WizardPage> updated = (ObjectEventHandler<WizardPage>)Delegate.Remove(expected, value);
            current = Interlocked.CompareExchange(ref _pageChanged, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as AddPageChanged, applied to the activated handlers.
    /// </summary>
    public void AddActivated(EventHandler value)
    {
        EventHandler current = _activated;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
            current = Interlocked.CompareExchange(ref _activated, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as RemovePageChanged, applied to the activated handlers.
    /// </summary>
    public void RemoveActivated(EventHandler value)
    {
        EventHandler current = _activated;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
            current = Interlocked.CompareExchange(ref _activated, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as AddPageChanged, applied to the deactivated handlers.
    /// </summary>
    public void AddDeactivated(EventHandler value)
    {
        EventHandler current = _deactivated;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
            current = Interlocked.CompareExchange(ref _deactivated, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as RemovePageChanged, applied to the deactivated handlers.
    /// </summary>
    public void RemoveDeactivated(EventHandler value)
    {
        EventHandler current = _deactivated;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
            current = Interlocked.CompareExchange(ref _deactivated, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as AddPageChanged, applied to the finished handlers.
    /// </summary>
    public void AddFinished(EventHandler value)
    {
        EventHandler current = _finished;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
            current = Interlocked.CompareExchange(ref _finished, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as RemovePageChanged, applied to the finished handlers.
    /// </summary>
    public void RemoveFinished(EventHandler value)
    {
        EventHandler current = _finished;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
            current = Interlocked.CompareExchange(ref _finished, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as AddPageChanged, applied to the cancelled handlers.
    /// </summary>
    public void AddCancelled(EventHandler value)
    {
        EventHandler current = _cancelled;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
            current = Interlocked.CompareExchange(ref _cancelled, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same retry loop as RemovePageChanged, applied to the cancelled handlers.
    /// </summary>
    public void RemoveCancelled(EventHandler value)
    {
        EventHandler current = _cancelled;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
            current = Interlocked.CompareExchange(ref _cancelled, updated, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// The field is read once by the null-conditional call, so a concurrent removal cannot turn it
    /// null between the check and the call; with no handlers nothing happens.
    /// </summary>
    protected virtual void OnPageChanged(ObjectEventArgs<WizardPage> e)
    {
        _pageChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps the page in event args and goes through the overload above, so an override of that one
    /// also covers this path.
    /// </summary>
    protected virtual void OnPageChanged(WizardPage page)
    {
        OnPageChanged(new ObjectEventArgs<WizardPage>(page));
    }

    protected virtual void OnActivated(EventArgs e)
    {
        _activated?.Invoke(this, e);
    }

    protected virtual void OnDeactivated(EventArgs e)
    {
        _deactivated?.Invoke(this, e);
    }

    protected virtual void OnFinished(EventArgs e)
    {
        _finished?.Invoke(this, e);
    }

    protected virtual void OnCancelled(EventArgs e)
    {
        _cancelled?.Invoke(this, e);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Hands the text to the localizer with this page as context.
    /// </summary>
    protected string LocalizeText(string text)
    {
        return Morph.CSContracts.Localization.Localizer.Localize(this, text);
    }
    #endregion
}
