/*
 * Serves as the base for controls that edit a JSON modifying command, holding the command, an
 * optional action container and a change watcher over the control's content. Subclasses supply
 * RefreshView, ApplyLink and ClearView. PickJsonPath lists the JSON paths found in the chosen
 * column of the action's first input dataset and lets the user pick one; the lookup runs
 * synchronously under a wait cursor. A single cancellation token source is shared between path
 * loading and Dispose, so disposing or starting a new lookup cancels the one in progress.
 */
using Views;
using Morph;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using Morph.DataDrivers.Json;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// A base control for JSON modifying commands.
/// </summary>
internal abstract class ModifyJsonControlBase : UserControl, IDisposable
{
    private ModifyJsonCommandBase command;
    private AppControlWatcher objectFrame;
    private System.Threading.CancellationTokenSource cancellationTokenSource;
    private ActionContainer actionContainer;

    public abstract void RefreshView();

    public abstract void ApplyLink(NamedItemCollection links);

    public abstract void ClearView();

    public ModifyJsonControlBase(ModifyJsonCommandBase command)
    {
        this.SetCommand(command);
    }

    public ModifyJsonCommandBase GetCommand() => this.command;

    private void SetCommand(ModifyJsonCommandBase value) =>
               this.command = value;

    /// <summary>
    /// Gets the first input dataset defined in an action.
    /// </summary>
    /// <returns>Returns the first input dataset defined in an 
    /// action.</returns>
    public MetaDataset? GetInputDataset()
    {
        // Null when there is no command, no action or no first input.
        return this.GetCommand()?.Action?.FirstInput;
    }

    public virtual void Dispose()
    {
        // Stops a JSON path lookup that is still running.
        cancellationTokenSource?.Cancel();
    }

    public virtual void OnAttached()
    {

    }

    public void StartWatching(Action<EventArgs> delegateFunction)
    {
        // Watches only the current Content, so content set later is not covered unless
        // StartWatching is called again.
        this.objectFrame = new AppControlWatcher(
            new object[] { this.Content }, delegateFunction, Array.Empty<string>());
        this.objectFrame.Attach();
    }

    public void StopWatching()
    {
        // Does nothing if StartWatching was never called.
        this.objectFrame?.Detach();
    }

    protected string? GetColumnName()
    {
        // Null when this control is not placed inside a ModifyJsonActionControl.
        return WpfUtil.FindParentByType<ModifyJsonActionControl>(this)?.ColumnName;
    }

    protected string? PickJsonPath(string? selectedPath)
    {
        // Null or empty when no column is selected, the input is not calculated, the lookup failed
        // or it was cancelled; no picker is shown then.
        List<string> jsonPathsList = this.LoadJsonPaths();
        if (!CollectionUtil.IsListNullOrEmpty(jsonPathsList))
        {
            // The current path is passed by reference so the picker can start with it selected and
            // write the user's choice back.
            object? column = selectedPath;
            if (Views.SelectFromItemsWindow.ShowPicker(jsonPathsList, ref column, null, "Select JSON Path(s)", Window.GetWindow(this)))
            {
                // Returns null when the user dismisses the picker.
                return column.ToString();
            }
        }
        return null;
    }

    private List<string>? LoadJsonPaths()
    {
        // Cancels any lookup still running before a new one starts.
        this.cancellationTokenSource?.Cancel();
        if (string.IsNullOrEmpty(this.GetColumnName()))
        {
            return null;
        }
        // Paths can only be read from a dataset that has already been calculated.
        if (!MetaDataset.IsCalculated(this.GetInputDataset()))
        {
            return null;
        }

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // Runs on the calling thread, so the UI blocks until the paths are read or the token
            // is cancelled.
            string[] jsonPaths = JsonExtractPropertiesDriver.GetJsonPaths(this.GetInputDataset().Dataset, this.GetColumnName(), cancellationTokenSource.Token);
            Mouse.OverrideCursor = null;
            return jsonPaths.ToList();
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            // Errors are shown to the user and turned into a null result rather than passed to the
            // caller.
            MessageDialogs.ShowError(ex.Message, this);
            return null;
        }
    }

    /// <summary>
    /// Gets the action container.
    /// </summary>
    /// <returns>Returns the action container.</returns>
    public ActionContainer GetActionContainer() => this.actionContainer;

    /// <summary>
    /// Sets the action container.
    /// </summary>
    /// <param name="value">An ActionContainer to assign as the new current action container.</param>
    public void SetActionContainer(ActionContainer value)
    {
        this.actionContainer = value;
        // Lets the container set up its properties on the controls inside Content as soon as it is
        // assigned.
        this.actionContainer?.AutoInitializeProperties(this.Content);
    }
}
