using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Editor for the command that uploads a list of files into a remote folder.
/// </summary>
internal sealed partial class UploadFilesCommandControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UploadFilesCommandControl" /> class.
    /// </summary>
    public UploadFilesCommandControl(SharePointCommandUploadFiles command) : base(command)
    {
        InitializeComponent();
        FolderPathBox.HideListOption();
        // The picker is opened with both flags set to false, and the chosen value becomes the
        // folder path.
        FolderPathBox.ShowInputPicker(Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), path => ShowFileBrowser(path, false, false));
    }

    /// <summary>
    /// Gets the command.
    /// </summary>
    public new SharePointCommandUploadFiles GetCommand()
    {
        return (SharePointCommandUploadFiles)base.GetCommand();
    }

    /// <summary>
    /// Shows the properties.
    /// </summary>
    public override void ShowProperties()
    {
        // The notice is shown only when the first input is not calculated.
        WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, NoticeSection);
        // Passing the current column name lets it appear in the list even if the input dataset
        // does not contain it.
        ColumnPicker.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
        // A clone is edited, so GetPropertyChanges can compare it with the stored path.
        SetFolderPath(GetCommand().RemoteFolderPath.Clone());
        OnContentReady();
    }

    /// <summary>
    /// Collects changes into the change list.
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection changes)
    {
        if (GetColumnName() != GetCommand().FileListColumnName)
        {
            changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548541275), GetCommand().FileListColumnName, GetColumnName());
        }
        // Compared with Equals, not reference, because the box holds its own copy.
        if (!GetFolderPath().Equals(GetCommand().RemoteFolderPath))
        {
            changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542528), GetCommand().RemoteFolderPath, GetFolderPath());
        }
    }

    /// <summary>
    /// Applies the GUI values to the command.
    /// </summary>
    public override void Apply()
    {
        GetCommand().FileListColumnName = GetColumnName();
        GetCommand().RemoteFolderPath = GetFolderPath();
    }

    /// <summary>
    /// Updates the folder input mode.
    /// </summary>
    public override void OnContentReady()
    {
        // The folder box's input mode follows whether a browser is available.
        FolderPathBox.SetInputDateMode(HasBrowser());
    }

    string GetColumnName()
    {
        return ColumnPicker.SelectedValue;
    }

    TypifiedText GetFolderPath()
    {
        return FolderPathBox.TypifiedText;
    }

    void SetFolderPath(TypifiedText value)
    {
        FolderPathBox.SetValueWithColumns(value, GetFirstInput());
    }
}
