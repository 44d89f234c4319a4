/*
 * Edits a download command's remote file path, local folder path and file-exists option on one
 * page, alongside a shared CommandPanel that handles the connection part of the command.
 * ShowProperties loads the command's values into the boxes. GetPropertyChanges compares the boxes
 * with the command and reports each difference to the ChangeTracker. Apply writes the box values
 * back to the command. Initialize, ShowProperties, GetPropertyChanges, Apply, Validate and Dispose
 * each hand off to CommandPanel first. The connect button follows CommandPanel.CanConnect and is
 * re-evaluated on every show and on every data connector change.
 */
using System;
using Morph;
using Morph.Commands;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
  //#################################################################################################################
  internal sealed partial class AmazonDownloadFileEditor : CommandEditorPageBase
  {
    //-------------------------------------------------------------------------------------------------------------
    public AmazonDownloadFileEditor()
    {
      InitializeComponent();
      RemoteFileBox.Initialize();
      // Registers ShowFileBrowserDialog as the connect button's handler; whether this button can
      // be pressed is decided later by UpdateEnabledButtons, not here.
      RemoteFileBox.AddButton(Global.GetImageSource(Morph.Resources.Constants.ImageConnect),
                              "CommandsAwsCommandConnect",
                              ShowFileBrowserDialog);
      RemoteFileBox.SetDescription("CommandsAwsCommandRemoteFilePathHint");
      // The FileExistsOption property casts SelectedIndex straight to the enum, so the item
      // positions set here are what that mapping depends on.
      ExistsSelector.SetItems<FileExistsOption>();
    }
    //-------------------------------------------------------------------------------------------------------------

    private void UpdateEnabledButtons()
    {
      RemoteFileBox.SetButtonsEnabled(CommandPanel.CanConnect);
    }

    //-------------------------------------------------------------------------------------------------------------
    private string ShowFileBrowserDialog(string expression)
    {
      return CommandPanel.ShowFileBrowserDialog(expression, true);
    }

    //-------------------------------------------------------------------------------------------------------------
    public AmazonCommandDownloadFile GetCommand()
    {
      // Command must be an AmazonCommandDownloadFile, otherwise this cast throws
      // InvalidCastException.
      return (AmazonCommandDownloadFile)Command;
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void Initialize(AmazonCommandBase command, Project project, Morph.Actions.ActionContainer container)
    {
      base.Initialize(command, project, container);
      // The panel receives the same command cast to AmazonS3CommandBase, so the command has to
      // satisfy both that type and AmazonCommandDownloadFile.
      CommandPanel.Initialize((AmazonS3CommandBase)command, project, container);
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void ShowProperties()
    {
      CommandPanel.ShowProperties();
      RemoteFilePath = GetCommand().RemoteFilePath.Clone();
      LocalFolderPath = GetCommand().LocalFolderPath.Clone();
      FileExistsOption = GetCommand().FileExistsOption;
      // Runs after CommandPanel.ShowProperties, so the button state is taken from the panel once
      // it has loaded the command.
      UpdateEnabledButtons();
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void GetPropertyChanges(ChangeTracker changes)
    {
      CommandPanel.GetPropertyChanges(changes);

      // Only values that differ from the command are reported, so a page the user did not touch
      // adds nothing to the tracker.
      if (!RemoteFilePath.Equals(GetCommand().RemoteFilePath))
      {
        changes.ChangedProperty(GetCommand(), "CommandsAwsCommandRemoteFilePath",
          GetCommand().RemoteFilePath, RemoteFilePath);
      }

      if (!LocalFolderPath.Equals(GetCommand().LocalFolderPath))
      {
        changes.ChangedProperty(GetCommand(), "CommandsAwsCommandLocalFolderPath",
          GetCommand().LocalFolderPath, LocalFolderPath);
      }

      if (FileExistsOption != GetCommand().FileExistsOption)
      {
        // The option is reported under the "CommandsHttpCommandFileExistsOption" key, the same key
        // the SharePoint upload editor uses.
        changes.ChangedProperty(GetCommand(), "CommandsHttpCommandFileExistsOption", GetCommand().FileExistsOption, FileExistsOption);
      }
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void Apply()
    {
      // The panel's values are written first, and then this page's three values.
      CommandPanel.Apply();

      GetCommand().RemoteFilePath = RemoteFilePath;
      GetCommand().LocalFolderPath = LocalFolderPath;
      GetCommand().FileExistsOption = FileExistsOption;
    }

    //-------------------------------------------------------------------------------------------------------------
    public override bool Validate()
    {
      // Checks stop at the first failure, so a failing panel leaves both path boxes unvalidated.
      if (!CommandPanel.Validate())
        return false;
      if (!RemoteFileBox.Validate("CommandsAwsCommandRemoteFilePath", null))
        return false;
      if (!LocalFolderBox.Validate("CommandsAwsCommandLocalFolderPath", null))
        return false;

      return true;
    }
    //-------------------------------------------------------------------------------------------------------------
    public override void Dispose()
    {
      // Only CommandPanel is disposed here; the path boxes and selector are not touched.
      CommandPanel.Dispose();
    }
    //-------------------------------------------------------------------------------------------------------------
    private void AwsCommandCredentials_DataConnectorChanged(object sender, EventArgs e)
    {
      // A connector change can alter CanConnect, so the connect button is re-evaluated.
      UpdateEnabledButtons();
    }
    //-------------------------------------------------------------------------------------------------------------
    private TypifiedText RemoteFilePath
    {
      get { return RemoteFileBox.TypifiedText; }
      // The available dataset column names are passed along, so column references in the text can
      // be parsed.
      set { RemoteFileBox.SetTypifiedTextWithColumnNames(value, AvailableDatasetColumnNamesForParsing); }
    }
    //-------------------------------------------------------------------------------------------------------------
    private TypifiedPath LocalFolderPath
    {
      get { return LocalFolderBox.TypifiedPath; }
      set { LocalFolderBox.SetTypfiedPathWithColumnNames(value, AvailableDatasetColumnNamesForParsing); }
    }
    //-------------------------------------------------------------------------------------------------------------
    private FileExistsOption FileExistsOption
    {
      // Maps by position: index 0 is the enum value 0, index 1 is the value 1, and so on.
      get { return (FileExistsOption)ExistsSelector.SelectedIndex; }
      set { ExistsSelector.SelectedIndex = (int)value; }
    }

  }
  //#################################################################################################################
}
