/*
 * Abstract user control that editors of an Azure Blob Storage command derive from: it keeps the
 * command given to the constructor and exposes its action and first input. The folder and file
 * pickers await a factory delegate supplied through SetFileBrowser, set whether the browser allows
 * files, and show a file browser dialog. They return null when the factory yields no browser, or
 * when the dialog throws, after clearing the override cursor and showing an error. StartWatching
 * attaches a watcher over the current Content and StopWatching detaches it. SetActionContainer
 * initializes properties from Content, so Content has to be in place before it is called.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Actions;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.AzureBlobStorage;
using Morph.FileBrowser;
using Morph.Actions;
using System.Windows.Controls.Primitives;

internal abstract class BlobCommandEditorBase : UserControl
{
    // Fields

    private AzureBlobStorageCommandBase azboCommandBase;
    /// <summary>
    /// Set only by SetFileBrowser; both pickers invoke it without a null check, so HasFileBrowser
    /// tells callers whether they can be used.
    /// </summary>
    private Func<Task<AzureBlobStorageFileBrowser>> funcActualFileBrouser;
    private AppControlWatcher watcher;
    private ActionContainer actionContainer;

    // Constructors

    public BlobCommandEditorBase(AzureBlobStorageCommandBase b)
    {
        SetCommand(b);
    }

    // Abstract methods

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection p);
    
    public abstract void Apply();

    // Instance methods

    public AzureBlobStorageCommandBase GetCommand() => azboCommandBase;

    private void SetCommand(AzureBlobStorageCommandBase value) => azboCommandBase = value;

    public MetaDataset GetFirstInput() => GetCommand()?.Action?.FirstInput;

    public async Task<string> PickFolderAsync(string selectedFile)
    {
        AzureBlobStorageFileBrowser filebrowser = await funcActualFileBrouser();

        if (filebrowser == null)
            return null;

        try
        {
            filebrowser.AllowFiles = false; 
            // Apart from the error text, this behaves like BrowseFileAsync with allowFiles and
            // selectFiles both false.
            return FileBrowserDialog.ShowDialog(filebrowser, selectedFile, null, null, null, false, false, true, string.Empty, null);
        }
        catch (Exception e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null; // Reset the cursor to the default cursor
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548543622) + e.Message, this);
            return null;
        }
    }

    /// <summary>
    /// Protected shortcut for derived editors in which files are both shown and selectable.
    /// </summary>
    protected async Task<string> BrowseFileAsync(string selectedFile)
    {
        return await BrowseFileAsync(selectedFile, true, true);
    }

    public async Task<string> BrowseFileAsync(string selectedFile, bool allowFiles, bool selectFiles)
    {
        AzureBlobStorageFileBrowser filebrowser;
        
        filebrowser = await funcActualFileBrouser();

        if (filebrowser == null)
            return null;

        try
        {
            filebrowser.AllowFiles = allowFiles;
            // The dialog's result is returned as is, so a cancelled dialog yields whatever
            // ShowDialog returns for that case.
            return FileBrowserDialog.ShowDialog(filebrowser, selectedFile, null, null, null, false, selectFiles, true, string.Empty, null);
        }
        catch (Exception e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null; // Reset the cursor to the default cursor
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548543691) + e.Message, this);
            return null;
        }
    }

    public bool HasFileBrowser() => funcActualFileBrouser != null;

    // Initializations

    public void SetFileBrowser(Func<Task<AzureBlobStorageFileBrowser>> funcFilebrowser)
    {
        funcActualFileBrouser = funcFilebrowser;
        // Runs after the field is replaced, so overrides see the new factory, including when null
        // is passed.
        OnFileBrowserChanged();
    }

    /// <summary>
    /// Empty hook for derived editors, called on every SetFileBrowser.
    /// </summary>
    public virtual void OnFileBrowserChanged()
    {

    }

    /// <summary>
    /// Throws if the command is null, whereas GetFirstInput returns null for a null command or
    /// action.
    /// </summary>
    public AzureBlobStorageCommandAction Action => GetCommand().Action;

    public void StartWatching(Action<EventArgs> c)
    {
        // Only the current Content is watched, with an empty name list; a second call replaces the
        // stored watcher, and StopWatching then detaches only the latest one.
        watcher = new AppControlWatcher(new object[] { Content }, c, Array.Empty<string>());
        watcher.Attach();
    }

    /// <summary>
    /// Does nothing if StartWatching was never called.
    /// </summary>
    public void StopWatching() => watcher?.Detach();

    public ActionContainer GetActionContainer() => actionContainer;

    public void SetActionContainer(ActionContainer value)
    {
        actionContainer = value;
        // Passing null clears the container without initializing anything.
        actionContainer?.AutoInitializeProperties(Content);
    }

}
