/*
 * Base for user controls that edit one issued command. Subclasses build, apply, reset and release
 * the editor, while this class holds the command, an optional value provider, a watcher over the
 * content and an action container. The dataset is the first input of the command's action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;

internal abstract class CommandControlBase : UserControl
{
    private readonly IssueCommandBase _issueCommand;
    private AppControlWatcher? _watcher;
    private Morph.Actions.ActionContainer? _actionContainer;

    public abstract void BuildEditor();
    public abstract void ApplyParameter(NamedItemCollection parameters);
    public abstract void ResetEditor();
    public abstract void ReleaseEditor();
    
    /// <summary>
    /// Starts as a provider that returns null, so callers always get a delegate even before
    /// SetValueProvider runs.
    /// </summary>
    private Func<TypifiedNamedValue?> _valueProvider = () => null;
    
    protected CommandControlBase(IssueCommandBase issueCommand)
    {
        this._issueCommand = issueCommand;
    }

    public IssueCommandBase GetCommand() => this._issueCommand;
    public MetaDataset? GetDataset() => GetCommand()?.Action?.FirstInput;

    public Func<TypifiedNamedValue?> GetValueProvider() => this._valueProvider;
    public void SetValueProvider(Func<TypifiedNamedValue?> value) => this._valueProvider = value;

    public virtual void OnAttached()
    {
    }

    public IssueCommandAction? Action => GetCommand().Action;
    
    public void StartWatching(System.Action<System.EventArgs> validationHandler)
    {
        // Watches the current Content, so call this after the editor is built. Validation events
        // go to the given handler.
        this._watcher = new AppControlWatcher(new object[] { this.Content }, validationHandler, Array.Empty<string>());
        this._watcher.Attach();
    }

    public void StopWatching()
    {
        // Detaches but keeps the watcher reference. Does nothing if StartWatching never ran.
        this._watcher?.Detach();
    }

    public Morph.Actions.ActionContainer? GetActionContainer() => this._actionContainer;
    public void SetActionContainer(Morph.Actions.ActionContainer? value)
    {
        this._actionContainer = value;
        // Passing null clears the container and skips property initialization.
        this._actionContainer?.AutoInitializeProperties(this.Content);
    }
}
