/*
 * Edits an upload-file command: a local file path, a remote folder path and the action taken when
 * the file already exists. Three private properties map these values directly onto the controls.
 * LoadFromCommand fills the controls from clones of the command's paths, RecordChanges lists each
 * value that differs from the command, and SaveToCommand writes the values back. Only the local
 * path is checked by ValidateInput.
 */
using System;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
  /// <summary>
  /// Interaction logic for SharePointCommandUploadFileControl.xaml
  /// </summary>
  internal sealed partial class UploadFileEditor : CommandEditorBase3
  {
    #region Constructors

    public UploadFileEditor(SharePointCommandUploadFile command)
      : base(command)
    {
      InitializeComponent();

      remoteFolderControl.SelectParameterLabel();
      // The adornment converts a typed optional parameter value into the text shown in the remote
      // folder box.
      remoteFolderControl.SetAdornment(AppServices.GetImage(ResourceStrings.Lookup(1419665111)), ResourceStrings.Lookup(1419665319), (string s) => TypifiedOptionalParameterValueToString(s, false, false));

      // The enum items are loaded here so that the selector's indexes match the FileExistsAction
      // values cast in the property below.
      existsActionSelector.LoadEnumItems<FileExistsAction>();
    }

    #endregion


    #region Public methods

    public SharePointCommandUploadFile GetCommand()
    {
      return (SharePointCommandUploadFile)GetEditedCommand();
    }

    public override void LoadFromCommand()
    {
      // Clones keep edits in the controls from changing the command before SaveToCommand.
      LocalFilePath = GetCommand().LocalFilePath.Clone();
      RemoteFolderPath = GetCommand().RemoteFolderPath.Clone();
      FileExistsAction = GetCommand().FileExistsAction;

      RefreshTargetText();
    }

    /// <summary>
    /// Each changed field is recorded with the command's current value as the old value and the
    /// edited value as the new one; unchanged fields add nothing.
    /// </summary>
    public override void RecordChanges(PropertyChangeList unsavedChanges)
    {
      if (!LocalFilePath.Equals(GetCommand().LocalFilePath))
      {
        unsavedChanges.AddChange(GetCommand(), ResourceStrings.Lookup(1419661638), GetCommand().LocalFilePath, LocalFilePath);
      }

      if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
      {
        unsavedChanges.AddChange(GetCommand(), ResourceStrings.Lookup(1419665340), GetCommand().RemoteFolderPath, RemoteFolderPath);
      }

      if (FileExistsAction != GetCommand().FileExistsAction)
      {
        unsavedChanges.AddChange(GetCommand(), ResourceStrings.Lookup(1419665189), GetCommand().FileExistsAction, FileExistsAction);
      }
    }

    public override void SaveToCommand()
    {
      GetCommand().LocalFilePath = LocalFilePath;
      GetCommand().RemoteFolderPath = RemoteFolderPath;
      GetCommand().FileExistsAction = FileExistsAction;
    }

    public override bool ValidateInput()
    {
      if (!pathControl.Validate(ResourceStrings.Lookup(1419661658), null))
      {
        return false;
      }

      return true;
    }

    public override void RefreshTargetText()
    {
      // The remote folder box's state follows whether the parameter value is optional.
      remoteFolderControl.SetTextBoxState(IsParameterValueOptional());
    }

    #endregion


    #region Private methods

    TypifiedPath LocalFilePath
    {
      get => pathControl.TypifiedPath;
      set => pathControl.TypifiedPath = value;
    }

    TypifiedText RemoteFolderPath
    {
      get => remoteFolderControl.TypifiedText;
      set => remoteFolderControl.TypifiedText = value;
    }

    FileExistsAction FileExistsAction
    {
      get => (FileExistsAction)existsActionSelector.SelectedIndex;
      set => existsActionSelector.SelectedIndex = (int)value;
    }

    #endregion
  }
}
