/*
 * A base WPF control for editors of OneDrive command actions. It holds the command it was built
 * for and an optional OneDrive file browser, which must be supplied through SetFileBrowser before
 * BrowseForPath can show a dialog. BeginProgress and EndProgress attach and detach a watcher over
 * the control's Content. SetActionContainer binds an action container's properties to that same
 * Content, so Content should be set first. Derived editors implement showing properties, reporting
 * changes and applying them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.GoogleApi.Drive;
using ActionContainer = Morph.Actions.ActionContainer;

internal abstract class OneDriveControlBase : System.Windows.Controls.UserControl
{
    private readonly OneDriveCommandBase m_Command;
    private OneDriveFileBrowser m_OneDriveFileBrowser;
    private AppControlWatcher m_controlsContainer;
    private ActionContainer m_actionsContainer;

    protected OneDriveControlBase(OneDriveCommandBase command) => m_Command = command;

    public OneDriveCommandBase GetCommand() => m_Command;

    public MetaDataset GetFirstInput() => GetCommand()?.Action?.FirstInput;

    /// <summary>
    /// Returns null without showing anything when no browser has been set, and also returns null
    /// when the dialog throws. In that case it first clears any override cursor so a busy cursor
    /// does not stay on screen, then shows the error message.
    /// </summary>
    public string BrowseForPath(string rootPath, bool allowFiles, bool allowFolders)
    {
        try
        {
            if (m_OneDriveFileBrowser != null)
            {
                m_OneDriveFileBrowser.AllowFiles = allowFiles;
                // Updates the browser's AllowFiles before each dialog and returns whatever path
                // the dialog returns.
                return Morph.FileBrowser.FileBrowserDialog.ShowDialog(
                    m_OneDriveFileBrowser,
                    rootPath,
                    null,
                    null,
                    null,
                    false,
                    allowFolders,
                    true,
                    string.Empty,
                    Window.GetWindow(this));
            }

            return null;
        }
        catch (Exception ex)
        {
            Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548555923) + ex.Message, this);
            return null;
        }
    }

    public bool HasFileBrowser() => m_OneDriveFileBrowser != null;

    /// <summary>
    /// Derived editors react to a new browser by overriding OnFileBrowserSet, which runs after the
    /// field is assigned.
    /// </summary>
    public virtual void SetFileBrowser(OneDriveFileBrowser browser)
    {
        m_OneDriveFileBrowser = browser;
        OnFileBrowserSet();
    }

    public virtual void OnFileBrowserSet()
    {
    }

    public abstract void ShowProperties();

    public abstract void GetPropertyChanges(NamedItemCollection changes);

    public OneDriveCommandAction Action => GetCommand().Action;

    /// <summary>
    /// Watches the current Content with the given click handler; a later call replaces the stored
    /// watcher.
    /// </summary>
    public void BeginProgress(System.Action<EventArgs> handleClickAction)
    {
        m_controlsContainer = new AppControlWatcher(new object[] { Content }, handleClickAction, Array.Empty<string>());
        m_controlsContainer.Attach();
    }

    public void EndProgress() => m_controlsContainer?.Detach();

    public ActionContainer GetActionContainer() => m_actionsContainer;

    public void SetActionContainer(ActionContainer value)
    {
        m_actionsContainer = value;
        // A null container is stored without initializing anything.
        m_actionsContainer?.AutoInitializeProperties(Content);
    }

    public abstract void Apply();

    /// <summary>
    /// The label of a field as its editor writes it (the create-folder editor labels its input
    /// picker and its changes through it); there are no translations, so the text is its own.
    /// </summary>
    protected static string _(string text) => text;
}
