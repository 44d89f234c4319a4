using Morph.CSContracts.Commands;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.FileBrowser;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

internal abstract class FileTransferPanelBase : UserControl
{
    private FileTransferCommandBase? _command;
    protected Morph.CSContracts.DataConnectors.SshDataConnector? sshDataConnector;

    private AppControlWatcher? _contentWatcher;
    private Morph.Actions.ActionContainer? _actionContainer;

    /// <summary>
    /// Shows the appropriate control's properties.
    /// </summary>
    public abstract void ShowProperties();

    /// <summary>
    /// Gets the appropriate control's property changes.
    /// </summary>
    public abstract void GetPropertyChanges(NamedItemCollection changes);

    /// <summary>
    /// Applies the appropriate control's property changes.
    /// </summary>
    public abstract void Apply();

    /// <summary>
    /// Gets the command.
    /// </summary>
    public FileTransferCommandBase? GetTransferCommand()
    {
        return _command;
    }

    /// <summary>
    /// Sets the command.
    /// </summary>
    public void SetTransferCommand(FileTransferCommandBase value)
    {
        _command = value;
    }

    /// <summary>
    /// Gets the command's input meta dataset.
    /// </summary>
    public Morph.CSContracts.MetaDataset? GetSourceDataset()
    {
        return GetTransferCommand()?.Action?.FirstInput;
    }

    /// <summary>
    /// Sets the data connector.
    /// </summary>
    public virtual void SetDataConnector(Morph.CSContracts.DataConnectors.SshDataConnector value)
    {
        sshDataConnector = value;
    }

    /// <summary>
    /// Starts watching the control's content.
    /// </summary>
    /// <param name="onLayoutChanged">An action to execute when the watched content changes.</param>
    public void WatchContent(Action<EventArgs> onLayoutChanged)
    {
        _contentWatcher = new AppControlWatcher(new object[] { Content }, onLayoutChanged, Array.Empty<string>());
        _contentWatcher.Attach();
    }

    /// <summary>
    /// Stops watching the control's content.
    /// </summary>
    public void StopWatchingContent()
    {
        _contentWatcher?.Detach();
    }

    /// <summary>
    /// Gets the control's action container.
    /// </summary>
    public Morph.Actions.ActionContainer? GetActionContainer()
    {
        return _actionContainer;
    }

    /// <summary>
    /// Sets the control's action container.
    /// </summary>
    public void SetActionContainer(Morph.Actions.ActionContainer value)
    {
        _actionContainer = value;

        if (_actionContainer is not null)
        {
            _actionContainer.AutoInitializeProperties(Content);
        }
    }

    /// <summary>
    /// Opens a folder browsing dialog.
    /// That dialog can only select a folder, not a file.
    /// </summary>
    /// <param name="browseCaption">A title to display atop of the dialog.</param>
    /// <returns>The name of the selected folder.</returns>
    protected async Task<string?> BrowseSourceAsync(string? browseCaption)
    {
        try
        {
            if (sshDataConnector is not null)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                using var files = FilesBrowserClientFactory.Build(sshDataConnector, Morph.Global.FileSessionPool);
                var session = await files.Obj.GetOrOpenSession(CancellationToken.None);
                var root = new SftpFileBrowser(files.Obj, session, true, null);

                System.Windows.Input.Mouse.OverrideCursor = null;

                return FileBrowserDialog.ShowDialog(root, browseCaption, null, null, null, false, true, false,
                    string.Empty, System.Windows.Window.GetWindow(this));
            }

            return null;
        }
        catch (Exception exc)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548561989) + exc.Message, this);
            return null;
        }
    }

    /// <summary>
    /// Opens a file browsing dialog.
    /// That dialog can only select a single file, not a folder.
    /// </summary>
    /// <param name="browseCaption">A title to display atop of the dialog.</param>
    /// <returns>The name of the selected file.</returns>
    protected async Task<string?> BrowseTargetAsync(string? browseCaption)
    {
        try
        {
            if (sshDataConnector is not null)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                using var files = FilesBrowserClientFactory.Build(sshDataConnector, Morph.Global.FileSessionPool);
                var session = await files.Obj.GetOrOpenSession(CancellationToken.None);
                var root = new SftpFileBrowser(files.Obj, session, false, null);

                System.Windows.Input.Mouse.OverrideCursor = null;
                return FileBrowserDialog.ShowDialog(root, browseCaption, null, null, null, false, false, false,
                    string.Empty, System.Windows.Window.GetWindow(this));
            }

            return null;
        }
        catch (Exception exc)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548561989) + exc.Message, this);
            return null;
        }
    }
}
