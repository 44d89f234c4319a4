/*
 * Base for panels that edit a file command's properties: subclasses show the values, report
 * changed properties into a collection, and apply them. The command is fixed at construction, and
 * Action and the first input are read through it, giving null when either is missing. A change
 * watcher over the panel's content can be started and stopped.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using System;
using System.Windows.Controls;

internal abstract class PropertiesPanelBase : UserControl
{
    private FileCommandBase? _command;
    private AppControlWatcher? _watcher;
    private ActionContainer? _actionContainer;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    public PropertiesPanelBase(FileCommandBase command)
    {
        SetCommand(command);
    }

    public FileCommandBase? GetCommand()
    {
        return _command;
    }

    private void SetCommand(FileCommandBase command)
    {
        _command = command;
    }

    public FileCommandAction? Action
    {
        get
        {
            return GetCommand()?.Action;
        }
    }

    public MetaDataset? GetFirstInput()
    {
        return ((ActionBase?)Action)?.FirstInput;
    }

    public void StartObserving(System.Action<EventArgs> onChanged)
    {
        _watcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
        _watcher.Attach();
    }

    public void StopObserving()
    {
        _watcher?.Detach();
    }

    public ActionContainer? GetActionContainer()
    {
        return _actionContainer;
    }

    public void SetActionContainer(ActionContainer container)
    {
        _actionContainer = container;
        // Initializes from the panel's current Content, so Content must already be set when the
        // container is assigned.
        _actionContainer?.AutoInitializeProperties(Content);
    }
}
