/*
 * Base for user controls that edit a Jira command. It keeps the command given to its constructor,
 * a settable factory for the data connector and an optional action container, and leaves view
 * setup, bindings, reset and loading to subclasses. BeginTracking attaches a watcher over the
 * control's Content that calls the given callback, and EndTracking detaches it.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.FSContracts;
using Morph.Wpf.Common;

/// <summary>
/// Base control for a Jira command
/// </summary>
internal abstract class JiraCommandControl : UserControl
{
    private readonly JiraCommandBase baseCommand;
    private Morph.Actions.ActionContainer? containerHelper;

    public abstract void InitializeView();

    public abstract void SetupBindings(NamedItemCollection items);

    public abstract void ResetState();

    public abstract void LoadData();

    /// <summary>
    /// Gets the command.
    /// </summary>
    /// <returns></returns>
    public JiraCommandBase GetCommand() => baseCommand;
    /// <summary>
    /// Uses null-conditional access, so a null command or a null action gives null instead of
    /// throwing.
    /// </summary>
    public MetaDataset? GetFirstInput() => GetCommand()?.Action?.FirstInput;

    public Func<JiraDataConnector> GetConnectorFactory() => actionDataConnectorResolver;

    public void SetConnectorFactory(Func<JiraDataConnector> value) => actionDataConnectorResolver = value;

    protected JiraCommandControl(JiraCommandBase baseCommand)
    {
        this.baseCommand = baseCommand;
    }

    /// <summary>
    /// Action
    /// </summary>
    /// <returns></returns>
    public JiraCommandAction Action => GetCommand().Action;

    /// <summary>
    /// Until SetConnectorFactory is called, invoking the factory returns null, so callers must set
    /// it before they use a connector.
    /// </summary>
    private Func<JiraDataConnector> actionDataConnectorResolver = () => null!;

    /// <summary>
    /// Starts watching the control's content.
    /// </summary>
    /// <param name="doUpdates">The do updates.</param>
    public void BeginTracking(Action<EventArgs> doUpdates)
    {
        // The field holds only the newest watcher, and EndTracking detaches just that one, so call
        // EndTracking before calling BeginTracking again.
        widthUpdateDetector = new AppControlWatcher(new object?[] { Content }, doUpdates, Array.Empty<string>());
        widthUpdateDetector.Attach();
    }

    /// <summary>
    /// Stops watching the control's content.
    /// </summary>
    public void EndTracking()
    {
        widthUpdateDetector?.Detach();
    }


    private AppControlWatcher? widthUpdateDetector;

    /// <summary>
    /// Called when loaded
    /// </summary>
    public virtual void OnLoaded() { }

    public Morph.Actions.ActionContainer? GetActionContainer() => containerHelper;

    public void SetActionContainer(Morph.Actions.ActionContainer? value)
    {
        containerHelper = value;
        // Properties are initialized against the Content present at this moment, so set the
        // container after Content is assigned; a null container skips this step.
        containerHelper?.AutoInitializeProperties(Content);
    }
}
