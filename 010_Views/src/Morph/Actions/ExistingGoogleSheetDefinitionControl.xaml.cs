/*
 * Edits the sheet name and sheet-not-found option of an ExistingGoogleSheetDefinition inside a
 * Google Sheets export action editor. ShowProperties loads the definition's values into the
 * controls, GetPropertyChanges reports the values that differ, and Apply writes them back. When an
 * existing spreadsheet and an existing sheet are selected and the name is a constant, ShowSheets
 * opens the spreadsheet through the Drive connector and fills the name list with its worksheet and
 * range names. One shared cancellation source lets a newer load, a connector change or CancelAsync
 * stop a load that is still running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Sheets;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ExistingGoogleSheetDefinitionControl.xaml
    /// </summary>
    internal partial class ExistingGoogleSheetDefinitionControl : UserControl
    {
        /// <summary>
        /// True only after a load attempt completes without error or cancellation, so
        /// ShowSheets(false) can skip reloading.
        /// </summary>
        private bool _areSheetsLoaded = false;

        private GoogleDriveDataConnector ? _dataConnector;
        /// <summary>
        /// Source of the load currently running; null when no load is in progress.
        /// </summary>
        private CancellationTokenSource ? _cts;

        public ExistingGoogleSheetDefinitionControl()
        {
           this.InitializeComponent();

           ctlSheetName.HideTextOption();
           rsSheetNotFoundOption.SetEnumOptionsExcept<ExistingGoogleSheetNotFoundOption>(null);

        }

        // Exposed
        public ExistingGoogleSheetDefinition? ExistingSheetDefinition { get; set; }

        public ExportGoogleSheetsActionControl? ActionControl { get; set; }

        public ExistingGoogleSpreadsheetDefinitionControl ? SpreadsheetDefinitionControl { get; set; }

        public async void ShowProperties()
        {
            // Works on a clone so that GetPropertyChanges can compare the edited name with the
            // definition's value until Apply runs.
            this.SheetName = ExistingSheetDefinition.SheetName.Clone();
            this.SheetNotFoundOption = ExistingSheetDefinition.SheetNotFoundOption;
            SetAvailabilityOfControls();

            // ExistingSheetDefinition, ActionControl and SpreadsheetDefinitionControl are
            // dereferenced without checks, so all three must be set before this is called.
            if( ActionControl.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet &&
                SpreadsheetDefinitionControl.SheetMode == ExportGoogleSheetsSheetMode.SelectExisting &&
                SheetName.Type == TypifiedTextType.Constant
              )
                await ShowSheets(true);
        }

        /// <summary>
        /// Adds one entry, with old and new values, for each property that differs; adds nothing
        /// when both match.
        /// </summary>
        public void GetPropertyChanges(NamedItemCollection propertyChanges)
        {
            if (!this.SheetName.Equals(ExistingSheetDefinition.SheetName))
            {
                propertyChanges.AddItem(ExistingSheetDefinition, nameof(ExistingSheetDefinition.SheetName), ExistingSheetDefinition.SheetName, this.SheetName);
            }

            if (this.SheetNotFoundOption != ExistingSheetDefinition.SheetNotFoundOption)
            {
                propertyChanges.AddItem(ExistingSheetDefinition, nameof(ExistingSheetDefinition.SheetNotFoundOption), ExistingSheetDefinition.SheetNotFoundOption, this.SheetNotFoundOption);
            }
        }

        /// <summary>
        /// Assigns the edited values directly, with no change tracking.
        /// </summary>
        public void Apply()
        {
            ExistingSheetDefinition.SheetName = this.SheetName;

            ExistingSheetDefinition.SheetNotFoundOption = this.SheetNotFoundOption;
        }

        public async Task SetDataConnector(GoogleDriveDataConnector? dataConnector)
        {
            // Keeps the current list when the same connector is passed again.
            if (_dataConnector == dataConnector)
                return;

            // Stops any load that uses the old connector before it is replaced.
            this.CancelAsync();

            _dataConnector = dataConnector;

            if (ActionControl.Mode == ExportGoogleSheetsMode.SelectExistingSpreadsheet &&
                SpreadsheetDefinitionControl.SheetMode == ExportGoogleSheetsSheetMode.SelectExisting &&
                SheetName.Type == TypifiedTextType.Constant)
                await ShowSheets(true);
        }

        public async Task ShowSheets(bool forceReloadIfAlreadyLoaded)
        {
            // Cancels a running load first, even when the method then returns early because names
            // are already loaded.
            this.CancelAsync();

            if (_areSheetsLoaded && !forceReloadIfAlreadyLoaded)
                return;

            _areSheetsLoaded = false;
                       
            // Seeds the list with the current constant name so it stays selectable if the load is
            // skipped or fails.
            if (this.SheetName.HasValue && this.SheetName.Type == TypifiedTextType.Constant)
                this.ctlSheetName.SetListValues(new List<string>() { this.SheetName.Value });

            // Returns with _areSheetsLoaded still false, so a later ShowSheets(false) tries again.
            if(_dataConnector == null || this.ActionControl == null || this.SpreadsheetDefinitionControl == null)
                return;

            this.ActionControl.ClearError();
            SetAvailabilityOfControls();
            CancellationTokenSource? cts = null;
            try
            {
                // Resolves the path against the module parameters and the action's first input; an
                // unset path yields an empty name, which skips the load but still marks the sheets
                // as loaded.
                string fileName = this.SpreadsheetDefinitionControl.FilePath.HasValue ? this.SpreadsheetDefinitionControl.FilePath.GetTextValue(this.ActionControl.GetModule().Parameters, this.ActionControl?.Action?.FirstInput, false) : string.Empty;
                if (!string.IsNullOrEmpty(fileName))
                {
                    this.btnRefreshSheets.ActivateIcon();
                    cts = new CancellationTokenSource();
                    // Publishing the source lets CancelAsync and any newer load cancel this one.
                    _cts = cts;

                    using (GoogleSheetsImportDriver driver = await GoogleSheetsImportDriver.CreateWithFilename(this._dataConnector, fileName, cts.Token))
                    {
                        List<string> names = driver.GetWorksheetAndRangeNames();
                        // An empty result keeps the seeded name instead of clearing the list.
                        if (!CSContracts.Util.CollectionUtil.IsListNullOrEmpty(names))
                        {
                            this.ctlSheetName.SetListValues(names);
                        }
                    }
                }

                _areSheetsLoaded = true;
            }
            catch (OperationCanceledException) // thrown by GoogleSheetsImportDriver.CreateWithFilename()
            {
                // ignore cancellation.
            }
            catch (Exception ex)
            {
                // The failure is shown on the action control, and _areSheetsLoaded stays false.
                this.ActionControl.SetError(string.Format(CSContracts.Localization.Localizer.Localize("LoadingSheets"), ex.Message));
            }
            finally
            {
                // Cleared after every outcome, so a later Cancel never reaches a finished load. Only
                // the load that owns the current source resets it, so a newer load stays cancellable.
                if (_cts == cts)
                {
                    this.btnRefreshSheets.DeactivateIcon();
                    _cts = null;
                }
                // Each load disposes its own source, whether or not it still owned _cts.
                cts?.Dispose();
            }
        }

        public void CancelAsync()
        {
            _cts?.Cancel();
        }

        private void SetAvailabilityOfControls()
        {
            
            // Loading names only applies to a constant sheet name, so refresh is disabled for
            // other types.
            this.btnRefreshSheets.IsEnabled = this.SheetName.Type == TypifiedTextType.Constant;
        }

        private async void ctlSheetName_TypeChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();

            // Switching back to a constant name reloads only when no load has completed yet.
            if (this.SheetName.Type == TypifiedTextType.Constant)
                await this.ShowSheets(false);
        }
      

        private TypifiedText ? SheetName
        {
            get { return this.ctlSheetName.TypifiedText; }
            set { this.ctlSheetName.SetValueWithColumns(value, this.ActionControl?.Action?.FirstInput); }
        }

        private ExistingGoogleSheetNotFoundOption SheetNotFoundOption
        {
            // Relies on the option list order matching the integer values of
            // ExistingGoogleSheetNotFoundOption.
            get { return (ExistingGoogleSheetNotFoundOption)this.rsSheetNotFoundOption.SelectedIndex; }
            set { this.rsSheetNotFoundOption.SelectedIndex = (int)value; }
        }

        private async void btnRefreshSheets_Click(object sender, RoutedEventArgs e)
        {
            // A manual refresh always forces a reload.
            await this.ShowSheets(true);
        }


    }
}
