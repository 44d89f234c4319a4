/*
 * Edits a download command: its remote file path, local folder path and file-exists option are
 * shown in controls, compared with the command, and written back to it. ShowProperties loads the
 * command's values into the boxes, and GetPropertyChanges records each value that differs from the
 * command, with its old and new value. Apply copies all three values onto the command. The
 * file-exists box is read and set through its SelectedIndex cast to and from the option enum, so
 * item order and the enum's numeric values have to line up.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
  internal sealed partial class GoogleDriveCommandDownloadFileControl : CommandEditorBase
  {
    public GoogleDriveCommandDownloadFile GetCommand()
    {
      return (GoogleDriveCommandDownloadFile) GetEditedCommand();
    }

    public GoogleDriveCommandDownloadFileControl(GoogleDriveCommandDownloadFile command) : base(command)
    {
      InitializeComponent();

      // Removes any existing browse buttons so that remote browsing is the box's only browse
      // button.
      remotePathBox.ClearBrowseButtons();
      remotePathBox.AddBrowseButton(Morph.Global.GetImageSource("cloud-download-alt-d.bmp"), "Browse Remote Folder and File(s)", RemoteBrowse);
      fileExistsBox.SetEnumerationSource<FileExistsOption>(null);
    }

    public override void ShowProperties()
    {
      SetRemoteFilePath(GetCommand().RemoteFilePath.Clone());
      SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
      SetFileExistsOption(GetCommand().FileExistsOption);
      
      // Runs after the text is set so the remote box's typified image reflects the loaded path.
      UpdateControls();
    }

    public override void GetPropertyChanges(PropertyChangeCollector theReceiver)
    {
      // Only values that differ are reported, so an unchanged editor adds nothing to the
      // collector.
      if(!GetRemoteFilePath().Equals(GetCommand().RemoteFilePath)) 
        theReceiver.AddProperty(GetCommand(), nameof(GoogleDriveCommandDownloadFile.RemoteFilePath), GetCommand().RemoteFilePath, GetRemoteFilePath());
      if(!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
        theReceiver.AddProperty(GetCommand(), nameof(GoogleDriveCommandDownloadFile.LocalFolderPath), GetCommand().LocalFolderPath, GetLocalFolderPath());
      if(GetFileExistsOption()!=GetCommand().FileExistsOption)
        theReceiver.AddProperty(GetCommand(), nameof(GoogleDriveCommandDownloadFile.FileExistsOption), GetCommand().FileExistsOption,GetFileExistsOption());
   }


    /// <summary>
    /// Unlike GetPropertyChanges, this assigns every value whether or not it changed.
    /// </summary>
    public override void Apply()
    {
      GetCommand().RemoteFilePath = GetRemoteFilePath();
     GetCommand().LocalFolderPath = GetLocalFolderPath();
      GetCommand().FileExistsOption = GetFileExistsOption();
    }

    public override void UpdateControls()
    {
      remotePathBox.SetTypifiedImage(TypifiedImageRootPath());
    }

	  string RemoteBrowse(string fileMask)
    {
      return BrowseForPath(fileMask, true, true);
    }


    TypifiedText GetRemoteFilePath()
    {
      return remotePathBox.TypifiedText;
    }
    void SetRemoteFilePath(TypifiedText theFilePath)
    {
      remotePathBox.SetTypifiedText(theFilePath, PeerVariableRootPath());
    }

    TypifiedPath GetLocalFolderPath()
    {
      return localFolderControl.TypifiedPath;
    }
    void SetLocalFolderPath(TypifiedPath thePath)
    {
      localFolderControl.SetTypfiedPathWithColumnNames(thePath, PeerVariableRootPath());
    }

    FileExistsOption GetFileExistsOption()
    {
      // Position 0 in the box becomes the option whose value is 0, position 1 the option whose
      // value is 1, and so on.
      return (FileExistsOption)fileExistsBox.SelectedIndex;
    }
    void SetFileExistsOption(FileExistsOption v)
    {
      fileExistsBox.SelectedIndex = (int)v;
    }
}
}
