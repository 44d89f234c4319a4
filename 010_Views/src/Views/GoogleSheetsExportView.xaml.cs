/*
 * Edits a NewGoogleSpreadsheetDefinition through four boxes: a Drive folder path, a file name, a
 * spreadsheet-exists option and a sheet name. The caller supplies the definition with
 * SetDefinition before calling LoadFromDefinition, CollectChanges or SaveToDefinition, because
 * each of them dereferences it. LoadFromDefinition fills the boxes, CollectChanges records each
 * box value that differs from the definition, and SaveToDefinition writes the boxes back. The
 * folder box's browse adornment works only after LoadFileBrowserAsync has built a Google Drive
 * browser from a connector. Errors from that load go to the optional export control set with
 * SetExportControl.
 */
using System;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Actions;
using Morph.Controls.Transformations;
using Morph.DataDrivers.GoogleApi.Drive;

namespace Views
{
    internal sealed partial class GoogleSheetsExportView : System.Windows.Controls.UserControl
    {
        private NewGoogleSpreadsheetDefinition definition = null;
        /// <summary>
        /// Optional target for error display; LoadFileBrowserAsync null-checks it before calling
        /// ClearError or SetError.
        /// </summary>
        private ExportGoogleSheetsTransformationControl formView = null;
        /// <summary>
        /// Browser used by the folder adornment. Null means none is available: the adornment then
        /// returns null and the folder box stays disabled.
        /// </summary>
        private GoogleDriveFileBrowser templateFileBrowser = null;

        public GoogleSheetsExportView()
        {
            this.InitializeComponent();
            FolderPathBox.SelectParameterLabel();
            // The adornment callback receives the box's field text and returns the result of the
            // file browser dialog. It returns null when no browser is loaded or when the dialog
            // throws.
            FolderPathBox.SetAdornment(AppServices.GetImage(StringTable.Lookup(1419665111)), StringTable.Lookup(1419694844), (field) =>
            {
                try
                {
                    if (templateFileBrowser != null)
                    {
                        return FileBrowserDialog.ShowFileBrowser(templateFileBrowser, field, null, null, null, false, false, true, string.Empty, null);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    // Resets any override cursor before the error is shown, so that a wait cursor
                    // left by the browse call does not stay on screen.
                    System.Windows.Input.Mouse.OverrideCursor = null;

                    MessageService.ShowError("The following exception occurred: " + ex.Message, null);

                    return null;
                }
            }
);

            // Starts disabled; LoadFileBrowserAsync enables it only once a browser has been
            // created.
            FolderPathBox.SetTextBoxState(false);
            FileNameBox.SelectParameterLabel();
            SheetNameBox.SelectParameterLabel();
            // Get_ and Set_SpreadsheetExistsOption cast between SelectedIndex and the enum, so
            // item position i must stand for the enum value whose integer is i.
            SpreadsheetExistsOptionBox.LoadEnumItems<NewGoogleSpreadsheetExistsOption>();
        }

        public NewGoogleSpreadsheetDefinition GetDefinition()
        {
            return this.definition;
        }

        public void SetDefinition(NewGoogleSpreadsheetDefinition d)
        {
            this.definition = d;
        }

        public ExportGoogleSheetsTransformationControl GetExportControl()
        {
            return this.formView;
        }

        public void SetExportControl(ExportGoogleSheetsTransformationControl t)
        {
            this.formView = t;
        }

        public void LoadFromDefinition()
        {
            // Gives the boxes Clone() results instead of the definition's own instances.
            // CollectChanges later compares the box values against the definition with Equals, and
            // SaveToDefinition assigns them back.
            this.Set_FolderPathInDrive(GetDefinition().FolderPath.Clone());
            this.Set_FileName(GetDefinition().FileName.Clone());
            this.Set_SpreadsheetExistsOption(GetDefinition().SpreadsheetExistsOption);
            this.Set_SheetName(GetDefinition().SheetName.Clone());
        }

        public void CollectChanges(ChangeRecorder r)
        {
            // Only values that differ are recorded, each with its old value from the definition
            // and its new value from the box. The exists option goes through a different add
            // overload, keyed by a looked-up label rather than by the definition and a property
            // name.
            if (Get_FolderPathInDrive().Equals(GetDefinition().FolderPath) == false)
                r.add(GetDefinition(), "FolderPath", GetDefinition().FolderPath, Get_FolderPathInDrive());

            if (Get_FileName().Equals(GetDefinition().FileName) == false)
                r.add(GetDefinition(), "FileName", GetDefinition().FileName, Get_FileName());

            if (Get_SpreadsheetExistsOption() != GetDefinition().SpreadsheetExistsOption)
                r.add(StringTable.Lookup(1419694747), GetDefinition().SpreadsheetExistsOption, Get_SpreadsheetExistsOption());

            if (Get_SheetName().Equals(GetDefinition().SheetName) == false)
                r.add(GetDefinition(), "SheetName", GetDefinition().SheetName, Get_SheetName());
        }

        public void SaveToDefinition()
        {
            // Assigns the box values as they are; IsValid is separate and is not called here.
            GetDefinition().FolderPath = Get_FolderPathInDrive();
            GetDefinition().FileName = Get_FileName();
            GetDefinition().SpreadsheetExistsOption = Get_SpreadsheetExistsOption();
            GetDefinition().SheetName = Get_SheetName();
        }

        #region Validation

        public bool IsValid()
        {
            // Stops at the first box that fails; the folder path and the exists option are not
            // validated.
            if (!this.FileNameBox.Validate(StringTable.Lookup(1419694773), null)) return false;
            if (!this.SheetNameBox.Validate(StringTable.Lookup(1419641673), null)) return false;

            return true;
        }

        #endregion

        /// <summary>
        /// A null connector or a failed creation leaves the browser null and the folder box
        /// disabled. On success the box is enabled and any earlier error on the export control is
        /// cleared; on failure the exception becomes its error. CancellationToken.None means the
        /// creation cannot be cancelled from here.
        /// </summary>
        public async System.Threading.Tasks.Task LoadFileBrowserAsync(GoogleDriveDataConnector gdc)
        {
            GoogleDriveFileBrowser fb = null;

            if (gdc != null)
            {
                try
                {
                    fb = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(gdc, CancellationToken.None);
                    // Files are not selectable in this browser, so the dialog started by the
                    // adornment cannot pick a file.
                    fb.AllowFiles = false;
                    if (this.GetExportControl() != null) this.GetExportControl().ClearError();
                }
                catch (Exception ex)
                {
                    fb = null;

                    if (this.GetExportControl() != null) this.GetExportControl().SetError(ex);
                }
            }

            // Assigned outside the try, so the earlier browser is replaced by the new one or by
            // null on every path.
            this.templateFileBrowser = fb;

            this.FolderPathBox.SetTextBoxState(this.templateFileBrowser != null);
        }
        
        private TypifiedText Get_FolderPathInDrive()
        {
            return FolderPathBox.TypifiedText;
        }

        private void Set_FolderPathInDrive(TypifiedText input)
        {
            FolderPathBox.TypifiedText = input;
        }

        private TypifiedText Get_FileName()
        {
            return FileNameBox.TypifiedText;
        }

        private void Set_FileName(TypifiedText input)
        {
            FileNameBox.TypifiedText = input;
        }

        private NewGoogleSpreadsheetExistsOption Get_SpreadsheetExistsOption()
        {
            return (NewGoogleSpreadsheetExistsOption)SpreadsheetExistsOptionBox.SelectedIndex;
        }

        private void Set_SpreadsheetExistsOption(NewGoogleSpreadsheetExistsOption input)
        {
            SpreadsheetExistsOptionBox.SelectedIndex = (int)input;
        }

        private TypifiedText Get_SheetName()
        {
            return SheetNameBox.TypifiedText;
        }

        private void Set_SheetName(TypifiedText input)
        {
            SheetNameBox.TypifiedText = input;
        }
    }
}
