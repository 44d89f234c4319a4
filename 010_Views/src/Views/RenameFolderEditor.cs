/*
 * Edits a rename-folder command in three steps. ShowProperties copies the command's target folder
 * path, new name and not-found option into the controls. GetPropertyChanges records each control
 * value that differs from the command, and Apply writes all three values back. SetServerSession
 * controls the folder picker: a live connection creates a server file browser, otherwise the
 * picker yields an empty string. Each accessor casts GetCommand to MorphServerCommandRenameFolder,
 * so the editor must be given that command type.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Windows;
#nullable enable
namespace Views;

/// <inheritdoc />
/// <summary>
/// Allows the user to configure properties for a <see cref="T:MorphServerCommandRenameFolder" />.
/// </summary>
/// <seealso cref="T:PropertyEditorBase" />
/// <seealso cref="T:System.Windows.Markup.IComponentConnector" />
internal sealed partial class RenameFolderEditor : PropertyEditorBase, System.Windows.Markup.IComponentConnector
{
    /// <summary>
    /// Stays null until SetServerSession sees a live connection; the picker callback checks it on
    /// every use.
    /// </summary>
    private ServerFileBrowser? fileBrowser = null;
    /// <summary>
    /// Initializes a new instance of the <see cref="RenameFolderEditor"/> class.
    /// </summary>
    public RenameFolderEditor()
    {
        InitializeComponent();
        Folder.HideListOption();
        Folder.ShowInputPicker(Morph.Global.GetImageSource("FolderIcon"), "Folder", (p) =>
        {
            // The picker can be opened with no live connection, and then it returns an empty
            // string.
            if (fileBrowser != null)
            {
                return Morph.FileBrowser.FileBrowserDialog.ShowDialog(fileBrowser, p, null, null, null, false, false, false, String.Empty, Window.GetWindow(this));
            }
            else
            {
                return String.Empty;
            }
        });
        NotFoundOption.SetEnumOptionsExcept<FolderNotFoundOption>(null);
    }

    public MorphServerCommandRenameFolder GetRenameFolderCommand() => (MorphServerCommandRenameFolder)GetCommand();

    public override void ShowProperties()
    {
        // The controls get clones rather than the command's own values, so edits reach the command
        // only through Apply.
        SetTargetFolderPath(GetRenameFolderCommand().TargetFolderPath.Clone());
        SetNewName(GetRenameFolderCommand().NewName.Clone());
        SetFolderNotFoundOption(GetRenameFolderCommand().FolderNotFoundOption);
    }

    public override void GetPropertyChanges(NamedItemCollection pc)
    {
        // Each field is compared on its own, so a field left unchanged adds no entry and an
        // untouched editor adds none at all.
        if (!GetTargetFolderPath().Equals(GetRenameFolderCommand().TargetFolderPath))
        {
            pc.AddItem(GetRenameFolderCommand(), nameof(MorphServerCommandRenameFolder.TargetFolderPath), GetRenameFolderCommand().TargetFolderPath, GetTargetFolderPath());
        }

        if (!GetNewName().Equals(GetRenameFolderCommand().NewName))
        {
            pc.AddItem(GetRenameFolderCommand(), "New name", GetRenameFolderCommand().NewName, GetNewName());
        }

        if (GetFolderNotFoundOption() != GetRenameFolderCommand().FolderNotFoundOption)
        {
            pc.AddItem(GetRenameFolderCommand(), nameof(MorphServerCommandRenameFolder.FolderNotFoundOption), GetRenameFolderCommand().FolderNotFoundOption, GetFolderNotFoundOption());
        }
    }

    public override void Apply()
    {
        GetRenameFolderCommand().TargetFolderPath = GetTargetFolderPath();
        GetRenameFolderCommand().NewName = GetNewName();
        GetRenameFolderCommand().FolderNotFoundOption = GetFolderNotFoundOption();
    }

    public override bool RequiresConnection => true;

    public override void SetServerSession(Morph.DataDrivers.MorphServer.IServerConnection serverConnection)
    {
        // The connection is checked each time a session is set, so a dead connection clears any
        // earlier browser.
        if(serverConnection.IsAlive)
        {
            fileBrowser = new ServerFileBrowser(serverConnection, true, null);
            Folder.SetInputDateMode(true);
        }
        else
        {
            fileBrowser = null;
            Folder.SetInputDateMode(false);
        }
    }

    private TypifiedText GetTargetFolderPath()
    {
        return Folder.TypifiedText;
    }

    private void SetTargetFolderPath(TypifiedText value)
    {
        Folder.SetValueWithColumns(value, GetFirstInput());
    }

    private TypifiedText GetNewName()
    {
        return NewName.TypifiedText;
    }

    private void SetNewName(TypifiedText value)
    {
        NewName.SetValueWithColumns(value, GetFirstInput());
    }

    private FolderNotFoundOption GetFolderNotFoundOption()
    {
        // The selected index is cast straight to the enum, so the list order must match the enum's
        // values: index 0 gives the member whose value is 0.
        return (FolderNotFoundOption)NotFoundOption.SelectedIndex;
    }

    private void SetFolderNotFoundOption(FolderNotFoundOption value)
    {
        NotFoundOption.SelectedIndex = (Int32)value;
    }
}
