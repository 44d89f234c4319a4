using System;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Commands;


namespace Editors
{
  /// <summary>
  /// Interaction logic for Amazon_Manage_Files_UserControl.xaml
  /// </summary>
  internal sealed partial class DeleteFileSettingsPage : CommandEditorPageBase
  {

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the DeleteFileSettingsPage class.
    /// </summary>
    public DeleteFileSettingsPage()
    {
      // InitializeComponent must run first because PathPicker, NotFoundSelector and S3Control are
      // created by it.
      InitializeComponent();

      this.PathPicker.InitializeBrowseMode();
      // The browse callback is fixed here, but whether browsing is enabled is decided later by
      // UpdateDependentControls.
      this.PathPicker.SetFileBrowseMode(Morph.Global.GetImageSource("Morph.Commands.Amazon.ico"), "All Files|*.*", new Func<string, string>(GetPathToBrowseTo));
      this.PathPicker.SetHintText(LocalizedStrings.Get(977465352));
      // The selector is filled in enum order, so that SelectedIndex equals the FileNotFoundOption
      // value that GetFileNotFoundOption and SetFileNotFoundOption cast between.
      this.NotFoundSelector.FillWithEnum<FileNotFoundOption>();
    }
    #endregion

    public AmazonCommandDeleteFile GetCommand()
    {
      return (AmazonCommandDeleteFile)GetCommandObject();
    }

    #region Custom Methods

    /// <summary>
    /// Initialize the control
    /// </summary>
    /// <param name="command">The command to edit</param>
    /// <param name="iProject">The project we are working in</param>
    /// <param name="hostActionContainer">The action container hosting the command</param>
    public override void Initialize(AmazonCommandBase command, Project iProject, ActionContainer hostActionContainer)
    {
      base.Initialize(command, iProject, hostActionContainer);
      // The command must also be an AmazonS3CommandBase; any other type makes this cast throw
      // InvalidCastException.
      S3Control.Initialize((AmazonS3CommandBase)command, iProject, hostActionContainer);
    }


    public override void ShowProperties()
    {
      // show base class properties
      this.S3Control.ShowProperties();

      // SHOW OTHER PROPERTIES
      SetRemoteFilePathConnectionId(this.GetCommand().RemoteFilePath.Clone());
      SetFileNotFoundOption(GetCommand().FileNotFoundOption);

      // Browse availability follows the S3 control's connection state, so it is refreshed after
      // the values are loaded.
      UpdateDependentControls();
    }

    public override void GetPropertyChanges(ChangeTracker changeLog)
    {
      // call base class first
      this.S3Control.GetPropertyChanges(changeLog);

      // TypifiedText is compared with Equals; the change is logged with the stored value first and
      // the edited value second.
      if (!this.GetRemoteFilePathConnectionId().Equals(this.GetCommand().RemoteFilePath))
      {
        changeLog.AddChange(this.GetCommand(), LocalizedStrings.Get(977465316), this.GetCommand().RemoteFilePath, this.GetRemoteFilePathConnectionId());
      }

      if (this.GetFileNotFoundOption() != this.GetCommand().FileNotFoundOption)
      {
        changeLog.AddChange(this.GetCommand(), LocalizedStrings.Get(977465311), this.GetCommand().FileNotFoundOption, this.GetFileNotFoundOption());
      }
    }

    /// <summary>
    /// Saves changes to the property
    /// </summary>
    public override void Apply()
    {
      // The S3 settings are written before this page's own two properties.
      S3Control.Apply();
      this.GetCommand().RemoteFilePath = this.GetRemoteFilePathConnectionId();
      this.GetCommand().FileNotFoundOption = this.GetFileNotFoundOption();
    }


    /// <summary>
    /// Validation stops at the first failing control, so only one problem is reported at a time.
    /// </summary>
    public override bool Validate()
    {
      // call base class first
      if (!S3Control.Validate())
      {
        return false;
      }

      // REMOTE FILE PATH
      if (!this.PathPicker.ValidateSingle("Connect To<ConnectionId>", null))
      {
        return false;
      }



      // if all else passed return true
      return true;
    }


    /// <summary>
    /// Only S3Control is disposed here.
    /// </summary>
    public override void Dispose() { S3Control.Dispose(); }

    #endregion



    #region Event Handling/Execution

    #region DependentControls_Update

    /// <summary>
    /// Event handler that refreshes the controls depending on the connection state.
    /// </summary>
    private void DependentControls_Update(object sender, System.EventArgs e)
    {
      UpdateDependentControls();
    }

    /// <summary>
    /// Enables browsing for the remote path only when a connection can be made.
    /// </summary>
    private void UpdateDependentControls()
    {
      // Browsing is possible only when the S3 control reports that it can connect.
      this.PathPicker.SetBrowseEnabled(this.S3Control.CanConnect);
    }
    #endregion DependentControls_Update


    #region GetPathToBrowseTo

    /// <summary>
    /// Function to control the textbox's browse mode.
    /// </summary>
    private string GetPathToBrowseTo(string value)
    {
      // PathPicker calls this with its current text, and the returned path becomes the new value.
      return this.S3Control.ShowFileBrowserDialog(value, true);
    }
    #endregion GetPathToBrowseTo

    #region Local_GetRemoteFilePathConnectionId

    /// <summary>
    /// Function to return the remote file path
    /// </summary>
    private TypifiedText GetRemoteFilePathConnectionId()
    {
      return this.PathPicker.TypifiedText;
    }
    #endregion Local_GetRemoteFilePathConnectionId

    #region Local_SetRemoteFilePathConnectionId

    /// <summary>
    /// Function to Set the remote file path
    /// </summary>
    private void SetRemoteFilePathConnectionId(TypifiedText value)
    {
      this.PathPicker.SetText(value, GetVariableProvider());
    }
    #endregion Local_SetRemoteFilePathConnectionId

    #region Local_GetFileNotFoundOption

    /// <summary>
    /// Function to Get the FileNotFoundOption selection
    /// </summary>
    private FileNotFoundOption GetFileNotFoundOption()
    {
      // The cast depends on item order matching enum values; with no selection the index is -1 and
      // the cast yields -1.
      return (FileNotFoundOption)this.NotFoundSelector.SelectedIndex;
    }
    #endregion Local_GetFileNotFoundOption
    #region Local_SetFileNotFoundOption

    /// <summary>
    /// Function to Set the FileNotFoundOption selection
    /// </summary>
    private void SetFileNotFoundOption(FileNotFoundOption value)
    {
      this.NotFoundSelector.SelectedIndex = (Int32)value;
    }
    #endregion Local_SetFileNotFoundOption

    #endregion
  }
}
