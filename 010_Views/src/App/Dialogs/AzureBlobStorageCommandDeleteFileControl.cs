/*
 * Edits the settings of an AzureBlobStorageCommandDeleteFile command through a remote path text
 * box and a file-not-found selector. ShowProperties loads the command's values into the controls.
 * GetPropertyChanges compares the controls with the command and reports each difference as a
 * change message naming the matching setter. Apply writes the control values straight onto the
 * command.
 */
using System;
using System.Threading.Tasks;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App.Dialogs
{
  internal sealed partial class AzureBlobStorageCommandDeleteFileControl : CommandEditorBase

  {

    public AzureBlobStorageCommandDeleteFileControl(AzureBlobStorageCommandDeleteFile obj) : base(obj) { InitializeComponent(); this.remotePathTextBox.Initialize(); this.remotePathTextBox.PopulateTextType(Global.GetImageSource(""), "", new Func<string, Task<string>>(this.Converter_TextTypeTypeConversion)); this.fileNotFoundSelector.Fill<FileNotFoundOption>(); }

    public AzureBlobStorageCommandDeleteFile GetCommand() => (AzureBlobStorageCommandDeleteFile)this.Command;

    public override void ShowProperties()
    {
      this.SetRemoteFilePathObject(this.GetCommand().RemoteFilePath.Clone());
      this.SetFileNotFoundAction(this.GetCommand().FileNotFoundOption);
      this.RefreshFileNotFound();
    }

    public override void GetPropertyChanges(PropertyChangeList changedOwner)
    {
      // A property is reported only when it differs. Each message carries the command as target,
      // the setter name, the command's current value and the control's value, in that order; the
      // command itself is not changed here.
      if (!this.GetRemoteFilePathObject().Equals(this.GetCommand().RemoteFilePath))
        changedOwner.SendChangeMessage((object)this.GetCommand(), "SetRemoteFilePathObject", (object)this.GetCommand().RemoteFilePath, (object)this.GetRemoteFilePathObject());
      if (this.GetFileNotFoundAction() != this.GetCommand().FileNotFoundOption)
        changedOwner.SendChangeMessage((object)this.GetCommand(), "SetFileNotFoundAction", (object)this.GetCommand().FileNotFoundOption, (object)this.GetFileNotFoundAction());
    }
    public override void Apply()
    {
      this.GetCommand().RemoteFilePath = this.GetRemoteFilePathObject();
      this.GetCommand().FileNotFoundOption = this.GetFileNotFoundAction();
    }

    public override bool Validate()
    {
      // Only the path box is checked, under the label "File Name"; any selector value passes.
      if (!this.remotePathTextBox.Validate("File Name"))
        return false;
      return true;
    }

    public override void RefreshFileNotFound() => this.remotePathTextBox.SetConvertedTextType(this.ConvertTextType());

    private TypifiedText GetRemoteFilePathObject() => this.remotePathTextBox.TypifiedText;

    private void SetRemoteFilePathObject(TypifiedText typifiedText) => this.remotePathTextBox.SetTypifiedTextWithColumnNames(typifiedText, this.GetColumnNames());

    /// <summary>
    /// Casts the selected position straight to the enum, so the selector's items must be in the
    /// enum's numeric order from 0: index 2 becomes the value 2.
    /// </summary>
    private FileNotFoundOption GetFileNotFoundAction() => (FileNotFoundOption)this.fileNotFoundSelector.SelectedIndex;

    private void SetFileNotFoundAction(FileNotFoundOption value) => this.fileNotFoundSelector.SelectedIndex = (int)value;

  }
}
