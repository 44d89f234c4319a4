/*
 * Base class for editors that show and apply the properties of a command. ShowProperties wraps the
 * subclass's population step in IsRefreshing. WatchContent attaches a watcher to the content that
 * calls the given applier. SetActionContainer lets a container initialize itself from the content.
 */
using System;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts.Commands;

internal abstract class PropertyEditorBase3 : UserControl {
    private IncomingWebhooksCommandBase command;

    /// <summary>
    /// True only while ShowPropertiesOverride runs, so change handlers can tell population apart
    /// from edits; if the override throws, the flag stays true.
    /// </summary>
    protected bool IsRefreshing;

    private AppControlWatcher edgeDetector;
    private ActionContainer visualizationOptions;

    public abstract void ShowPropertiesOverride();
    public abstract void GetPropertyChanges(NamedItemCollection assignment);


    public abstract void Apply();
    public PropertyEditorBase3(IncomingWebhooksCommandBase command) {
        SetCommand(command);
    }
    public IncomingWebhooksCommandBase GetCommand() {
        return command;
    }

    private void SetCommand(IncomingWebhooksCommandBase command) {
        this.command = command;
    }

    public void ShowProperties() {
        IsRefreshing = true;
        ShowPropertiesOverride();
        IsRefreshing = false;
    }

    public void WatchContent(Action<EventArgs> applier) {
        this.edgeDetector = new AppControlWatcher(new[] { this.Content }, applier);
        this.edgeDetector.Attach();
    }

    public void StopWatching() {
        this.edgeDetector?.Detach();
    }

    public ActionContainer GetActionContainer() {
        return visualizationOptions;
    }

    public void SetActionContainer(ActionContainer value) {
        visualizationOptions = value;
        visualizationOptions?.AutoInitializeProperties(Content);
    }
}
