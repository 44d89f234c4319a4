/*
 * Edits a SharePoint upload command's local file path, remote folder path and file-exists option.
 * ShowProperties loads the command's values into the controls and then refreshes the folder
 * browser button. GetPropertyChanges reports each box value that differs from the command to the
 * ChangeTracker. Apply writes all three values back to the command. The remote-folder button is
 * enabled only while IsConnected is true, and RefreshFolderBrowser re-evaluates this. Validation
 * covers the local file box alone.
 */
using System;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
  //#################################################################################################################
  internal sealed partial class UploadFileEditor : ActionCommandPropertiesControl
  {
    //-------------------------------------------------------------------------------------------------------------
    public UploadFileEditor(SharePointCommandUploadFile command):
      base(command)
    {
      InitializeComponent();

      RemoteFolderBox.Initialize();
      // Registers ShowRemoteFolderBrowser as the button's handler; whether the button can be
      // pressed is decided by RefreshFolderBrowser.
      RemoteFolderBox.AddButton(Global.GetImageSource(Morph.Resources.Constants.ImageConnect),
                                "CommandsSharePointCommandAvailableParameters",
                                ShowRemoteFolderBrowser);

      // The FileExistsOption property casts SelectedIndex straight to the enum, so the item
      // positions set here define that mapping.
      ExistsSelector.SetItems<FileExistsOption>();
    }
    //-------------------------------------------------------------------------------------------------------------
    public SharePointCommandUploadFile GetCommand()
    {
      // Command must be a SharePointCommandUploadFile, the type passed to the constructor,
      // otherwise the cast throws.
      return (SharePointCommandUploadFile)Command;
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void ShowProperties()
    {
      LocalFilePath = GetCommand().LocalFilePath.Clone();
      RemoteFolderPath = GetCommand().RemoteFolderPath.Clone();
      FileExistsOption = GetCommand().FileExistsOption;

      // Runs after the values are loaded, so the button state matches the connection at the time
      // the page is shown.
      RefreshFolderBrowser();
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void GetPropertyChanges(ChangeTracker changes)
    {
      // Only values that differ from the command are reported, so an unchanged page adds nothing
      // to the tracker.
      if (!LocalFilePath.Equals(GetCommand().LocalFilePath))
      {
        changes.ChangedProperty(GetCommand(), "CommandsSharePointCommandLocalFilePath",
                                GetCommand().LocalFilePath, LocalFilePath);
      }

      if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
      {
        changes.ChangedProperty(GetCommand(), "CommandsSharePointCommandRemoteFolderPath",
                                GetCommand().RemoteFolderPath, RemoteFolderPath);
      }

      if (FileExistsOption != GetCommand().FileExistsOption)
      {
        // The option is reported under the "CommandsHttpCommandFileExistsOption" key, the same key
        // the Amazon download editor uses.
        changes.ChangedProperty(GetCommand(), "CommandsHttpCommandFileExistsOption",
                                GetCommand().FileExistsOption, FileExistsOption);
      }
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void Apply()
    {
      GetCommand().LocalFilePath = LocalFilePath;
      GetCommand().RemoteFolderPath = RemoteFolderPath;
      GetCommand().FileExistsOption = FileExistsOption;
    }
    //-------------------------------------------------------------------------------------------------------------
    public override bool Validate()
    {
      // Only the local file box is checked; the remote folder path and the option are accepted as
      // they are.
      if (!LocalFileBox.Validate("CommandsSharePointCommandLocalFilePath", null))
        return false;

      return true;
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void RefreshFolderBrowser()
    {
      // The remote-folder button can be pressed only while IsConnected is true.
      RemoteFolderBox.SetButtonsEnabled(IsConnected);
    }
    //-------------------------------------------------------------------------------------------------------------
    private string ShowRemoteFolderBrowser(string expression)
    {
      // Browses through the base class's ShowRemoteFileBrowser with both flags false, and the
      // expression string is passed in and returned.
      return ShowRemoteFileBrowser(expression, false, false);
    }
    //-------------------------------------------------------------------------------------------------------------
    private TypifiedPath LocalFilePath
    {
      get => LocalFileBox.TypifiedPath;
      // The dataset column names are passed along, so column references in the path can be parsed.
      set => LocalFileBox.SetTypfiedPathWithColumnNames(value, AvailableDatasetColumnNamesForParsing);
    }
    //-------------------------------------------------------------------------------------------------------------
    private TypifiedText RemoteFolderPath
    {
      get => RemoteFolderBox.TypifiedText;
      set => RemoteFolderBox.SetTypifiedTextWithColumnNames(value, AvailableDatasetColumnNamesForParsing);
    }
    //-------------------------------------------------------------------------------------------------------------
    private FileExistsOption FileExistsOption
    {
      // Maps by position: index 0 is the enum value 0, index 1 is the value 1, and so on.
      get => (FileExistsOption)ExistsSelector.SelectedIndex;
      set => ExistsSelector.SelectedIndex = (int)value;
    }
  }
  //#################################################################################################################
}
