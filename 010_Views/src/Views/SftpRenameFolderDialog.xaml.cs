using System;

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Morph.Controls;

namespace Views
{
  internal sealed partial class SftpRenameFolderDialog : FileTransferPanelBase
  {
    public SftpRenameFolderDialog()
    {
      InitializeComponent();
      this.sourcePathBox.HideListOption();
      this.sourcePathBox.ShowAsyncInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)),  ResourceStrings.ResolveString(548614936),     new Func<string,  System.Threading.Tasks.Task<string>>(this.BrowseTargetAsync));
      this.newNameBox.HideListOption();
      this.notFoundOptionList.SetEnumOptionsExcept<Morph.CSContracts.FolderNotFoundOption>(null);
      this.existsOptionList.SetEnumOptionsExcept<Morph.CSContracts.FolderConflictOption>(null);
    }

    public Morph.CSContracts.Commands.FileTransferCommandSftpRenameFolder GetCommand()
    {
      return (Morph.CSContracts.Commands.FileTransferCommandSftpRenameFolder)this.GetTransferCommand();
    }

    public override void ShowProperties()
    {
      // Clones the values so that edits stay in the panel until Apply, and GetPropertyChanges can
      // still compare against the command's original values.
      this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
      this.SetNewName(this.GetCommand().NewName.Clone());
      this.SetFolderNotFoundOption(this.GetCommand().FolderNotFoundOption);
      this.SetFolderExistsOption(this.GetCommand().FolderExistsOption);
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548542528),  this.GetCommand().RemoteFolderPath,  this.GetRemoteFolderPath());
      if (!this.GetNewName().Equals(this.GetCommand().NewName))
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548563561),  this.GetCommand().NewName,  this.GetNewName());
      if (this.GetFolderNotFoundOption() != this.GetCommand().FolderNotFoundOption)
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548542569),  this.GetCommand().FolderNotFoundOption,  this.GetFolderNotFoundOption());
      if (this.GetFolderExistsOption() != this.GetCommand().FolderExistsOption)
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548542829),  this.GetCommand().FolderExistsOption,  this.GetFolderExistsOption());
    }

    public override void Apply()
    {
      this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
      this.GetCommand().NewName = this.GetNewName();
      this.GetCommand().FolderNotFoundOption = this.GetFolderNotFoundOption();
      this.GetCommand().FolderExistsOption = this.GetFolderExistsOption();
    }

    public override void SetDataConnector(Morph.CSContracts.DataConnectors.SshDataConnector connector)
    {
      base.SetDataConnector(connector);
      // Turns the path box's input mode on only while a connector is set.
      this.sourcePathBox.SetInputDateMode(connector != null);
    }

    private Morph.CSContracts.TypifiedText GetRemoteFolderPath()
    {
      return this.sourcePathBox.TypifiedText;
    }

    private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText path)
    {
      this.sourcePathBox.SetValueWithColumns(path,  this.GetSourceDataset());
    }

    private Morph.CSContracts.TypifiedText GetNewName()
    {
      return this.newNameBox.TypifiedText;
    }

    private void SetNewName(Morph.CSContracts.TypifiedText name)
    {
      this.newNameBox.SetValueWithColumns(name,  this.GetSourceDataset());
    }

    private Morph.CSContracts.FolderNotFoundOption GetFolderNotFoundOption()
    {
      // Like the other option lists, the index maps to the enum by position, so the list order
      // must follow the enum's declared order.
      return (Morph.CSContracts.FolderNotFoundOption)this.notFoundOptionList.SelectedIndex;
    }

    private void SetFolderNotFoundOption(Morph.CSContracts.FolderNotFoundOption option)
    {
      this.notFoundOptionList.SelectedIndex = (int)option;
    }

    private Morph.CSContracts.FolderConflictOption GetFolderExistsOption()
    {
      return (Morph.CSContracts.FolderConflictOption)this.existsOptionList.SelectedIndex;
    }

    private void SetFolderExistsOption(Morph.CSContracts.FolderConflictOption option)
    {
      this.existsOptionList.SelectedIndex = (int)option;
    }
  }
}
