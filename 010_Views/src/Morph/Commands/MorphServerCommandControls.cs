/*
 * Edits an upload-file command in a form with a local file path, a server folder path and a
 * file-exists option. ShowProperties fills the controls from the command, GetPropertyChanges
 * records each field whose control value differs from the command, and Apply writes all three
 * back. Server browsing depends on SetServerSession: a live connection creates the
 * ServerFileBrowser that the folder picker's callback uses, and any other connection clears it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands;

internal partial class MorphServerCommandUploadFileControl
{
    /// <summary>
    /// Null until SetServerSession gets a live connection, and reset to null when a later
    /// connection is missing or not alive.
    /// </summary>
    private ServerFileBrowser _fileBrowser;


    public MorphServerCommandUploadFileControl()
    {
        InitializeComponent();
        ctlServerFolderPath.HideListOption();
        // ShowFileBrowserDialog is handed over as the picker's callback, so the picker only works
        // while _fileBrowser is set.
        ctlServerFolderPath.ShowInputPicker(Global.GetImageSource("folder_batch.png"), "Browse a server folder", ShowFileBrowserDialog);
        rsFileExistsOption.SetEnumOptionsExcept<FileExistsOption>(null);
    }


    /// <summary>
    /// A hard cast, so every access throws InvalidCastException if GetCommand returns some other
    /// command type; it is re-read on each use rather than cached.
    /// </summary>
    public MorphServerCommandUploadFile CastedCommand => (MorphServerCommandUploadFile)GetCommand();

    
    public override void ShowProperties()
    {
        LocalFilePath = CastedCommand.LocalFilePath.Clone();
        ServerFolderPath = CastedCommand.ServerFolderPath.Clone();
        FileExistsOption = CastedCommand.FileExistsOption;
    }

    
    /// <summary>
    /// Paths are compared with Equals and the enum with !=, and each differing field is added with
    /// its name, old value and new value; if nothing was edited, no item is added.
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!LocalFilePath.Equals(CastedCommand.LocalFilePath))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.LocalFilePath), CastedCommand.LocalFilePath, LocalFilePath);

        if (!ServerFolderPath.Equals(CastedCommand.ServerFolderPath))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ServerFolderPath), CastedCommand.ServerFolderPath, ServerFolderPath);

        if (FileExistsOption != CastedCommand.FileExistsOption)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FileExistsOption), CastedCommand.FileExistsOption, FileExistsOption);
    }

    
    /// <summary>
    /// Writes every field unconditionally, whether or not GetPropertyChanges reported it as
    /// changed.
    /// </summary>
    public override void Apply()
    {
        CastedCommand.LocalFilePath = LocalFilePath;
        CastedCommand.ServerFolderPath = ServerFolderPath;
        CastedCommand.FileExistsOption = FileExistsOption;
    }

    
    public override bool RequiresConnection => true;

    
    public override void SetServerSession(IServerConnection connection)
    {
        // The property pattern matches only a non-null connection whose IsAlive is true; a null or
        // dead connection takes the else branch.
        if (connection is { IsAlive: true })
        {
            _fileBrowser = new ServerFileBrowser(connection, false, null);
            ctlServerFolderPath.SetInputDateMode(true);
        }
        else
        {
            _fileBrowser = null;
            ctlServerFolderPath.SetInputDateMode(false);
        }
    }

    /// <summary>
    /// Returns the path picked in the dialog, or an empty string when no browser exists because no
    /// live connection was set.
    /// </summary>
    private string ShowFileBrowserDialog(string path)
    {
        return _fileBrowser == null
            ? string.Empty
            : FileBrowserDialog.ShowDialog(_fileBrowser, path, null, null, null, false, false, true, string.Empty, Window.GetWindow(this));
    }

    
    private TypifiedPath LocalFilePath
    {
        get => ctlLocalFilePath.TypifiedPath;
        set => ctlLocalFilePath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
    }
    
    private TypifiedText ServerFolderPath
    {
        get => ctlServerFolderPath.TypifiedText;
        set => ctlServerFolderPath.SetValueWithColumns(value, GetFirstInput());
    }

    /// <summary>
    /// The selected index and the enum value are cast into each other directly, so index 0 maps to
    /// the enum member with value 0; this holds only if the options were loaded in enum order.
    /// </summary>
    private FileExistsOption FileExistsOption
    {
        get => (FileExistsOption)rsFileExistsOption.SelectedIndex;
        set => rsFileExistsOption.SelectedIndex = (int)value;
    }
}
