using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;

namespace Views;

/// <summary>Interaction logic for AzureBlobListFilesEditor.xaml</summary>
internal sealed partial class AzureBlobListFilesEditor : BlobCommandEditorBase
{
    /// <summary>Constructor.</summary>
    /// <param name="command">The command object.</param>
    public AzureBlobListFilesEditor(AzureBlobStorageCommandListFiles command) : base(
     command)
    {
        InitializeComponent();
        FolderPathEditor.HideListOption();
        FolderPathEditor.ShowAsyncInputPicker(
                                              Global.GetImageSource(@"element-child-file"), @"TEMPLATE_ICON_BUTTON_SELECT_BY_NAME_TIP",
                                              new Func<string, Task<string>>(PickFolderAsync));
    }

    /// <summary>Gets the command object to which the interface is bound.</summary>
    /// <returns>The command object.</returns>
    public new AzureBlobStorageCommandListFiles GetCommand() => (AzureBlobStorageCommandListFiles)base.GetCommand();

    /// <summary>Show the command's values in the controls (the path as a clone, so edits stay off
    /// the command until Apply).</summary>
    public override void ShowProperties()
    {
        RemoteFolderPath_Set(GetCommand().RemoteFolderPath.Clone());
        Columns_Set(GetCommand().Columns);
        IncludeSubfolders_Set(GetCommand().IncludeSubfolders);
    }

    /// <summary>Record the differences between the controls and the command object.</summary>
    /// <param name="propertyChanges">The object in which to record the changes.</param>
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
            propertyChanges.AddItem(GetCommand(),
                                    ResourceStrings.ResolveString(548542528), GetCommand().RemoteFolderPath,
                                    RemoteFolderPath);
        // Columns are compared element by element in order, so a reordered list counts as a
        // change.
        if (!GetCommand().Columns.SequenceEqual(Columns))
            propertyChanges.AddItem(GetCommand(),
                                    @"Columns", GetCommand().Columns,
                                    Columns);
        if (IncludeSubfolders != GetCommand().IncludeSubfolders)
            propertyChanges.AddItem(GetCommand(), ResourceStrings.ResolveString(548544274),
                                    GetCommand().IncludeSubfolders,
                                    IncludeSubfolders);
    }

    /// <summary>Update the command object with the changes from the controls.</summary>
    public override void Apply()
    {
        GetCommand().RemoteFolderPath = RemoteFolderPath;
        GetCommand().Columns = Columns;
        GetCommand().IncludeSubfolders = IncludeSubfolders;
    }

    /// <summary>Update the interface if the changed arguments require this.</summary>
    public override void OnFileBrowserChanged()
    {
        FolderPathEditor.SetInputDateMode(HasFileBrowser());
    }

    /// <summary>Gets the remote folder path.</summary>
    TypifiedText RemoteFolderPath => FolderPathEditor.TypifiedText;

    /// <summary>Sets the remote folder path.</summary>
    /// <param name="value">The value to set.</param>
    void RemoteFolderPath_Set(TypifiedText value) =>
        FolderPathEditor.SetValueWithColumns(value, GetFirstInput());

    /// <summary>Gets the checked columns.</summary>
    FileColumnCollection Columns => ColumnsEditor.LoadEnumCollection<FileColumn, FileColumnCollection>();

    /// <summary>Lists every column, checking the given ones.</summary>
    /// <param name="value">The columns to check.</param>
    void Columns_Set(FileColumnCollection value) =>
        ColumnsEditor.AddUnselectedEnumValues<FileColumn, FileColumnCollection>(value, null);

    /// <summary>Gets a value indicating whether subfolders are included.</summary>
    bool IncludeSubfolders => IncludeSubfoldersToggle.IsChecked.Value;

    /// <summary>Sets a value indicating whether subfolders are included.</summary>
    /// <param name="value">The value to set.</param>
    void IncludeSubfolders_Set(bool value) => IncludeSubfoldersToggle.IsChecked = value;

    /// <summary>Refresh the interface.</summary>
    /// <param name="sender">See WPF documentation.</param>
    /// <param name="e">See WPF documentation.</param>
    private void Editor_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs on Loaded so the folder editor's input mode matches whether a file browser is
        // available.
        OnFileBrowserChanged();
    }
}
