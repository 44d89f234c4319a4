/*
 * WPF control that edits an export definition aimed at an existing spreadsheet: the spreadsheet
 * path, what happens when it is not found, and the sheet mode. Child panels handle the new-sheet
 * and existing-sheet details. Callers set a definition and call ApplyDefinition to fill the
 * controls. Later, RecordChanges, SaveDefinition and IsReadyToExport compare, write back or
 * validate the GUI, each passing work to the panel for the current mode. LoadDriveFileAsync builds
 * the Drive browser that the path panel's browse adornment uses. Path and mode changes refresh the
 * existing-sheet panel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls.Transformations;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Drive;

namespace Views
{
    internal sealed partial class ExistingSpreadsheetExportView : UserControl
    {
        /// <summary>
        /// Null until SetDefinition is called; ApplyDefinition, RecordChanges and SaveDefinition
        /// dereference it, so SetDefinition must come first.
        /// </summary>
        private ExistingGoogleSpreadsheetDefinition definition;

        /// <summary>
        /// May be null; every use goes through the null-conditional operator, so refreshes and
        /// error reports are skipped when no parent is set.
        /// </summary>
        private ExportGoogleSheetsTransformationControl transformationControl;

        /// <summary>
        /// Set by LoadDriveFileAsync; null when there is no connector or creating the browser
        /// threw, which disables both browsing and the path text box.
        /// </summary>
        private GoogleDriveFileBrowser driveFileBrowser;

        public ExistingSpreadsheetExportView()
        {
            // Must run before the following lines, since the named panels and selectors are
            // created from the markup.
            this.InitializeComponent();
            this.spreadsheetPathPanel.SelectParameterLabel();
            // The adornment callback takes the current path and returns the chosen one, or null
            // when no browser is loaded or browsing throws. On an exception it clears any cursor
            // override so the pointer is not left busy, then shows the message.
            this.spreadsheetPathPanel.SetAdornment(AppServices.LoadImage(ResourceStrings.Lookup(1419665111)), ResourceStrings.Lookup(1419641654), new Func<string, string>((string path) =>
            {
                try
                {
                    if (this.driveFileBrowser != null)
                    {
                        return FileBrowserDialog.ShowFileBrowser(this.driveFileBrowser, path, null, null, null, false, true, false, string.Empty, null);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    Mouse.OverrideCursor = null;
                    MessageService.ShowError(ResourceStrings.Lookup(1419655389) + e.Message, null);
                    return null;
                }
            }));
            // Starts disabled; LoadDriveFileAsync enables it only after a browser is created.
            this.spreadsheetPathPanel.SetTextBoxState(false);
            this.existingSheetPanel.SetOwner(this);
            // The selector's index is later cast straight to this enum, so its items must follow
            // the enum's numeric order.
            this.notFoundOptionSelector.LoadEnumItems<ExistingGoogleSpreadsheetNotFoundOption>();
        }

        /// <summary>
        /// Gets the definition object.
        /// </summary>
        public ExistingGoogleSpreadsheetDefinition GetDefinition()
        {
            return this.definition;
        }

        /// <summary>
        /// Sets the definition object.
        /// </summary>
        public void SetDefinition(ExistingGoogleSpreadsheetDefinition data)
        {
            this.definition = data;
        }

        /// <summary>
        /// Updates the GUI with the contents of the definition object.
        /// </summary>
        public void ApplyDefinition()
        {
            // Handlers are detached while values are pushed into the controls, so loading a path
            // or mode does not trigger a refresh. They are reattached before UpdateVisibility.
            this.spreadsheetPathPanel.ValueChanged -= new EventHandler(this.OnFilePathChanged);
            this.spreadsheetPathPanel.Modified -= new EventHandler(this.OnFilePathChanged);
            this.sheetModeSelector.SelectionChanged -= new EventHandler(this.OnSheetModeChanged);
            this.SetFilePath(this.GetDefinition().FilePath.Clone());
            this.SetNotFoundOption(this.GetDefinition().SpreadsheetNotFoundOption);
            this.SetSheetMode(this.GetDefinition().SheetMode);
            // Child panels get their definitions here but apply them only at the end, after
            // visibility is set for the loaded mode.
            this.newSheetPanel.SetDefinition(this.GetDefinition().NewSheetDefinition);
            this.existingSheetPanel.SetDefinition(this.GetDefinition().ExistingSheetDefinition);
            this.spreadsheetPathPanel.ValueChanged += new EventHandler(this.OnFilePathChanged);
            this.spreadsheetPathPanel.Modified += new EventHandler(this.OnFilePathChanged);
            this.sheetModeSelector.SelectionChanged += new EventHandler(this.OnSheetModeChanged);
            this.UpdateVisibility();
            this.newSheetPanel.ApplyDefinition();
            this.existingSheetPanel.ApplyDefinition();
        }

        /// <summary>
        /// Records the differences between the GUI and the definition object.
        /// </summary>
        public void RecordChanges(PropertyChangeList changes)
        {
            // Each top-level property is recorded with the definition's old value and the GUI's
            // new value, only when the two differ.
            if (!this.GetFilePath().Equals(this.GetDefinition().FilePath))
                changes.Add(this.GetDefinition(), ResourceStrings.Lookup(1419660879), this.GetDefinition().FilePath, this.GetFilePath());
            if (this.GetNotFoundOption() != this.GetDefinition().SpreadsheetNotFoundOption)
                changes.Add(this.GetDefinition(), ResourceStrings.Lookup(1419641805), this.GetDefinition().SpreadsheetNotFoundOption, this.GetNotFoundOption());
            if (this.GetSheetMode() != this.GetDefinition().SheetMode)
                changes.Add(this.GetDefinition(), ResourceStrings.Lookup(1419641837), this.GetDefinition().SheetMode, this.GetSheetMode());

            // Only the panel for the active mode records changes; in new-sheet mode, edits left in
            // the existing-sheet panel are not recorded.
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeNewNamedWorksheet)
            {
                this.newSheetPanel.RecordChanges(changes);
                return;
            }
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet)
                this.existingSheetPanel.RecordChanges(changes);
        }

        /// <summary>
        /// Updates the definition object with the contents of the GUI.
        /// </summary>
        public void SaveDefinition()
        {
            // Top-level values are always written back; then only the active mode's panel saves,
            // and other modes save no panel.
            this.GetDefinition().FilePath = this.GetFilePath().Clone();
            this.GetDefinition().SpreadsheetNotFoundOption = this.GetNotFoundOption();
            this.GetDefinition().SheetMode = this.GetSheetMode();

            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeNewNamedWorksheet)
            {
                this.newSheetPanel.SaveDefinition();
                return;
            }
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet)
                this.existingSheetPanel.SaveDefinition();
        }

        /// <summary>
        /// Checks the GUI for errors.
        /// </summary>
        public bool IsReadyToExport()
        {
            // The path is checked first, and a failure returns before any panel is checked; modes
            // other than the two named ones need only the path.
            if (!this.spreadsheetPathPanel.Validate(ResourceStrings.Lookup(1419641853), null))
                return false;

            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeNewNamedWorksheet && !this.newSheetPanel.IsReadyToExport())
                return false;
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet && !this.existingSheetPanel.IsReadyToExport())
                return false;

            return true;
        }

        /// <summary>
        /// Sets the visibilities of the GUI components according to the selected sheet mode.
        /// </summary>
        private void UpdateVisibility()
        {
            // Each panel is visible only in its own mode, so any other mode shows neither panel.
            WpfUtil.SetVisibility(this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeNewNamedWorksheet, new UIElement[] { this.newSheetPanel });
            WpfUtil.SetVisibility(this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet, new UIElement[] { this.existingSheetPanel });
            // Silently skipped when there is no parent control or it has no context.
            this.GetTransformationControl()?.GetContext()?.RequestRefresh();
        }

        private async void OnFilePathChanged(object sender, EventArgs e)
        {
            // Only the existing-sheet mode depends on the path, so other modes do nothing here;
            // this refresh passes true, unlike the mode-change refresh.
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet)
                await this.existingSheetPanel.RefreshAsync(true);
        }

        private async void OnSheetModeChanged(object sender, EventArgs e)
        {
            // Visibility is updated before the refresh. When the new mode is anything else, the
            // existing-sheet panel is reset instead of refreshed.
            this.UpdateVisibility();
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet)
                await this.existingSheetPanel.RefreshAsync(false);
            else
                this.existingSheetPanel.Reset();
        }

        /// <summary>
        /// Lets callers run the same refresh as a mode change, without the visibility update or the
        /// reset.
        /// </summary>
        public async Task ApplySheetModeAsync()
        {
            if (this.GetSheetMode() == ExportGoogleSheetsSheetMode.ModeExistingNamedWorksheet)
                await this.existingSheetPanel.RefreshAsync(false);
        }

        /// <summary>
        /// There are three outcomes. On success the browser is stored, the panel gets the connector
        /// and the parent's error is cleared. On failure the browser and the panel's connector are
        /// cleared and the exception is shown on the parent. For a null connector both are cleared
        /// and any shown error is left as is.
        /// </summary>
        public async Task LoadDriveFileAsync(GoogleDriveDataConnector outputDataConnectorOrNull)
        {
            if (outputDataConnectorOrNull != null)
            {
                try
                {
                    this.driveFileBrowser = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(outputDataConnectorOrNull, CancellationToken.None);
                    await this.existingSheetPanel.SetConnectorAsync(outputDataConnectorOrNull);
                    this.GetTransformationControl()?.ClearError();
                }
                catch (Exception fileBrowserCreationException)
                {
                    this.driveFileBrowser = null;
                    await this.existingSheetPanel.SetConnectorAsync(null);
                    this.GetTransformationControl()?.SetError(fileBrowserCreationException);
                }
            }
            else
            {
                this.driveFileBrowser = null;
                await this.existingSheetPanel.SetConnectorAsync(null);
            }
            // The path text box is editable exactly when a browser exists.
            this.spreadsheetPathPanel.SetTextBoxState(this.driveFileBrowser != null);
        }

        public void ResetExistingSheet()
        {
            this.existingSheetPanel.Reset();
        }

        /// <summary>
        /// Gets a reference to the Transformation Control object.
        /// </summary>
        public ExportGoogleSheetsTransformationControl GetTransformationControl()
        {
            return this.transformationControl;
        }

        /// <summary>
        /// Sets a reference to the Transformation Control object.
        /// </summary>
        public void SetTransformationControl(ExportGoogleSheetsTransformationControl parentControl)
        {
            this.transformationControl = parentControl;
            // The same parent is passed on to the existing-sheet panel, so the two always share
            // one reference.
            this.existingSheetPanel.SetTransformationControl(this.transformationControl);
        }

        public TypifiedText GetFilePath()
        {
            return this.spreadsheetPathPanel.TypifiedText;
        }

        public void SetFilePath(TypifiedText value)
        {
            this.spreadsheetPathPanel.TypifiedText = value;
        }

        public ExistingGoogleSpreadsheetNotFoundOption GetNotFoundOption()
        {
            // A plain cast with no range check; it relies on the item order set in the
            // constructor.
            return (ExistingGoogleSpreadsheetNotFoundOption) this.notFoundOptionSelector.SelectedIndex;
        }

        public void SetNotFoundOption(ExistingGoogleSpreadsheetNotFoundOption value)
        {
            this.notFoundOptionSelector.SelectedIndex = (int) value;
        }

        public ExportGoogleSheetsSheetMode GetSheetMode()
        {
            // Also a plain cast, so the mode selector's item order must match the enum's numeric
            // values.
            return (ExportGoogleSheetsSheetMode) this.sheetModeSelector.GetSelectedIndex();
        }

        public void SetSheetMode(ExportGoogleSheetsSheetMode value)
        {
            this.sheetModeSelector.SetSelectedIndex((int) value);
        }
    }
}
