/*
 * Base for property editor controls that work on a SharePoint command: subclasses show, collect
 * and apply the properties, while the base holds the command, a file browser factory, a watcher
 * over the content and an action container. Setting the browser factory calls OnContentReady,
 * which subclasses can override. StartContentWatch and SetActionContainer both read Content when
 * called, so Content must be set first.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.FileBrowser;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;

#nullable enable
internal abstract class PropertyEditorBase2 : UserControl
{
    public PropertyEditorBase2(SharePointCommandBase? command)
    {
        SetCommand(command);
    }

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public abstract void Apply();

    public SharePointCommandBase? GetCommand() => mCommand;

    private void SetCommand(SharePointCommandBase? value)
    {
        mCommand = value;
    }

    /// <summary>
    /// Null when there is no command.
    /// </summary>
    public Morph.CSContracts.Actions.SharePointCommandAction? Action => GetCommand()?.Action;

    public MetaDataset? GetFirstInput() => GetCommand()?.Action?.FirstInput;

    /// <summary>
    /// Opens the file browser to select a file or directory on the server.
    /// </summary>
    /// <returns>The selected file or directory path.</returns>
    public string? ShowFileBrowser(string caption, bool allowFiles, bool allowMultiselect)
    {
        // The default factory returns null, so until SetBrowserFactory is called no browser opens
        // and null is returned.
        FileBrowserBase? fileBrowser = mBrowserFactory();
        if (fileBrowser == null)
        {
            return null;
        }

        try
        {
            fileBrowser.AllowFiles = allowFiles;
            return FileBrowserDialog.ShowDialog(fileBrowser, caption, null, null, null, false, allowMultiselect, true, string.Empty, Window.GetWindow(this));
        }
        catch (Exception ex)
        {
            // Clears any override cursor so the error dialog is not shown with it.
            System.Windows.Input.Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548558996) + ex.Message, this);
            return null;
        }
    }

    /// <summary>
    /// Calls the factory, so any browser it creates here is discarded.
    /// </summary>
    public bool HasBrowser() => mBrowserFactory() != null;

    public void SetBrowserFactory(Func<FileBrowserBase?> value)
    {
        mBrowserFactory = value;
        OnContentReady();
    }

    public virtual void OnContentReady()
    {
    }

    public void StartContentWatch(Action<EventArgs> onChanged)
    {
        // Watches only the Content object present now, with an empty name list.
        mContentWatcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
        mContentWatcher.Attach();
    }

    public void StopContentWatch()
    {
        mContentWatcher?.Detach();
    }

    public ActionContainer? GetActionContainer() => mActionContainer;

    public void SetActionContainer(ActionContainer? value)
    {
        mActionContainer = value;
        // Initializes properties from the current Content each time a non-null container is set.
        mActionContainer?.AutoInitializeProperties(Content);
    }

    private Func<FileBrowserBase?> mBrowserFactory = () => null;

    private SharePointCommandBase? mCommand;

    private AppControlWatcher? mContentWatcher;

    private ActionContainer? mActionContainer;
}
#nullable disable
