using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Drive;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ExistingGoogleSpreadsheetEditor.xaml.
    /// </summary>
    internal sealed partial class ExistingGoogleSpreadsheetEditor : UserControl, IComponentConnector
    {
        ExistingGoogleSpreadsheetDefinition mVm;
        GoogleDriveFileBrowser mFileBrowser;
        ExportGoogleSheetsActionControl mActionControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExistingGoogleSpreadsheetEditor"/> class.
        /// </summary>
        public ExistingGoogleSpreadsheetEditor()
        {
            InitializeComponent();

            FilePathInput.InitializeOptions();
            FilePathInput.SetBrowseHandler(IconLibrary.GetImage(StringTable.Get(1647308473)), Loc(StringTable.Get(1647308488)), BrowseForFile);
            // Browsing stays disabled until SetDataConnectorAsync has created a file browser.
            FilePathInput.SetBrowseEnabled(false);

            ExistingSheetControl.SpreadsheetDefinitionControl = this;
            NotFoundOptionBox.SetEnumType<ExistingGoogleSpreadsheetNotFoundOption>();
        }

        /// <summary>
        /// Get the connected ExistingGoogleSpreadsheetDefinition.
        /// </summary>
        public ExistingGoogleSpreadsheetDefinition GetDefinition()
        {
            return mVm;
        }

        /// <summary>
        /// Set the connected ExistingGoogleSpreadsheetDefinition.
        /// </summary>
        public void SetDefinition(ExistingGoogleSpreadsheetDefinition vm)
        {
            mVm = vm;
        }

        /// <summary>
        /// Show the properties of the connected definition.
        /// </summary>
        public void LoadDefinition()
        {
            FilePathInput.TextChanged -= OnFilePathChanged;
            FilePathInput.OptionChanged -= OnFilePathChanged;
            SheetModeSelector.SelectionChanged -= OnSheetModeChanged;

            // Handlers are detached during loading so that setting the controls from the
            // definition does not fire OnFilePathChanged or OnSheetModeChanged and start a sheet
            // reload. They are attached again only after every control holds the stored values.
            SetFilePath(GetDefinition().FilePath.Clone());
            SetNotFoundOption(GetDefinition().SpreadsheetNotFoundOption);
            SetSheetMode(GetDefinition().SheetMode);
            NewSheetControl.SetSheetDefinition(GetDefinition().NewSheetDefinition);
            ExistingSheetControl.ExistingSheetDefinition = GetDefinition().ExistingSheetDefinition;

            FilePathInput.TextChanged += OnFilePathChanged;
            FilePathInput.OptionChanged += OnFilePathChanged;
            SheetModeSelector.SelectionChanged += OnSheetModeChanged;

            // Visibility is reset after the handlers are attached because SetSheetMode ran while
            // OnSheetModeChanged was detached. Without this call the panel for the loaded mode
            // would stay hidden.
            ResetSheetModeVisibility();
            NewSheetControl.LoadFromDefinition();
            ExistingSheetControl.ShowProperties();
        }

        /// <summary>
        /// Get the changed properties of this instance.
        /// </summary>
        public void CollectChanges(ButtonState changes)
        {
            // Only the controls of the selected sheet mode report changes, so settings typed into
            // the hidden panel of the other mode are neither recorded nor applied.
            if (!GetFilePath().Equals(GetDefinition().FilePath))
                changes.PropertyChanged(
                    GetDefinition(), StringTable.Get(1647308503),
                    GetDefinition().FilePath, GetFilePath());

            if (GetNotFoundOption() != GetDefinition().SpreadsheetNotFoundOption)
                changes.PropertyChanged(
                    GetDefinition(), StringTable.Get(1647308512),
                    GetDefinition().SpreadsheetNotFoundOption, GetNotFoundOption());

            if (GetSheetMode() != GetDefinition().SheetMode)
                changes.PropertyChanged(
                    GetDefinition(), StringTable.Get(1647308544),
                    GetDefinition().SheetMode, GetSheetMode());

            if (GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheetInExistingOrNewSpreadsheet)
            {
                NewSheetControl.ReportChanges(changes);
                return;
            }

            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet)
                ExistingSheetControl.GetPropertyChanges(changes);
        }

        /// <summary>
        /// Apply the changes made to this instance.
        /// </summary>
        public void ApplyChanges()
        {
            // The shared properties are written before the sheet controls apply their own, so
            // those controls see the new file path and mode when they run.
            GetDefinition().FilePath = GetFilePath().Clone();
            GetDefinition().SpreadsheetNotFoundOption = GetNotFoundOption();
            GetDefinition().SheetMode = GetSheetMode();

            if (GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheetInExistingOrNewSpreadsheet)
            {
                NewSheetControl.ApplyToDefinition();
                return;
            }

            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet)
                ExistingSheetControl.Apply();
        }

        /// <summary>
        /// Validate the settings made to this instance.
        /// </summary>
        public bool Validate()
        {
            if (!FilePathInput.ValidateTypifiedText(Loc("Choose the spreadsheet to export to"), null))
                return false;

            if (GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheetInExistingOrNewSpreadsheet &&
                !NewSheetControl.ValidateSheetName())
                return false;

            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet &&
                !ExistingSheetControl.Validate())
                return false;

            return true;
        }

        /// <summary>
        /// Reset the sheet mode visibility.
        /// </summary>
        private void ResetSheetModeVisibility()
        {
            WpfUtil.SetVisibility(GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheetInExistingOrNewSpreadsheet, NewSheetControl);
            WpfUtil.SetVisibility(GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet, ExistingSheetControl);
            // Both null checks are needed because this also runs from LoadDefinition, which may be
            // called before SetActionControl has set an action control.
            GetActionControl()?.Container?.TransferProperties();
        }

        /// <summary>
        /// Handle the event that the file path or its option changed.
        /// </summary>
        private async void OnFilePathChanged(object sender, EventArgs e)
        {
            // A changed file path forces a reload of the sheet list (true), because the cached
            // sheets belong to the previous spreadsheet. In the new-sheet mode there is nothing to
            // load.
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet)
                await ExistingSheetControl.ShowSheets(true);
        }

        /// <summary>
        /// Handle the event that the sheet mode changed.
        /// </summary>
        private async void OnSheetModeChanged(object sender, EventArgs e)
        {
            ResetSheetModeVisibility();

            // A mode switch reuses the already loaded sheets (false). Leaving the existing-sheet
            // mode cancels a load that may still be running, so it does not finish into a hidden
            // control.
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet)
                await ExistingSheetControl.ShowSheets(false);
            else
                ExistingSheetControl.CancelAsync();
        }

        /// <summary>
        /// Show the sheets of the spreadsheet without reloading them.
        /// </summary>
        public async Task HideSheetsAsync()
        {
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheetInExistingSpreadsheet)
                await ExistingSheetControl.ShowSheets(false);
        }

        /// <summary>
        /// Create the file browser for the Google drive data connector and pass the connector on.
        /// If creating the file browser fails, the error is shown on the action control.
        /// </summary>
        public async Task SetDataConnectorAsync(GoogleDriveDataConnector dataConnector)
        {
            if (dataConnector != null)
            {
                try
                {
                    // If creating the browser or passing on the connector throws, the browser and
                    // the sheet control's connector are both cleared so the two cannot disagree.
                    // The error is then shown on the action control.
                    mFileBrowser = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(dataConnector, CancellationToken.None);
                    await ExistingSheetControl.SetDataConnector(dataConnector);
                    GetActionControl()?.ClearError();
                }
                catch (Exception ex)
                {
                    mFileBrowser = null;
                    await ExistingSheetControl.SetDataConnector(null);
                    GetActionControl()?.SetError(ex);
                }
            }
            else
            {
                // A null connector only clears state and leaves any earlier error on the action
                // control as it is.
                mFileBrowser = null;
                await ExistingSheetControl.SetDataConnector(null);
            }

            // Browsing is enabled only when a file browser exists, whichever path above was taken.
            FilePathInput.SetBrowseEnabled(mFileBrowser != null);
        }

        /// <summary>
        /// Cancel loading the sheets.
        /// </summary>
        public void CancelSheetsLoad()
        {
            ExistingSheetControl.CancelAsync();
        }

        /// <summary>
        /// Get the connected action control.
        /// </summary>
        public ExportGoogleSheetsActionControl GetActionControl()
        {
            return mActionControl;
        }

        /// <summary>
        /// Set the connected action control.
        /// </summary>
        public void SetActionControl(ExportGoogleSheetsActionControl actionControl)
        {
            mActionControl = actionControl;
            NewSheetControl.SetExportControl(mActionControl);
            ExistingSheetControl.ActionControl = mActionControl;
        }

        /// <summary>
        /// Let the user pick a file in the Google drive.
        /// </summary>
        private string BrowseForFile(string path)
        {
            try
            {
                // Returning null means no file was chosen, both when no browser exists and when
                // the dialog fails.
                if (mFileBrowser != null)
                    return FileBrowserDialog.ShowDialog(mFileBrowser, path, null, null, null, false, true, false, string.Empty, null);

                return null;
            }
            catch (Exception ex)
            {
                // The wait cursor is cleared before the error box opens, because an exception
                // inside the dialog may have left it set.
                Mouse.OverrideCursor = null;
                MessageBoxService.ShowError(string.Format(Loc(StringTable.Get(1647308604)), ex.Message), this);
                return null;
            }
        }

        /// <summary>
        /// Get the file path.
        /// </summary>
        public TypifiedText GetFilePath()
        {
            return FilePathInput.TypifiedText;
        }

        /// <summary>
        /// Set the file path.
        /// </summary>
        public void SetFilePath(TypifiedText typifiedText)
        {
            // The first input of the action is passed along with the text, and it is null when no
            // action control or action is set yet.
            FilePathInput.SetTypifiedText(typifiedText, mActionControl?.Action?.FirstInput);
        }

        /// <summary>
        /// Get the spreadsheet not found option.
        /// </summary>
        public ExistingGoogleSpreadsheetNotFoundOption GetNotFoundOption()
        {
            // The combo box index is cast straight to the enum, so the items must be listed in the
            // same order as the ExistingGoogleSpreadsheetNotFoundOption values, which SetEnumType
            // in the constructor is relied on to do.
            return (ExistingGoogleSpreadsheetNotFoundOption)NotFoundOptionBox.SelectedIndex;
        }

        /// <summary>
        /// Set the spreadsheet not found option.
        /// </summary>
        public void SetNotFoundOption(ExistingGoogleSpreadsheetNotFoundOption option)
        {
            NotFoundOptionBox.SelectedIndex = (int)option;
        }

        /// <summary>
        /// Get the sheet mode.
        /// </summary>
        public ExportGoogleSheetsSheetMode GetSheetMode()
        {
            // The tab index maps directly to ExportGoogleSheetsSheetMode, so tab order and enum
            // value order must stay in step.
            return (ExportGoogleSheetsSheetMode)SheetModeSelector.GetSelectedIndex();
        }

        /// <summary>
        /// Set the sheet mode.
        /// </summary>
        public void SetSheetMode(ExportGoogleSheetsSheetMode option)
        {
            SheetModeSelector.SetSelectedIndex((int)option);
        }

        /// <summary>
        /// Localize a text.
        /// </summary>
        private string Loc(string s)
        {
            return Localizer.Localize(this, s);
        }
    }
}
