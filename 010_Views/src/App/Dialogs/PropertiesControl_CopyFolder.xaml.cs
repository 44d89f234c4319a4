/*
 * Edits a copy-folder command's source path, destination path and "exists" option. The constructor
 * gives both path editors a browse entry and fills the option selector from the
 * CopyFolderExistsOption enum. ShowProperties loads the command's values into the controls through
 * the private properties. GetPropertyChanges then records each value that differs as an old/new
 * pair, and Apply writes all three values back to the command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.CSContracts.Util.ClientWpf;
using Morph.Controls;

namespace App.Dialogs
{
  /// <summary>
  /// Interaction logic for PropertiesControl_CopyFolder.xaml
  /// </summary>
  internal sealed partial class CopyFolderCommandEditor : CommandEditorBase
  {
    public CopyFolderCommandEditor(AzureBlobStorageCommandCopyFolder command)
      : base(command)
    {
      InitializeComponent();

      FolderPath.ClearTypePickerItems();
      FolderPath.AddTypePickerItem(Morph.Global.GetImageSource("Title_AzureBlobStorageNode.png"), "Folder Path", BrowseForFolderAsync);
      DestinationFolderEditor.ClearTypePickerItems();
      DestinationFolderEditor.AddTypePickerItem(Morph.Global.GetImageSource("Title_AzureBlobStorageNode.png"), "Folder Path", BrowseForFolderAsync);

      // The selector's item order has to match the enum's integer values, because ExistsOption
      // converts between them through SelectedIndex.
      ExistsOptionSelector.LoadEnumValues<CopyFolderExistsOption>(null);
    }

    // ***************************************************************
    // Public method region
    // ***************************************************************

    public new AzureBlobStorageCommandCopyFolder GetCommand()
    {
      return (AzureBlobStorageCommandCopyFolder)base.GetCommand();
    }

    // ***************************************************************
    // Overridden method region
    // ***************************************************************

    public override void ShowProperties()
    {
      // The command's paths are loaded as clones, not as the command's own objects.
      this.FolderPathText = GetCommand().FolderPath.Clone();
      this.DestinationPathText = GetCommand().DestinationPath.Clone();
      this.ExistsOption = GetCommand().CopyFolderExistsOption;
      OnPropertiesShown();
    }

    public override void GetPropertyChanges(PropertyChangeList changeset)
    {
      // Changes are added in a fixed order (source, destination, option), and only values that
      // differ from the command produce an entry.
      if (!FolderPathText.Equals(GetCommand().FolderPath))
      {
        changeset.AddChange(GetCommand(), BuiltinTaskKeys.CopyFolderPathProperty, GetCommand().FolderPath, FolderPathText);
      }
      if (!DestinationPathText.Equals(GetCommand().DestinationPath))
      {
        changeset.AddChange(GetCommand(), BuiltinTaskKeys.CopyDestinationPathProperty, GetCommand().DestinationPath, DestinationPathText);
      }
      if (ExistsOption != (GetCommand().CopyFolderExistsOption))
      {
        changeset.AddChange(GetCommand(), BuiltinTaskKeys.CopyFolderExistsOptionProperty, GetCommand().CopyFolderExistsOption, ExistsOption);
      }
    }

    public override void Apply()
    {
      GetCommand().FolderPath = FolderPathText;
      GetCommand().DestinationPath = DestinationPathText;
      GetCommand().CopyFolderExistsOption = ExistsOption;
    }

    public override bool Validate()
    {
      // Only the source folder editor is checked here, against
      // StandardTaskProperties.OutputFolderPath; any result other than false passes.
      if (FolderPath.EchoControlValidation(StandardTaskProperties.OutputFolderPath, null) == false)
      {
        return false;
      }

      return true;
    }

    // ***************************************************************
    // Private method region
    // ***************************************************************

    private TypifiedText FolderPathText
    {
      get { return FolderPath.TypifiedText; }
      // Setting the text also hands the editor the base class's validation control.
      set { FolderPath.SetTypifiedText(value, GetValidationControl()); }
    }

    private TypifiedText DestinationPathText
    {
      get { return DestinationFolderEditor.TypifiedText; }
      set { DestinationFolderEditor.SetTypifiedText(value, GetValidationControl()); }
    }

    private CopyFolderExistsOption ExistsOption
    {
      // With no selection SelectedIndex is -1, which is cast to an enum value of -1.
      get { return (CopyFolderExistsOption)ExistsOptionSelector.SelectedIndex; }
      set { ExistsOptionSelector.SelectedIndex = (int)value; }
    }
  }
}
