/*
 * Edits the properties of a download-folder command, with a remote path box and a local folder
 * path control holding working copies of the command's paths and the shared commandControl
 * handling the S3 connection settings. Initialize must run before ShowProperties, which clones the
 * command's paths into the two controls. GetPropertyChanges records only the paths that differ
 * from the command, and Apply writes them back. Every step forwards to commandControl before
 * handling the paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Errors;

namespace Views;

internal sealed partial class AmazonCommandDownloadFolderControl: AmazonCommandControlBase {

   public AmazonCommandDownloadFolder Command() => (AmazonCommandDownloadFolder)GetCommand();

   public AmazonCommandDownloadFolderControl() {
      InitializeComponent();
      RemoteFolderBox.HideListOption();
      // The picker button opens commandControl's file browser at the box's current path.
      RemoteFolderBox.ShowInputPicker(Global.GetImageSource("folder_page"), "Browse S3 objects", path => commandControl.ShowFileBrowserDialog(path, false));
      RemoteFolderBox.SetInputPlaceholder("<S3 object>");
   }

   public override void Initialize(AmazonCommandBase command, Project project, ActionContainer actionContainer) {
      base.Initialize(command, project, actionContainer);
      // The shared connection editor takes the S3 base type, so this cast throws
      // InvalidCastException for any command that is not an AmazonS3CommandBase.
      commandControl.Initialize((AmazonS3CommandBase)command, project, actionContainer);
   }

   public override void ShowProperties() {
      commandControl.ShowProperties();
      // Cloning means the controls edit copies, so the command stays unchanged until Apply and the
      // Equals checks in GetPropertyChanges can detect edits.
      RemoteFolderPath = Command().RemoteFolderPath.Clone();
      LocalFolderPath = Command().LocalFolderPath.Clone();
      UpdateRemoteFolderBox();
   }

   public override void GetPropertyChanges(NamedItemCollection propertyChanges) {
      commandControl.GetPropertyChanges(propertyChanges);

      if (!RemoteFolderPath.Equals(Command().RemoteFolderPath)) {
         // Each entry records the command, the property name, the old value and then the new
         // value.
         propertyChanges.AddItem(Command(), nameof(AmazonCommandDownloadFolder.RemoteFolderPath), Command().RemoteFolderPath, RemoteFolderPath);
      }
      if (!LocalFolderPath.Equals(Command().LocalFolderPath)) {
         propertyChanges.AddItem(Command(), nameof(AmazonCommandDownloadFolder.LocalFolderPath), Command().LocalFolderPath, LocalFolderPath);
      }
   }

   public override void Apply() {
      commandControl.Apply();
      Command().RemoteFolderPath = RemoteFolderPath;
      Command().LocalFolderPath = LocalFolderPath;
   }

   public override void Dispose() {
      commandControl.Dispose();
   }

   private void TypifiedPathColumnSelector_SelectColumnEnd(object sender, EventArgs e) {
      UpdateRemoteFolderBox();
   }

   private void UpdateRemoteFolderBox() {
      // Runs after properties are shown and again when a column selection ends, so the box's mode
      // tracks commandControl.CanConnect.
      RemoteFolderBox.SetInputDateMode(commandControl.CanConnect);
   }

   /// <summary>
   /// The setter passes GetDatasetInput() along with the value, so the box also receives the
   /// available columns.
   /// </summary>
   private TypifiedText RemoteFolderPath { get => RemoteFolderBox.TypifiedText; set => RemoteFolderBox.SetValueWithColumns(value, GetDatasetInput()); }

   private TypifiedPath LocalFolderPath { get => typifiedFolderPathControl.TypifiedPath; set => typifiedFolderPathControl.SetTypifiedPathWithColumnNames(value, GetDatasetInput()); }

}
