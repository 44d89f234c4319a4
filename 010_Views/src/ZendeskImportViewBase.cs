using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

/// <summary>
/// Base view of the Zendesk import commands.
/// </summary>
internal abstract class ZendeskImportViewBase : UserControl
{
    readonly ZendeskImportCommandBase _cmd;

    /// <summary>
    /// Holds control-event subscription wrapper object.
    /// </summary>
    AppControlWatcher? _controlSubscriber;

    /// <summary>
    /// Action container for this command.
    /// </summary>
    Morph.Actions.ActionContainer? _actionContainer;

    /// <summary>
    /// The default factory returns null, so callers must handle a null connector until
    /// SetConnectorFactory is called.
    /// </summary>
    Func<ZendeskDataConnector> _connectorFactory = () => null;

    public abstract void BuildLayout();

    public abstract void OnContextChanged(NamedItemCollection p0);

    public abstract void RefreshLayout();

    protected ZendeskImportViewBase(ZendeskImportCommandBase cmd)
    {
        _cmd = cmd;
    }

    public ZendeskImportCommandBase GetCommand()
    {
        return _cmd;
    }

    /// <summary>
    /// The first input of the command's action.
    /// </summary>
    public MetaDataset GetFirstInput()
    {
        // Returns null when the command or its action is null.
        return GetCommand()?.Action?.FirstInput;
    }

    public Func<ZendeskDataConnector> GetConnectorFactory()
    {
        return _connectorFactory;
    }

    public void SetConnectorFactory(Func<ZendeskDataConnector> factory)
    {
        _connectorFactory = factory;
    }

    public virtual void OnViewReset() { }

    /// <summary>
    /// Unlike GetFirstInput this throws when the command is null.
    /// </summary>
    public Morph.CSContracts.Actions.ImportZendeskAction Action => GetCommand().Action;

    /// <summary>
    /// Watches the controls of this view and calls the handler after a change.
    /// </summary>
    public void ObserveContent(Action<EventArgs> afterChangeHandler)
    {
        _controlSubscriber = new AppControlWatcher(new object[] { Content }, afterChangeHandler, Array.Empty<string>());
        _controlSubscriber.Attach();
    }

    /// <summary>
    /// Stops watching the controls of this view.
    /// </summary>
    public void StopObserving()
    {
        _controlSubscriber?.Detach();
    }

    public Morph.Actions.ActionContainer? GetActionContainer()
    {
        return _actionContainer;
    }

    /// <summary>
    /// Properties are set up from the current Content, so Content should be in place before this is
    /// called.
    /// </summary>
    public void SetActionContainer(Morph.Actions.ActionContainer? value)
    {
        _actionContainer = value;
        _actionContainer?.AutoInitializeProperties(Content);
    }
}
