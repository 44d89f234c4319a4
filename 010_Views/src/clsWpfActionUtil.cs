/*
 * Base class for pages that edit a ServiceNow command. It keeps the command, exposes its action
 * and first input, and leaves loading properties, loading parameters and applying changes to
 * subclasses. BindEvents watches the page content and reports changes to a handler. Assigning an
 * action container initializes its properties from that content.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Windows.Controls;

internal abstract class ServiceNowPageControlBase : UserControl
{
    private readonly ServiceNowCommandBase _serviceNowCommand;
    private AppControlWatcher _watcher;
    private ActionContainer _actionContainer;
    public abstract void LoadProperties();
    public abstract void LoadParameters(NamedItemCollection parameters);
    public abstract void ApplyChanges();
    protected ServiceNowPageControlBase(ServiceNowCommandBase serviceNowCommand)
    {
        _serviceNowCommand = serviceNowCommand;
    }
    public ServiceNowCommandBase GetCommand()
    {
        return _serviceNowCommand;
    }
    /// <summary>
    /// Null when the command or its action is null; GetFirstInput passes that null on.
    /// </summary>
    public ServiceNowCommandAction Action => GetCommand()?.Action;
    public MetaDataset GetFirstInput()
    {
        return Action?.FirstInput;
    }
    public virtual void OnDriverChanged(Morph.DataDrivers.ServiceNow.ServiceNowDriver driver)
    {
    }
    public virtual void OnTextChanged(TypifiedText caption)
    {
    }
    public virtual void OnInitialized()
    {
    }
    /// <summary>
    /// Each call creates and attaches a new watcher and keeps it in _watcher; UnbindEvents detaches
    /// the one stored there.
    /// </summary>
    public void BindEvents(System.Action<EventArgs> handler)
    {
        _watcher = new AppControlWatcher(new object[] { Content }, handler, Array.Empty<string>());
        _watcher.Attach();
    }
    public void UnbindEvents()
    {
        _watcher?.Detach();
    }
    public ActionContainer GetActionContainer()
    {
        return _actionContainer;
    }

    public void SetActionContainer(ActionContainer value)
    {
        _actionContainer = value;
        _actionContainer?.AutoInitializeProperties(Content);
    }
}
