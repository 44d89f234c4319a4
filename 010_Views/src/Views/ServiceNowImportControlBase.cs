/*
 * Gives ServiceNow import panels a shared base. It holds an optional import command, whose action
 * supplies the input dataset, and a replaceable connector factory that returns null until one is
 * set. It also holds an optional action container that initializes itself from Content when set,
 * and a watcher that forwards interaction on Content to a handler. Subclasses supply showing,
 * change reporting, applying and connecting.
 */
using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;


namespace Views;

/// <summary>
/// Abstract base class for import SNOW control.
/// </summary>
internal abstract class ServiceNowImportControlBase : UserControl, IDisposable
{
    private readonly ImportServiceNowCommandBase? _importServiceNowCommand;

    private AppControlWatcher? UntypedUserInteractionStateChanged;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection propertyChanges);

    public abstract void Apply();

    public abstract void Connect();

    protected ServiceNowImportControlBase(ImportServiceNowCommandBase? importServiceNowCommand)
    {
        _importServiceNowCommand = importServiceNowCommand;
    }

    public ImportServiceNowCommandBase? GetImportCommand()
    {
        return _importServiceNowCommand;
    }

    public MetaDataset? InputDataset => GetImportCommand()?.Action?.FirstInput;

    public Func<ServiceNowDataConnector?> GetConnectorFactory()
    {
        return _getConnector;
    }

    public void SetConnectorFactory(Func<ServiceNowDataConnector?> getConnector)
    {
        _getConnector = getConnector;
    }

    private Func<ServiceNowDataConnector?> _getConnector = () => null;

    public virtual void SetAvailabilityOfControls()
    {
    }

    /// <summary>
    /// Unlike InputDataset this has no null check, so it needs a command passed to the constructor.
    /// </summary>
    public ImportServiceNowAction Action => GetImportCommand().Action;

    #region Dispose pattern

    public virtual void Dispose()
    {
    }

    #endregion

    public void BindContentEvents(Action<EventArgs> eventHandler)
    {
        // The watcher covers Content as it is at this call; UnbindContentEvents detaches it.
        UntypedUserInteractionStateChanged = new(new[] { Content }, eventHandler);
        UntypedUserInteractionStateChanged.Attach();
    }

    public void UnbindContentEvents()
    {
        UntypedUserInteractionStateChanged?.Detach();
    }

    public ActionContainer? GetActionContainer()
    {
        return _actionContainer;
    }

    private ActionContainer? _actionContainer;

    public void SetActionContainer(ActionContainer? actionContainer)
    {
        // Setting null clears the container and skips initialization.
        _actionContainer = actionContainer;
        _actionContainer?.AutoInitializeProperties(Content);
    }
}
