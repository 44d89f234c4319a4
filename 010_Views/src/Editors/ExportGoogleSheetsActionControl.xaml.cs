/*
 * Lets the user edit a new-Google-spreadsheet export definition: the target folder, the file name,
 * what to do if the spreadsheet exists, and the sheet name. A definition must be set before
 * LoadFromDefinition, ReportChanges or SaveToDefinition is called, since each of them reads it
 * directly. LoadFromDefinition fills the boxes from the definition, ReportChanges records each
 * field where a box differs from it, and SaveToDefinition writes the boxes back.
 * LoadDriveBrowserAsync builds a Drive folder browser from a connector. The folder box's helper
 * button is enabled only while that browser exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.GoogleApi.Drive;

namespace Editors
{
    internal sealed partial class NewGoogleSheetsActionPanel : UserControl
    {
        /// <summary>
        /// Definition being edited; it stays null until SetDefinition is called.
        /// </summary>
        private NewGoogleSpreadsheetDefinition workRules;

        /// <summary>
        /// Owning export control, which is optional: every use goes through ?., so when it is null
        /// errors are not reported and the text boxes receive a null first input.
        /// </summary>
        private ExportGoogleSheetsActionControl thisAConrol;

        /// <summary>
        /// Folder browser used by the helper button; it is null when no connector was given or
        /// creating the browser threw.
        /// </summary>
        private GoogleDriveFileBrowser closedOpenFileDialog;

        public NewGoogleSheetsActionPanel()
        {
            this.InitializeComponent();

            this.FolderPathBox.SetupInitialState();
            this.FolderPathBox.SetupHelperButton(ImageLoader.LoadImage(StringTable.Get(1647308473)), this.PplLocalize("Select a location to save the exported Spreadsheet To"), this.BrowseForFolder);
            // The button stays disabled until LoadDriveBrowserAsync has created a browser.
            this.FolderPathBox.EnableHelperButton(false);
            this.FileNameBox.SetupInitialState();
            this.SheetNameBox.SetupInitialState();

            // prepopulate the NewGoogleSpreadsheetExistsOption combo
            this.ExistsOptionBox.PrepopulateWithEnum<NewGoogleSpreadsheetExistsOption>();
        }

        public NewGoogleSpreadsheetDefinition GetDefinition() => this.workRules;
        public void SetDefinition(NewGoogleSpreadsheetDefinition value) => this.workRules = value;

        public ExportGoogleSheetsActionControl GetExportControl() => this.thisAConrol;

        public void SetExportControl(ExportGoogleSheetsActionControl value) => this.thisAConrol = value;

        public void LoadFromDefinition()
        {
            // Cloned values are passed to the boxes rather than the definition's own instances.
            this.ActualFolder(this.GetDefinition().FolderPath.Clone());
            this.ActualFileName(this.GetDefinition().FileName.Clone());
            this.WhatIfSheetWithThisNameExists(this.GetDefinition().SpreadsheetExistsOption);
            this.ActualSheetName(this.GetDefinition().SheetName.Clone());
        }

        /// <summary>
        /// Each of the four fields is compared against the stored value, and a diff item is added
        /// only for fields that differ, in the order folder, file name, exists option, sheet name.
        /// </summary>
        public void ReportChanges(ChangeRecorder diff)
        {
            if (!this.TheFolderSelected().Equals(this.GetDefinition().FolderPath))
            {
                diff.AddUiItemDiff(this.GetDefinition(), "The selected folder", this.GetDefinition().FolderPath, this.TheFolderSelected());
            }

            if (!this.TheFileName().Equals(this.GetDefinition().FileName))
            {
                diff.AddUiItemDiff(this.GetDefinition(), "The file name", this.GetDefinition().FileName, this.TheFileName());
            }

            if (this.WhatIfSheetWithThisName() != this.GetDefinition().SpreadsheetExistsOption)
            {
                diff.AddUiItemDiff(this.GetDefinition(), "If the selected file and sheet exists", this.GetDefinition().SpreadsheetExistsOption, this.WhatIfSheetWithThisName());
            }

            if (!this.TheSheetName().Equals(this.GetDefinition().SheetName))
            {
                diff.AddUiItemDiff(this.GetDefinition(), "The sheet name", this.GetDefinition().SheetName, this.TheSheetName());
            }
        }

        public void SaveToDefinition()
        {
            this.GetDefinition().FolderPath = this.TheFolderSelected();
            this.GetDefinition().FileName = this.TheFileName();
            this.GetDefinition().SpreadsheetExistsOption = this.WhatIfSheetWithThisName();
            this.GetDefinition().SheetName = this.TheSheetName();
        }

        /// <summary>
        /// Only the file name and sheet name are checked, and checking stops at the first failure,
        /// so the sheet name is not validated when the file name fails. The folder is never
        /// validated.
        /// </summary>
        public bool Validate()
        {
            if (!this.FileNameBox.Validate(this.PplLocalize("The Spreadsheet File name"), null))
            {
                return false;
            }

            if (!this.SheetNameBox.Validate(this.PplLocalize(StringTable.Get(1647308371)), null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success any earlier error on the export control is cleared. On an exception the
        /// browser is dropped and the exception is passed to SetError. A null connector also drops
        /// the browser.
        /// </summary>
        public async System.Threading.Tasks.Task LoadDriveBrowserAsync(GoogleDriveDataConnector gdc)
        {
            try
            {
                if (gdc != null)
                {
                    this.closedOpenFileDialog = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(gdc, CancellationToken.None);
                    // File selection is turned off, because this browser is used only to pick the
                    // target folder.
                    this.closedOpenFileDialog.AllowFiles = false;

                    this.thisAConrol?.ClearError();
                }
                else
                {
                    this.closedOpenFileDialog = null;
                }
            }
            catch (Exception x)
            {
                this.closedOpenFileDialog = null;

                this.thisAConrol?.SetError(x);
            }

            // Runs on every path, so the helper button always matches whether a browser is
            // available.
            this.FolderPathBox.EnableHelperButton(this.closedOpenFileDialog != null);
        }

        /// <summary>
        /// Helper-button callback that returns the chosen folder, or null when there is no browser
        /// or the dialog throws.
        /// </summary>
        private string BrowseForFolder(string currentFolder)
        {
            try
            {
                if (this.closedOpenFileDialog != null)
                {
                    return FileBrowserDialog.ShowDialog(this.closedOpenFileDialog, currentFolder, null, null, null, false, false, true, string.Empty, null);
                }

                return null;
            }
            catch (Exception x)
            {
                // A busy cursor set elsewhere would otherwise stay over the message dialog.
                Mouse.OverrideCursor = null; // so we see
                MessageDialog.ShowMessage(string.Format(this.PplLocalize("Sorry that folder does not exist: {0}"), x.Message), this);
                return null;
            }
        }

        private TypifiedText TheFolderSelected() => this.FolderPathBox.TypifiedText;

        private void ActualFolder(TypifiedText thePathFolder) => this.FolderPathBox.SetTypifiedText(thePathFolder, this.thisAConrol?.Action?.FirstInput);

        private TypifiedText TheFileName() => this.FileNameBox.TypifiedText;

        private void ActualFileName(TypifiedText thePathFolder) => this.FileNameBox.SetTypifiedText(thePathFolder, this.thisAConrol?.Action?.FirstInput);
        
        /// <summary>
        /// Casting between the index and the enum relies on the combo's item order matching the
        /// enum's numeric values, so index 0 maps to the member whose value is 0.
        /// </summary>
        private NewGoogleSpreadsheetExistsOption WhatIfSheetWithThisName() => (NewGoogleSpreadsheetExistsOption)this.ExistsOptionBox.SelectedIndex;
        private void WhatIfSheetWithThisNameExists(NewGoogleSpreadsheetExistsOption thevalue) => this.ExistsOptionBox.SelectedIndex = (int)thevalue;


        private TypifiedText TheSheetName() => this.SheetNameBox.TypifiedText;
        private void ActualSheetName(TypifiedText thePathFolder) => this.SheetNameBox.SetTypifiedText(thePathFolder, this.thisAConrol?.Action?.FirstInput);

        private string PplLocalize(string theDefaultString) => Localizer.Localize(this, theDefaultString);
    }
}
