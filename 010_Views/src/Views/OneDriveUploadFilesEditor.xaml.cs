/*
 * Edits a OneDrive upload command through two controls: a combo box that picks the column holding
 * the file list, and a box for the remote folder path. ShowProperties shows the calculation notice
 * when needed, fills the combo with the first input's known column names, loads the stored folder
 * path and sets the path box's date mode. GetPropertyChanges records one named change for each
 * field that differs from the command. Apply writes both fields back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Interfaces;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;

namespace Views
{
   /// <summary>
   /// Interaction logic for OneDriveUploadFilesEditor.xaml
   /// </summary>
   internal sealed partial class OneDriveUploadFilesEditor : OneDriveControlBase
   {
      public OneDriveUploadFilesEditor(OneDriveCommandUploadFiles action) : base(action)
      {
         InitializeComponent();

         this.remoteFolderPathBox.HideListOption();
         // The picker button calls BrowseForPath with both flags false.
         this.remoteFolderPathBox.ShowInputPicker(global::Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936), path => this.BrowseForPath(path, false, false));
      }
      #region Private Methods

      #endregion

      #region Public Methods
      /// <summary>
      /// Declared with new, so code that calls GetCommand through the base type still gets the base
      /// method's result.
      /// </summary>
      public new OneDriveCommandUploadFiles GetCommand()
      {
         return (OneDriveCommandUploadFiles)(object)base.GetCommand();
      }
      #endregion

      #region Override Methods
      public override void ShowProperties()
      {
         // The notice is visible only when the action's first input is not calculated.
         WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, this.calculationNotice);
         // The stored column name is passed both when gathering known names and as the item to
         // select.
         this.fileListComboBox.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);

         SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());

         this.OnFileBrowserSet();
      }

      public override void GetPropertyChanges(NamedItemCollection changes)
      {
         // Plain string comparison, so any difference in case counts as a change.
         if (GetSelectedFileListColumnName() != this.GetCommand().FileListColumnName)
            changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548541275), this.GetCommand().FileListColumnName, GetSelectedFileListColumnName());
         if (!GetTypifiedRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
            changes.AddItem(this.GetCommand(), ResourceStrings.ResolveString(548542528), GetCommand().RemoteFolderPath, GetTypifiedRemoteFolderPath());
      }
      public override void Apply()
      {
         GetCommand().FileListColumnName = GetSelectedFileListColumnName();
         GetCommand().RemoteFolderPath = GetTypifiedRemoteFolderPath();
      }
      #endregion

      #region Taken From Different Designer File
      /// <summary>
      /// Also called at the end of ShowProperties, so the date mode follows HasFileBrowser each
      /// time the properties are shown.
      /// </summary>
      public override void OnFileBrowserSet()
      {
         this.remoteFolderPathBox.SetInputDateMode(HasFileBrowser());
      }

      #endregion
      #region Ui Handling
      private string GetSelectedFileListColumnName()
      {
         return this.fileListComboBox.SelectedValue;
      }

      private TypifiedText GetTypifiedRemoteFolderPath()
      {
         return this.remoteFolderPathBox.TypifiedText;
      }

      private void SetRemoteFolderPath(TypifiedText path)
      {
         this.remoteFolderPathBox.SetValueWithColumns(path, GetFirstInput());
      }
      #region statements

      #endregion
      #endregion
   }
}
