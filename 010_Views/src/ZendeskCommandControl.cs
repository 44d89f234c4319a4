/*
 * Abstract WPF base for controls that edit a Zendesk command. It adds an abstract Refresh and a
 * virtual OnLoaded hook to the pattern of the other command controls. The command is fixed at
 * construction, and a replaceable factory supplies the data connector on demand.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Morph.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Actions;
using ZD = Morph.CSContracts.DataConnectors.ZendeskDataConnector;
using Morph.CSContracts;

abstract class ZendeskCommandControl : UserControl
{
    private readonly ZendeskCommandBase _sender;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    public abstract void Refresh();

    /// <summary>
    /// Defaults to a factory that returns null, so callers get a null connector rather than a null
    /// factory until one is set.
    /// </summary>
    private Func<ZD> connectorFactory = () => null;

    protected ZendeskCommandControl(ZendeskCommandBase sender)
    {
        this._sender = sender;
    }

    public ZendeskCommandBase GetCommand()
    {
        return this._sender;
    }

    public MetaDataset GetFirstInput()
    {
        return this.GetCommand()?.Action?.FirstInput;
    }

    public Func<ZD> GetConnectorFactory()
    {
        return connectorFactory;
    }

    public void SetConnectorFactory(Func<ZD> factory)
    {
        connectorFactory = factory;
    }

    public virtual void OnLoaded()
    {
    }

    public ZendeskCommandAction Action
    {
        get
        {
            // Dereferences the command directly, unlike GetFirstInput, so it needs a non-null
            // command.
            return this.GetCommand().Action;
        }
    }

    AppControlWatcher spinner;
    public void Watch(Action<EventArgs> cancel)
    {
        spinner = new AppControlWatcher(new object[] { Content }, cancel, Array.Empty<string>());
        spinner.Attach();
    }

    public void StopWatching()
    {
        spinner?.Detach();
    }

    #region ActionProperties

    ActionContainer actionContainer;

    public ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public void SetActionContainer(ActionContainer actionContainer)
    {
        // The container initializes from Content as it is at this call; passing null only clears
        // the field.
        this.actionContainer = actionContainer;
        actionContainer?.AutoInitializeProperties(this.Content);
    }
    #endregion
}
