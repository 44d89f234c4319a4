/*
 * Base for a properties panel bound to one command: subclasses show, collect and apply properties,
 * while the base tracks edits and feeds a key picker. StartSession attaches a watcher over Content
 * that calls the given callback, and StopSession detaches it. SetActionContainer lets the
 * container fill properties from Content. The picker's loader and its cancel action both go to the
 * same KeyListLoader.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Windows.Controls;
using Views;

internal abstract class PropertiesPanelBase2 : UserControl
{
    private SharedMemoryCommandBase _command;
    private AppControlWatcher _watcher;
    private ActionContainer _actionContainer;
    private KeyListLoader _keyListLoader = new KeyListLoader();

    public PropertiesPanelBase2(SharedMemoryCommandBase command)
    {
        SetCommand(command);
    }

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection items);

    public abstract void Apply();

    public SharedMemoryCommandBase GetCommand()
    {
        return _command;
    }

    private void SetCommand(SharedMemoryCommandBase command)
    {
        _command = command;
    }

    public MetaDataset GetFirstInput()
    {
        // Yields null when there is no command or the command has no action, instead of throwing.
        return GetCommand()?.Action?.FirstInput;
    }

    protected void ConfigurePicker(Views.ParameterEditor2 editor)
    {
        editor.SetParameterKind(HelperKind.Pick);
        editor.SetTitle(ResourceStrings.GetString(548552441));
        editor.SetPattern(ResourceStrings.GetString(548557803));
        editor.SetDataLoader(LoadItemsAsync);
        editor.SetPickAction(CancelLoad);
        editor.HideListOption();
        editor.SetInputText(ResourceStrings.GetString(548557714));
    }

    public void StartSession(Action<EventArgs> onChanged)
    {
        // The watcher is given the Content held at this moment, so Content has to be set before
        // the session starts.
        _watcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
        _watcher.Attach();
    }

    public void StopSession()
    {
        _watcher?.Detach();
    }

    public ActionContainer GetActionContainer()
    {
        return _actionContainer;
    }

    public void SetActionContainer(ActionContainer actionContainer)
    {
        _actionContainer = actionContainer;
        // Passing null clears the container and skips auto-initialization.
        _actionContainer?.AutoInitializeProperties(Content);
    }

    private async Task<Tuple<IEnumerable, Exception>> LoadItemsAsync()
    {
        return await _keyListLoader.LoadKeysAsync();
    }

    private void CancelLoad()
    {
        _keyListLoader?.CancelLoad();
    }
}
