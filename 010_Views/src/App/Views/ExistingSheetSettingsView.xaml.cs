using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.GoogleApi.Sheets;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// UI and logic for the existing google sheets action.
    /// </summary>
    internal sealed partial class ExistingSheetSettingsView : UserControl
    {
        /// <summary>
        /// The action definition.
        /// </summary>
        ExistingGoogleSheetDefinition definition;

        /// <summary>
        /// The container action control.
        /// </summary>
        ExportGoogleSheetsActionControl containerControl;

        /// <summary>
        /// The source options of the container action control.
        /// </summary>
        ExportGoogleSheetsSourceView sourceOptions;

        /// <summary>
        /// Whether the sheet names have been loaded.
        /// </summary>
        bool sheetNamesLoaded;

        /// <summary>
        /// The Google Drive data connector.
        /// </summary>
        GoogleDriveDataConnector googleDataConnector;

        /// <summary>
        /// Token to cancel the download of google sheet worksheet names.
        /// </summary>
        CancellationTokenSource googleWorksheetNameSource;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ExistingSheetSettingsView()
        {
            InitializeComponent();
            sheetNameInput.HideTextMode();
            // The items are filled from the enum here, which the index casts in the option getter
            // and setter rely on.
            gsnfActionSheetNotFoundOption.ManualInitializeItems<ExistingGoogleSheetNotFoundOption>();
        }

        /// <summary>
        /// Gets the action definition.
        /// </summary>
        /// <returns>The action definition.</returns>
        public ExistingGoogleSheetDefinition GetDefinition()
        {
            return definition;
        }

        /// <summary>
        /// Sets the action definition.
        /// </summary>
        /// <param name="newDefinition">The new action definition.</param>
        public void SetDefinition(ExistingGoogleSheetDefinition newDefinition)
        {
            definition = newDefinition;
        }

        /// <summary>
        /// Gets the container action control.
        /// </summary>
        /// <returns>The container action control.</returns>
        public ExportGoogleSheetsActionControl GetExportAction()
        {
            return containerControl;
        }

        /// <summary>
        /// Sets the container action control.
        /// </summary>
        /// <param name="newContainerControl">The container action control.</param>
        public void SetExportAction(ExportGoogleSheetsActionControl newContainerControl)
        {
            containerControl = newContainerControl;
        }

        /// <summary>
        /// Gets the source options of the container action control.
        /// </summary>
        /// <returns>The source options.</returns>
        public ExportGoogleSheetsSourceView GetSourceOptions()
        {
            return sourceOptions;
        }

        /// <summary>
        /// Sets the source options of the container action control.
        /// </summary>
        /// <param name="newSourceOptions">The new source options.</param>
        public void SetSourceOptions(ExportGoogleSheetsSourceView newSourceOptions)
        {
            sourceOptions = newSourceOptions;
        }

        /// <summary>
        /// Initializes the user control from the definition.
        /// </summary>
        public async void ResetSheetSelection()
        {
            // The sheet name is cloned so edits in the input do not change the definition until
            // ApplyToDefinition runs.
            SetWorksheetAndRangeNameMRUCTextValue(GetDefinition().SheetName.Clone());
            SetGSNFASheetNotFoundOptionIndex(GetDefinition().SheetNotFoundOption);
            UpdateVisibility();
            // Names are only fetched when writing into an existing worksheet of an existing
            // spreadsheet with a plain sheet name; other text types cannot be listed.
            if (GetExportAction().Mode == ExportGoogleSheetsMode.Existing && GetSourceOptions().GetSheetMode() == ExportGoogleSheetsSheetMode.Existing && GetWorksheetAndRangeNameMRUCTypifiedText().Type == TypifiedTextType.Normal)
            {
                await LoadSheetNamesAsync(true);
            }
        }

        /// <summary>
        /// Records the differences between the user control and the definition.
        /// </summary>
        /// <param name="recorder">The change recorder.</param>
        public void ValidateAgainstDefinition(ChangeRecorder recorder)
        {
            // Each difference is recorded with the old value from the definition and the new value
            // from the control, so undo can restore it.
            if (!GetWorksheetAndRangeNameMRUCTypifiedText().Equals(GetDefinition().SheetName))
            {
                recorder.RecordChange(GetDefinition(), ResourceStrings.Get(1620353746), GetDefinition().SheetName, GetWorksheetAndRangeNameMRUCTypifiedText());
            }
            if (GetGSNFASheetNotFoundOptionIndex() != GetDefinition().SheetNotFoundOption)
            {
                recorder.RecordChange(GetDefinition(), ResourceStrings.Get(1620353730), GetDefinition().SheetNotFoundOption, GetGSNFASheetNotFoundOptionIndex());
            }
        }

        /// <summary>
        /// Finalizes the user control.
        /// </summary>
        public void ApplyToDefinition()
        {
            // This writes the control values into the definition; call ValidateAgainstDefinition
            // first if the changes must be recorded.
            GetDefinition().SheetName = GetWorksheetAndRangeNameMRUCTypifiedText();
            GetDefinition().SheetNotFoundOption = GetGSNFASheetNotFoundOptionIndex();
        }

        /// <summary>
        /// Validates the user control.
        /// </summary>
        /// <returns>Whether there are no errors found.</returns>
        public bool IsSheetNameValid()
        {
            if (!sheetNameInput.ValidateInput(LocalizeText("TextNotCorrectTypedText"), null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the connector used for retrieving the worksheet names for existing google sheets.
        /// </summary>
        /// <param name="dataConnector">The Google Drive connection.</param>
        public async Task SetConnectorAsync(GoogleDriveDataConnector dataConnector)
        {
            // Setting the same connector again keeps the loaded names and any running load.
            if (googleDataConnector == dataConnector)
            {
                return;
            }
            // The old load is cancelled before the connector is swapped, so names from the
            // previous connection are never applied.
            CancelLoading();
            googleDataConnector = dataConnector;

            // Despite its name, this flag is true whenever names should not be fetched: not in
            // existing-spreadsheet mode, not in existing-sheet mode, or when the sheet name is not
            // normal text.
            bool connectionFailed = (GetExportAction().Mode != ExportGoogleSheetsMode.Existing || GetSourceOptions().GetSheetMode() != ExportGoogleSheetsSheetMode.Existing || GetWorksheetAndRangeNameMRUCTypifiedText().Type != TypifiedTextType.Normal);
            if (!connectionFailed)
            {
                await LoadSheetNamesAsync(true);
            }
        }

        /// <summary>
        /// Fills the combo box with the sheet and range names of an existing google sheet.
        /// </summary>
        /// <param name="forceReload">Whether the names are loaded again even if they have been loaded already.</param>
        public async Task LoadSheetNamesAsync(bool forceReload)
        {
            // Any load still in flight is cancelled before anything else, so two overlapping loads
            // never write options into the input; the cancelled one ends in its
            // OperationCanceledException handler.
            CancelLoading();
            // Without forceReload, names already loaded are kept; only a type change back to
            // normal text takes this path.
            if (sheetNamesLoaded && !forceReload)
            {
                return;
            }
            // The flag stays false until a load completes without cancellation or error, so a
            // failed or cancelled load is retried next time even without forceReload.
            sheetNamesLoaded = false;

            // The current value is offered as the only option first, so the input keeps showing
            // the stored sheet name while the real list loads or when no list can be loaded.
            if (GetWorksheetAndRangeNameMRUCTypifiedText().HasValue && GetWorksheetAndRangeNameMRUCTypifiedText().Type == TypifiedTextType.Normal)
            {
                sheetNameInput.SetPrimaryOptions(new List<string> { GetWorksheetAndRangeNameMRUCTypifiedText().Value });
            }
            // Without a connector, container or source options there is nothing to query, and the
            // busy state and stored error are left untouched.
            if (googleDataConnector == null || GetExportAction() == null || GetSourceOptions() == null)
            {
                return;
            }
            GetExportAction().ClearError();
            UpdateVisibility();
            CancellationTokenSource source = null;

            try
            {
                // The spreadsheet name may hold parameters, so it is resolved against the project
                // parameters and the first input of the action; an empty result skips the download
                // but still counts as loaded.
                string spreadsheetName = GetSourceOptions().GetSpreadsheetName().HasValue
                    ? GetSourceOptions().GetSpreadsheetName().GetTextValue(GetExportAction().GetProject().Parameters, GetExportAction()?.Action?.FirstInput)
                    : string.Empty;
                if (!string.IsNullOrEmpty(spreadsheetName))
                {
                    progressIndicator.SetBusy();
                    // A fresh token source for each load lets CancelLoading stop only the load
                    // that is currently running.
                    source = new CancellationTokenSource();
                    googleWorksheetNameSource = source;
                    using (GoogleSheetsImportDriver googleDriver = await GoogleSheetsImportDriver.CreateWithFilename(googleDataConnector, spreadsheetName, source.Token))
                    {
                        List<string> names = googleDriver.GetWorksheetAndRangeNames();
                        // An empty or null result keeps the current value as the only option
                        // instead of clearing the list.
                        if (!CollectionUtil.IsListNullOrEmpty(names))
                        {
                            sheetNameInput.SetPrimaryOptions(names);
                        }
                    }
                }
                sheetNamesLoaded = true;
            }
            catch (OperationCanceledException)
            {
                // As expected.
            }
            catch (Exception exc)
            {
                // Any other failure is shown on the container action rather than thrown, since
                // callers such as async void handlers could not catch it.
                GetExportAction().SetError(string.Format(LocalizeText("ErrorFailed"), exc.Message));
            }
            finally
            {
                // This runs on success, cancel and error, so the refresh button never stays busy;
                // clearing the source afterwards makes a later CancelLoading a no-op. Only the load
                // that owns the current source resets it, so a newer load stays cancellable.
                if (googleWorksheetNameSource == source)
                {
                    progressIndicator.SetUnbusy();
                    googleWorksheetNameSource = null;
                }
                source?.Dispose();
            }
        }

        /// <summary>
        /// Cancels fetching worksheet names, if applicable.
        /// </summary>
        public void CancelLoading()
        {
            googleWorksheetNameSource?.Cancel();
        }

        /// <summary>
        /// Updates whether the worksheet names can be refreshed.
        /// </summary>
        void UpdateVisibility()
        {
            // Refreshing only makes sense for a plain sheet name, so the button is disabled for
            // other text types.
            progressIndicator.IsEnabled = (GetWorksheetAndRangeNameMRUCTypifiedText().Type == TypifiedTextType.Normal);
        }

        /// <summary>
        /// Handles the change of the sheet name type.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        async void OnSheetTypeChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
            if (GetWorksheetAndRangeNameMRUCTypifiedText().Type == TypifiedTextType.Normal)
            {
                // A type change reuses names already loaded instead of fetching them again.
                await LoadSheetNamesAsync(false);
            }
        }

        /// <summary>
        /// Handles the refresh button click event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        async void OnRefreshClicked(object sender, RoutedEventArgs e)
        {
            // An explicit refresh always reloads, even if names were loaded before.
            await LoadSheetNamesAsync(true);
        }

        /// <summary>
        /// Gets the worksheet and range name MRU control's typified text.
        /// </summary>
        /// <returns>The text value.</returns>
        TypifiedText GetWorksheetAndRangeNameMRUCTypifiedText()
        {
            return sheetNameInput.TypifiedText;
        }

        /// <summary>
        /// Sets the worksheet and range name MRU control's text value.
        /// </summary>
        /// <param name="newText">The new text value.</param>
        void SetWorksheetAndRangeNameMRUCTextValue(TypifiedText newText)
        {
            sheetNameInput.BindWithMetaData(newText, GetExportAction()?.Action?.FirstInput);
        }

        /// <summary>
        /// Gets the item source on the sheet not found option combo box.
        /// </summary>
        /// <returns>The enum type.</returns>
        ExistingGoogleSheetNotFoundOption GetGSNFASheetNotFoundOptionIndex()
        {
            // The selected index is cast straight to the enum, so the combo box items must keep
            // the order of the enum values, as filled in the constructor.
            return (ExistingGoogleSheetNotFoundOption)gsnfActionSheetNotFoundOption.SelectedIndex;
        }

        /// <summary>
        /// Sets the item source on the sheet not found option combo box.
        /// </summary>
        /// <param name="newItemSource">The item source index.</param>
        void SetGSNFASheetNotFoundOptionIndex(ExistingGoogleSheetNotFoundOption newItemSource)
        {
            gsnfActionSheetNotFoundOption.SelectedIndex = (int)newItemSource;
        }

        /// <summary>
        /// Localizes a text.
        /// </summary>
        /// <param name="key">The text key.</param>
        /// <returns>The localized text, or an empty string.</returns>
        string LocalizeText(string key)
        {
            // A missing translation gives an empty string, so string.Format for the error message
            // never receives null.
            return Localizer.Localize(this, key) ?? string.Empty;
        }
    }
}
