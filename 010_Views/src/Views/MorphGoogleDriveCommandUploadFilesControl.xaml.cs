/*
 * Provides the editor for a Google Drive upload-files command. The files come from a column of the
 * first input, and the uploads go to a remote folder path. ShowProperties loads the column list
 * and the folder into the inputs. GetPropertyChanges records only the values that differ, and
 * Apply writes both back. OnFileBrowserSet switches the folder picker's input mode on or off
 * depending on whether a file browser is present.
 */
namespace Views
{
   using System;

   using System.Windows.Controls;

   using Morph;
   using Morph.CSContracts;
   using Morph.CSContracts.Commands;
   using Morph.CSContracts.Localization;

   using Morph.CSContracts.FileBrowser;
   using Morph.CSContracts.Analysis;
   using Morph.Wpf.Common;
   using Morph.Wpf.Common.Utils;
   using System.Windows;
   using Morph.CSContracts.Actions;

   /// <summary>
   /// Interaction logic for MorphGoogleDriveCommandUploadFilesControl.xaml
   /// </summary>
   internal sealed partial class GoogleDriveUploadFilesEditor : GoogleDriveCommandEditor
   {
      public GoogleDriveUploadFilesEditor(GoogleDriveCommandUploadFiles action) : base(action)
      {
         this.InitializeComponent();

         this.remoteFolderPicker.HideListOption();
         // The picker's button runs ShowFolderDialog.
         this.remoteFolderPicker.ShowInputPicker(Global.GetImageSource(Images.Find), "Open folder...", this.ShowFolderDialog);
      }

      public GoogleDriveCommandUploadFiles GetUploadCommand() => (GoogleDriveCommandUploadFiles)this.GetCommand();

      public override void ShowProperties()
      {
         // The warning shows only while the first input is not calculated.
         WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, this.firstInputWarning);

         // The current FileListColumnName goes both to GetKnownColumnNames and as the item to
         // select.
         this.fileListComboBox.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetUploadCommand().FileListColumnName), GetUploadCommand().FileListColumnName, false);
         this.RemoteFolderPath = GetUploadCommand().RemoteFolderPath.Clone();

         // Called here as well, so the picker mode matches the browser state each time the
         // properties are shown.
         this.OnFileBrowserSet();
      }

      public override void GetPropertyChanges(NamedItemCollection propertyChanges)
      {
         // Uses string equality, so two nulls count as unchanged.
         if (this.FilesColumnName != GetUploadCommand().FileListColumnName)
         {
            propertyChanges.AddItem(this.GetUploadCommand(), nameof(GoogleDriveCommandUploadFiles.FileListColumnName), this.GetUploadCommand().FileListColumnName, this.FilesColumnName);
         }

         if (!this.RemoteFolderPath.Equals(GetUploadCommand().RemoteFolderPath))
         {
            propertyChanges.AddItem(this.GetUploadCommand(), nameof(GoogleDriveCommandUploadFiles.RemoteFolderPath), this.GetUploadCommand().RemoteFolderPath, this.RemoteFolderPath);
         }
      }

      public override void Apply()
      {
         GetUploadCommand().FileListColumnName = this.FilesColumnName;
         GetUploadCommand().RemoteFolderPath = this.RemoteFolderPath;
      }

      public override void OnFileBrowserSet()
      {
         this.remoteFolderPicker.SetInputDateMode(this.HasFileBrowser());
      }

      /// <summary>
      /// Read-only: the selection is set only through LoadItemsFromStrings in ShowProperties.
      /// </summary>
      private string FilesColumnName
      {
         get => this.fileListComboBox.SelectedValue;
      }

      private TypifiedText RemoteFolderPath
      {
         get => this.remoteFolderPicker.TypifiedText;

         set => this.remoteFolderPicker.SetValueWithColumns(value, this.GetFirstInput());
      }
   }
}
