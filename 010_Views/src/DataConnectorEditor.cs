using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;

/// <summary>
/// Base for data connector editors: holds the connector, a busy flag, credential settings and the
/// message, change, state and applied events.
/// </summary>
internal abstract class DataConnectorEditor : UserControl
{
    private DataConnectorBase? dataConnector;
    private bool isBusy;
    private StringEventHandler? messageHandler;
    private EventHandler? changedHandler;
    private EventHandler? stateChangedHandler;
    private EventHandler? appliedHandler;

    /// <summary>
    /// Shows the properties of the data connector linked to this control.
    /// </summary>
    public abstract void ShowProperties();

    /// <summary>
    /// Checks whether the information contained within the control is valid.
    /// </summary>
    /// <returns>True if the information is valid</returns>
    public abstract bool Validate();

    /// <summary>
    /// Saves all current information contained within the control as properties of the
    /// connected data connector.
    /// </summary>
    public abstract void Apply();

    /// <summary>
    /// Starts with default credential settings so GetContextHelper never returns null before a
    /// value is set.
    /// </summary>
    private CredentialSettings contextHelper = CredentialSettings.CreateDefault();

    protected DataConnectorEditor()
    {
    }

    /// <summary>
    /// Gets or sets the data connector driver.
    /// </summary>
    public DataConnectorBase? DataConnector
    {
        get => this.dataConnector;
        set => this.dataConnector = value;
    }

    /// <summary>
    /// The busy flag only records what SetBusy last stored; nothing here reads it.
    /// </summary>
    public bool IsBusy()
    {
        return this.isBusy;
    }
    public void SetBusy(bool isBusy)
    {
        this.isBusy = isBusy;
    }

    public CredentialSettings GetContextHelper()
    {
        return this.contextHelper;
    }
    public void SetContextHelper(CredentialSettings value)
    {
        this.contextHelper = value;
    }

    /// <summary>
    /// Hook for subclasses; the base does nothing.
    /// </summary>
    public virtual void OnLoaded()
    {
    }

    /// <summary>
    /// Tests the connector's testable function.
    /// </summary>
    public virtual Task Test()
    {
        if (this.CanTest)
        {
            Loggers.Ui.Warning(ResourceStrings.ResolveString(548588288), this.GetType().Name);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets a value indicating whether the control can be tested.
    /// </summary>
    public virtual bool CanTest => false;

    /// <summary>
    /// Cancels any ongoing operations.
    /// </summary>
    public virtual void Cancel()
    {
    }

    public virtual void OnClosed()
    {
    }

    /// <summary>
    /// Gets the window the control is currently displayed within.
    /// </summary>
    /// <returns>The containing window.</returns>
    public System.Windows.Window GetOwnerWindow()
    {
        // Null while the control is not inside a window.
        return System.Windows.Window.GetWindow(this);
    }

    protected string Localize(string message)
    {
        return Localizer.Localize(this, message);
    }

    /// <summary>
    /// These handler lists stand in for events; removing a handler that was never added does
    /// nothing.
    /// </summary>
    public void AddMessageHandler(StringEventHandler handler)
    {
        this.messageHandler += handler;
    }

    public void RemoveMessageHandler(StringEventHandler handler)
    {
        this.messageHandler -= handler;
    }

    public void AddChangedHandler(EventHandler handler)
    {
        this.changedHandler += handler;
    }

    public void RemoveChangedHandler(EventHandler handler)
    {
        this.changedHandler -= handler;
    }

    public void AddStateChangedHandler(EventHandler handler)
    {
        this.stateChangedHandler += handler;
    }

    public void RemoveStateChangedHandler(EventHandler handler)
    {
        this.stateChangedHandler -= handler;
    }

    public void AddAppliedHandler(EventHandler handler)
    {
        this.appliedHandler += handler;
    }

    public void RemoveAppliedHandler(EventHandler handler)
    {
        this.appliedHandler -= handler;
    }

    protected virtual void OnMessage(StringEventArgs e)
    {
        this.messageHandler?.Invoke(this, e);
    }

    protected virtual void OnChanged(EventArgs e)
    {
        this.changedHandler?.Invoke(this, e);
    }

    /// <summary>
    /// Internal, so code outside the editor can raise the state change, always with empty event
    /// args.
    /// </summary>
    internal virtual void OnStateChanged()
    {
        this.stateChangedHandler?.Invoke(this, EventArgs.Empty);
    }

    protected virtual void OnApplied(EventArgs e)
    {
        this.appliedHandler?.Invoke(this, e);
    }
}
