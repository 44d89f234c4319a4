/*
 * Abstract WPF base for controls that edit a catalog command. The command is fixed at
 * construction, and subclasses supply ShowProperties, GetPropertyChanges and Apply. The base adds
 * a busy watcher over the control's Content and an optional ActionContainer that initializes
 * properties from that Content. It also offers a title-change event that subclasses raise through
 * OnStringEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Localization;
using Morph.Configuration.Explorer;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Actions;

abstract class CatalogCommandControl2 : UserControl
{
    CatalogCommandBase catalogCommand;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    protected CatalogCommandControl2(CatalogCommandBase catalogCommand)
    {
        SetCommand(catalogCommand);
    }

    public CatalogCommandBase GetCommand()
    {
        return catalogCommand;
    }

    private void SetCommand(CatalogCommandBase catalogCommand)
    {
        this.catalogCommand = catalogCommand;
    }

    /// <summary>
    /// Null-safe: returns null when the command or its Action is null.
    /// </summary>
    public MetaDataset GetFirstInput()
    {
        return GetCommand()?.Action?.FirstInput;
    }

    /// <summary>
    /// Unlike GetFirstInput, this dereferences the command directly, so it needs a non-null
    /// command.
    /// </summary>
    public CatalogCommandAction Action
    {
        get
        {
            return GetCommand().Action;
        }
    }

    public virtual void Dispose()
    {
    }

    AppControlWatcher spinner;
    /// <summary>
    /// Each call replaces the stored watcher, so StopWatching detaches only the most recent one.
    /// </summary>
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

    public virtual ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    /// <summary>
    /// Content is read at the time of this call, so the container sees whatever content the control
    /// has then; a null container only clears the field.
    /// </summary>
    public virtual void SetActionContainer(ActionContainer actionContainer)
    {
        this.actionContainer = actionContainer;
        actionContainer?.AutoInitializeProperties(this.Content);
    }
    #endregion


    private event StringEventHandler OnRequestUpdateTitle = null;

    public void AddStringHandler(StringEventHandler value)
    {
        OnRequestUpdateTitle += value;
    }

    public void RemoveStringHandler(StringEventHandler value)
    {
        OnRequestUpdateTitle -= value;
    }

    protected virtual void OnStringEvent(StringEventArgs e)
    {
        OnRequestUpdateTitle?.Invoke(this, e);
    }

    /// <summary>
    /// Convenience overload that wraps the title in StringEventArgs before raising the same event.
    /// </summary>
    protected virtual void OnStringEvent(string title)
    {
        OnRequestUpdateTitle?.Invoke(this, new StringEventArgs(title));
    }

    protected string Localize(string value)
    {
        return Localizer.Localize(this, value);
    }

}
