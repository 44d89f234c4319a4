/*
 * Edits a server list-folders command. ShowProperties loads a folder path box and a column panel
 * from the command, GetPropertyChanges compares them against it, and Apply writes them back.
 * RequiresConnection makes the editor depend on a server session. SetServerSession creates a
 * ServerFileBrowser for a live connection and clears it otherwise. The path box's picker browses
 * only while that browser exists.
 */
using System;
using System.Linq;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Resources = Morph.Workflow.Properties.Resources;

namespace Views;

internal sealed partial class MorphServerListFoldersEditor : PropertyEditorBase
{
    /// <summary>
    /// Set by SetServerSession: a browser for a live connection, and null otherwise.
    /// </summary>
    private ServerFileBrowser? _fileBrowser;

    public MorphServerListFoldersEditor()
    {
        InitializeComponent();
        ServerPathBox.HideListOption();
        ServerPathBox.ShowInputPicker(
            Global.GetImageSource(ResourceStrings.ResolveString(548614978)),
            ResourceStrings.ResolveString(548614936),
            path =>
            {
                // With no live session, the picker returns an empty string and opens no dialog.
                if (_fileBrowser != null)
                {
                    // The dialog is owned by this control's window, so it stays modal over it.
                    return FileBrowserDialog.ShowDialog(_fileBrowser, path, null, null, null, false, false, true, string.Empty, Window.GetWindow(this));
                }

                return string.Empty;
            });
    }

    public MorphServerCommandListFolders GetCommand9()
    {
        // The cast throws InvalidCastException if the base command is of another type.
        return (MorphServerCommandListFolders) GetCommand();
    }

    public override void ShowProperties()
    {
        // A clone is shown, so edits stay off the command until Apply.
        Path = GetCommand9().FolderPath.Clone();
        SetColumns(GetCommand9().Columns);
    }

    public override void GetPropertyChanges(NamedItemCollection builder)
    {
        // A differing path is logged with the command's value first and the edited value second.
        if (!Path.Equals(GetCommand9().FolderPath))
        {
            builder.AddItem(GetCommand9(), nameof(MorphServerCommandListFolders.FolderPath), GetCommand9().FolderPath, Path);
        }

        // SequenceEqual is order-sensitive, so a reordering of the columns alone is logged.
        if (!GetCommand9().Columns.SequenceEqual(GetColumns()))
        {
            builder.AddItem(GetCommand9(), Morph.Workflow.Properties.Resources.DisplayColumnsProperty, GetCommand9().Columns, GetColumns());
        }
    }

    public override void Apply()
    {
        // Path reads the box, so the edited value is stored rather than the clone made in
        // ShowProperties.
        GetCommand9().FolderPath = Path;
        GetCommand9().Columns = GetColumns();
    }

    public override bool RequiresConnection
    {
        // Always true for this editor.
        get { return true; }
    }

    public override void SetServerSession(IServerConnection serverConnection)
    {
        // A connection that exists but is no longer alive is handled the same as null.
        if (serverConnection != null && serverConnection.IsAlive)
        {
            _fileBrowser = new ServerFileBrowser(serverConnection, false, null);
            // The path box's mode follows whether a browser is available.
            ServerPathBox.SetInputDateMode(true);
        }
        else
        {
            _fileBrowser = null;
            ServerPathBox.SetInputDateMode(false);
        }
    }

    TypifiedText Path
    {
        get { return ServerPathBox.TypifiedText; }
        // The first input is handed to the box together with the value.
        set { ServerPathBox.SetValueWithColumns(value, GetFirstInput()); }
    }

    FolderColumnCollection GetColumns()
    {
        return ServerStatusPanel.LoadEnumCollection<FolderColumn, FolderColumnCollection>();
    }

    void SetColumns(FolderColumnCollection columns)
    {
        ServerStatusPanel.AddUnselectedEnumValues<FolderColumn, FolderColumnCollection>(columns, null);
    }
}
