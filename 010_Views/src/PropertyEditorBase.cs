/*
 * Base for user controls that edit the properties of a server command. Subclasses show the
 * properties, collect changes into a named item collection and apply them. The command is stored
 * here, and its action and first input are read through it, so both are null until SetCommand is
 * called. StartWatching attaches a change watcher over the control's Content and StopWatching
 * detaches it. Setting Container lets the container initialise properties from that same Content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
internal abstract class PropertyEditorBase : System.Windows.Controls.UserControl, System.IDisposable
{
    private Morph.CSContracts.Commands.MorphServerCommandBase? _Command;
    AppControlWatcher? _ModificationsDetector;
    Morph.Actions.ActionContainer? _container;

    public abstract void ShowProperties();
    public abstract void GetPropertyChanges(NamedItemCollection p0);
    public abstract void Apply();

    protected PropertyEditorBase() : base()
    {
    }
    public Morph.CSContracts.Commands.MorphServerCommandBase? GetCommand() => _Command;
    public void SetCommand(Morph.CSContracts.Commands.MorphServerCommandBase? val) => _Command = val;

    public Morph.CSContracts.Actions.MorphServerCommandAction? Action => GetCommand()?.Action;
    public Morph.CSContracts.MetaDataset? GetFirstInput() => GetCommand()?.Action?.FirstInput;
    public virtual bool RequiresConnection => false;
    public virtual void SetServerSession(Morph.DataDrivers.MorphServer.IServerConnection session)
    {
    }
    public virtual void Dispose()
    {
    }
    public void StartWatching(System.Action<EventArgs> changesDetectedHandler)
    {
        _ModificationsDetector = new AppControlWatcher(new object[] { this.Content }, changesDetectedHandler, Array.Empty<string>());
        _ModificationsDetector.Attach();
    }
    public void StopWatching()
    {
        _ModificationsDetector?.Detach();
    }
    public virtual Morph.Actions.ActionContainer? Container
    {
        get => _container;
        set
        {
            _container = value;
            // Content is read at the moment of assignment, so it must already be set before
            // Container is assigned.
            _container?.AutoInitializeProperties(Content);
        }
    }
}
