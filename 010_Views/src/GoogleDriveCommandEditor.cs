/*
 * Abstract WPF control base for editors of a Google Drive command. It holds the command and
 * exposes its action and first input, while derived classes show, collect and apply properties. An
 * optional Google Drive file browser, set through SetFileBrowser, backs the folder and file
 * dialogs, which return the chosen path or null. The content watcher and action container work as
 * in the Excel editor base.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.FileBrowser;
using System;
using System.Windows.Controls;
using System.Windows.Input;

internal abstract class GoogleDriveCommandEditor : UserControl
{
    private GoogleDriveCommandBase command;
    private AppControlWatcher watcher;
    private GoogleDriveFileBrowser fileBrowser;
    private ActionContainer actionContainer;

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection pg);

    public abstract void Apply();

    public GoogleDriveCommandEditor(GoogleDriveCommandBase command)
    {
        SetCommand(command);
    }

    public GoogleDriveCommandBase GetCommand()
    {
        return command;
    }

    private void SetCommand(GoogleDriveCommandBase value)
    {
        command = value;
    }

    public MetaDataset GetFirstInput()
    {
        return GetCommand()?.Action?.FirstInput;
    }

    public string ShowFolderDialog(string folder)
    {
        try
        {
            if (fileBrowser != null)
            {
                // AllowFiles persists on the shared browser, so each dialog method sets it before
                // showing.
                fileBrowser.AllowFiles = false;

                return FileBrowserDialog.ShowDialog(fileBrowser, folder, null, null, null, false, false, true);
            }

            // With no browser set, nothing is shown and null is returned, the same result as a
            // failed dialog.
            return null;
        }
        catch (Exception ex)
        {
            // Clears any override cursor so the error box is not shown under a forced cursor.
            System.Windows.Input.Mouse.OverrideCursor = null;

            MessageDialogs.ShowError("Error: " + ex.Message, this);

            return null;
        }
    }

    public string ShowFileDialog(string folder, bool allowFile, bool showHidden)
    {
        try
        {
            if (fileBrowser != null)
            {
                fileBrowser.AllowFiles = allowFile;

                return FileBrowserDialog.ShowDialog(fileBrowser, folder, null, null, null, false, showHidden, true);
            }

            return null;
        }
        catch (Exception ex)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;

            MessageDialogs.ShowError("Error: " + ex.Message, this);

            return null;
        }
    }

    public bool HasFileBrowser()
    {
        return fileBrowser != null;
    }

    public virtual void SetFileBrowser(GoogleDriveFileBrowser fileBrowser)
    {
        this.fileBrowser = fileBrowser;

        // The hook runs after the field is stored, so overrides already see the new browser
        // through HasFileBrowser.
        OnFileBrowserSet();
    }

    public virtual void OnFileBrowserSet()
    {

    }

    public GoogleDriveCommandAction Action
    {
        get
        {
            // Unlike GetFirstInput, this is not null-safe: a null command throws here.
            return GetCommand().Action;
        }
    }

    public void StartWatchingContent(Action<EventArgs> afterMandatoryPropertySet)
    {
        watcher = new AppControlWatcher(new object[] { Content }, afterMandatoryPropertySet, Array.Empty<string>());
        watcher.Attach();
    }

    public void StopWatchingContent()
    {
        watcher?.Detach();
    }

    public ActionContainer GetActionContainer()
    {
        return actionContainer;
    }

    public void SetActionContainer(ActionContainer value)
    {
        actionContainer = value;
        // Content must be set before this call, since the container initializes its properties
        // from it.
        actionContainer?.AutoInitializeProperties(Content);
    }
}
