/*
 * Abstract WPF control base for editors of an Excel command. It holds the command and exposes its
 * action and first input, while derived classes show, collect and apply properties. ShowProperties
 * wraps the derived load in a loading flag. A content watcher reports mandatory property changes
 * through a callback, and the action container is initialized from the control's Content when set.
 * Text changes are raised through a handler list that is updated without locks.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.FileBrowser;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

internal abstract class ExcelCommandEditor : UserControl
{
    private ExcelCommandBase command;
    /// <summary>
    /// True only while ShowPropertiesOverride runs, so derived change handlers can skip events
    /// raised while controls are being filled in.
    /// </summary>
    protected bool isLoadingProperties = false;
    private Func<Task<List<string>>> worksheetNamesLoader;
    private AppControlWatcher watcher;
    private ActionContainer actionContainer;
    private StringEventHandler stringChanged;

    public abstract void ShowPropertiesOverride();

    public abstract void GetPropertyChanges(NamedItemCollection pg);

    public abstract void Apply();

    public ExcelCommandEditor(ExcelCommandBase command)
    {
        SetCommand(command);
    }

    public ExcelCommandBase GetCommand()
    {
        return command;
    }

    private void SetCommand(ExcelCommandBase value)
    {
        command = value;
    }

    public ExcelCommandAction Action
    {
        get
        {
            // Null-safe: returns null when there is no command instead of throwing.
            return GetCommand()?.Action;
        }
    }

    public MetaDataset GetFirstInput()
    {
        return GetCommand()?.Action?.FirstInput;
    }

    public void ShowProperties()
    {
        isLoadingProperties = true;
        ShowPropertiesOverride();
        isLoadingProperties = false;
    }

    public Func<Task<List<string>>> GetWorksheetNamesLoader()
    {
        return worksheetNamesLoader;
    }

    public void SetWorksheetNamesLoader(Func<Task<List<string>>> value)
    {
        worksheetNamesLoader = value;
    }

    public virtual void RefreshWorksheetNames()
    {

    }

    public virtual void OnPropertiesLoaded()
    {
    }

    public void StartWatchingContent(Action<EventArgs> afterMandatoryPropertySet)
    {
        // Watches the current Content only; if Content is replaced later, the new content is not
        // watched unless this is called again.
        watcher = new AppControlWatcher(new object[] { Content }, afterMandatoryPropertySet, Array.Empty<string>());
        watcher.Attach();
    }

    public void StopWatchingContent()
    {
        watcher?.Detach();
    }

    public virtual ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public virtual void SetActionContainer(ActionContainer value)
    {
        actionContainer = value;
        // Content must already be set, because the container initializes its properties from it; a
        // null container is stored but not initialized.
        actionContainer?.AutoInitializeProperties(Content);
    }

    public void AddStringChanged(StringEventHandler h)
    {
        // Compare-and-swap loop: combine the handler with a snapshot and publish only if the field
        // still holds that snapshot, otherwise retry with the newer value, so concurrent adds are
        // not lost.
        StringEventHandler t = stringChanged;
        StringEventHandler t2;
        do
        {
            t2 = t;
            StringEventHandler t3 = (StringEventHandler)Delegate.Combine(t2, h);
            t = System.Threading.Interlocked.CompareExchange(ref stringChanged, t3, t2);
        }
        while (t != t2);
    }

    public void RemoveStringChanged(StringEventHandler h)
    {
        StringEventHandler t = stringChanged;
        StringEventHandler t2;
        do
        {
            t2 = t;
            // Removing a handler that was never added leaves the list unchanged; removing the last
            // one yields null, which OnStringChanged skips.
            StringEventHandler t3 = (StringEventHandler)Delegate.Remove(t2, h);
            t = System.Threading.Interlocked.CompareExchange(ref stringChanged, t3, t2);
        }
        while (t != t2);
    }

    protected virtual void OnStringChanged(StringEventArgs e)
    {
        stringChanged?.Invoke(this, e);
    }

    protected virtual void OnStringChanged(string text)
    {
        stringChanged?.Invoke(this, new StringEventArgs(text));
    }
}
