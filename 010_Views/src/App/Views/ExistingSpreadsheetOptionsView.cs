/*
 * Edits the settings for exporting into an existing Google spreadsheet: the file path, what to do
 * when the spreadsheet is missing, and whether to write to a new or an existing sheet, with the
 * sheet details handed to two child panels. A caller sets the definition first, then calls
 * LoadFromDefinition to fill the controls, and later uses IsValid, RecordChanges and
 * ApplyToDefinition to check the edits and write them back. SetConnectorAsync builds a Drive file
 * browser, which drives the path suggestions, and passes the connector to the existing-sheet
 * panel. That panel reloads its sheet names when the path or the sheet mode changes. Both
 * selectors store an index that is cast straight to an enum, so the item order must match the enum
 * order.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Actions;
using Morph.DataDrivers.GoogleApi.Drive;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace App.Views
{
    internal sealed partial class ExistingSpreadsheetOptionsView : UserControl
    {
        /// <summary>
        /// Read without a null check by LoadFromDefinition, RecordChanges and ApplyToDefinition, so
        /// SetDefinition must run before any of them.
        /// </summary>
        private Morph.CSContracts.Actions.ExistingGoogleSpreadsheetDefinition definition = null;

        /// <summary>
        /// Null when there is no connector or the browser could not be created; BrowseForFile then
        /// returns null and text suggestions stay disabled.
        /// </summary>
        private Morph.DataDrivers.GoogleApi.Drive.GoogleDriveFileBrowser fileBrowser;

        /// <summary>
        /// Shared with both child panels through SetExportAction; it may be null, so every use goes
        /// through a null check.
        /// </summary>
        private Morph.Actions.ExportGoogleSheetsActionControl exportAction;

        public ExistingSpreadsheetOptionsView()
        {
            InitializeComponent();
            filePathInput.HideChoiceMode();
            // BrowseForFile is the callback for the suggestion button, but suggestions stay off
            // until SetConnectorAsync produces a file browser.
            filePathInput.ConfigureTextSuggestions(ImageResources.GetImage("FilterField"), GetLocalizedString("MySource"), new Func<string, string>(BrowseForFile));
            filePathInput.SetTextSuggestionsEnabled(false);
            existingSheetPanel.SetSourceOptions(this);
            // Fills the items in enum order, which lets GetNotFoundOption and SetNotFoundOption
            // convert between index and enum with a plain cast.
            notFoundOptionSelector.FillWithEnumValues<ExistingGoogleSpreadsheetNotFoundOption>();
        }

        public ExistingGoogleSpreadsheetDefinition GetDefinition()
        {
            ExistingGoogleSpreadsheetDefinition result = definition;
            return result;
        }

        public void SetDefinition(ExistingGoogleSpreadsheetDefinition e)
        {
            definition = e;
        }

        public void LoadFromDefinition()
        {
            // Handlers are detached while the controls are filled, so programmatic changes don't
            // start sheet-name loads; detaching before reattaching also keeps a single
            // subscription when this method runs repeatedly.
            filePathInput.ValueChanged -= OnFilePathChanged;
            filePathInput.EditCompleted -= OnFilePathChanged;
            sheetModeSelector.SelectionChanged -= OnSheetModeChanged;
            SetFilePath(GetDefinition().FilePath.Clone());
            SetNotFoundOption(GetDefinition().SpreadsheetNotFoundOption);
            SetSheetMode(GetDefinition().SheetMode);
            newSheetPanel.SetDefinition(GetDefinition().NewSheetDefinition);
            existingSheetPanel.SetDefinition(GetDefinition().ExistingSheetDefinition);
            filePathInput.ValueChanged += OnFilePathChanged;
            filePathInput.EditCompleted += OnFilePathChanged;
            sheetModeSelector.SelectionChanged += OnSheetModeChanged;
            // Called explicitly because SetSheetMode ran while OnSheetModeChanged was detached.
            UpdateSheetModeVisibility();
            newSheetPanel.ResetState();
            existingSheetPanel.ResetSheetSelection();
        }

        public void RecordChanges(ChangeRecorder e)
        {
            // Each value that differs from the definition is recorded as an old/new pair, and only
            // the panel for the active sheet mode records its own changes, so edits in the hidden
            // panel are ignored.
            if (!GetFilePath().Equals(GetDefinition().FilePath))
            {
                e.RecordChange(GetDefinition(), "FilterField", GetDefinition().FilePath, GetFilePath());
            }
            if (GetNotFoundOption() != GetDefinition().SpreadsheetNotFoundOption)
            {
                e.RecordChange(GetDefinition(), "SecondInput", GetDefinition().SpreadsheetNotFoundOption, GetNotFoundOption());
            }
            if (GetSheetMode() != GetDefinition().SheetMode)
            {
                e.RecordChange(GetDefinition(), "Arguments", GetDefinition().SheetMode, GetSheetMode());
            }
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheet)
            {
                newSheetPanel.ValidateAgainstDefinition(e);
            } else if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet)
            {
                existingSheetPanel.ValidateAgainstDefinition(e);
            }
        }

        public void ApplyToDefinition()
        {
            // Only the panel for the current mode writes to the definition; the other panel's
            // sub-definition keeps its earlier values.
            GetDefinition().FilePath = GetFilePath().Clone();
            GetDefinition().SpreadsheetNotFoundOption = GetNotFoundOption();
            GetDefinition().SheetMode = GetSheetMode();
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheet)
            {
                newSheetPanel.ApplyToDefinition();
            } else if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet)
            {
                existingSheetPanel.ApplyToDefinition();
            }
        }

        public bool IsValid()
        {
            // Checks run in order (path first, then the active mode's panel), and the first
            // failure returns false.
            if (!filePathInput.ValidateInput(GetLocalizedString("Filter"), null))
            {
                return false;
            }
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheet && !newSheetPanel.IsValid())
            {
                return false;
            }
            if (GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet && !existingSheetPanel.IsSheetNameValid())
            {
                return false;
            }
            return true;
        }

        private void UpdateSheetModeVisibility()
        {
            bool flag = GetSheetMode() == ExportGoogleSheetsSheetMode.NewSheet;
            WpfUtil.SetVisibility(flag, new UIElement[]
            {
                newSheetPanel
            });
            bool flag2 = GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet;
            WpfUtil.SetVisibility(flag2, new UIElement[]
            {
                existingSheetPanel
            });
            ExportGoogleSheetsActionControl actionControl = GetExportAction();
            // The layout refresh is skipped when no export action is set, or when it has no
            // container yet, for example before SetExportAction runs.
            bool flag3 = ((actionControl != null) ? actionControl.Container : null) != null;
            if (flag3)
            {
                GetExportAction().Container.RefreshLayout();
            }
        }

        /// <summary>
        /// Async void event handler; a path change passes true to the load, while mode changes and
        /// RefreshSheetNamesAsync pass false.
        /// </summary>
        private async void OnFilePathChanged(object e, EventArgs s)
        {
            bool flag = GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet;
            if (flag)
            {
                await existingSheetPanel.LoadSheetNamesAsync(true);
            }
        }

        private async void OnSheetModeChanged(object e, EventArgs s)
        {
            UpdateSheetModeVisibility();
            bool flag = GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet;
            if (flag)
            {
                await existingSheetPanel.LoadSheetNamesAsync(false);
            } else
            {
                // Leaving ExistingSheet mode cancels any sheet-name load still in progress, so
                // stale results don't arrive in a hidden panel.
                existingSheetPanel.CancelLoading();
            }
        }

        public async System.Threading.Tasks.Task RefreshSheetNamesAsync()
        {
            bool flag = GetSheetMode() == ExportGoogleSheetsSheetMode.ExistingSheet;
            if (flag)
            {
                await existingSheetPanel.LoadSheetNamesAsync(false);
            }
        }

        /// <summary>
        /// With a connector, success clears the action's error; any exception resets the browser
        /// and the panel's connector to null and reports the error. A null connector resets both
        /// without touching the error. Suggestions are then enabled only if a browser exists.
        /// </summary>
        public async System.Threading.Tasks.Task SetConnectorAsync(GoogleDriveDataConnector e)
        {
            bool flag = e != null;
            if (flag)
            {
                try
                {
                    this.fileBrowser = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(e, CancellationToken.None);
                    await existingSheetPanel.SetConnectorAsync(e);
                    ExportGoogleSheetsActionControl actionControl = GetExportAction();
                    if (actionControl != null)
                    {
                        actionControl.ClearError();
                    }
                } catch (Exception exc)
                {
                    this.fileBrowser = null;
                    await existingSheetPanel.SetConnectorAsync(null);
                    ExportGoogleSheetsActionControl actionControl2 = GetExportAction();
                    if (actionControl2 != null)
                    {
                        actionControl2.SetError(exc);
                    }
                }
            } else
            {
                this.fileBrowser = null;
                await existingSheetPanel.SetConnectorAsync(null);
            }
            // Because this runs after every branch, suggestions follow the outcome: a failure or a
            // null connector leaves them off.
            filePathInput.SetTextSuggestionsEnabled((object)this.fileBrowser != null);
        }

        public void CancelLoading()
        {
            existingSheetPanel.CancelLoading();
        }

        public ExportGoogleSheetsActionControl GetExportAction()
        {
            ExportGoogleSheetsActionControl result = exportAction;
            return result;
        }

        public void SetExportAction(ExportGoogleSheetsActionControl e)
        {
            exportAction = e;
            // Both child panels get the same action instance, so this must be called again if the
            // action is replaced.
            newSheetPanel.SetExportAction(exportAction);
            existingSheetPanel.SetExportAction(exportAction);
        }

        private string BrowseForFile(string e)
        {
            try
            {
                bool flag = fileBrowser == null;
                string result;
                if (flag)
                {
                    result = null;
                } else
                {
                    // The current input text is passed as the starting point, and the dialog's
                    // return value becomes the suggestion.
                    result = FileBrowserDialog.ShowBrowser(fileBrowser, e, null, null, null, false, true, false, string.Empty, null);
                }
                return result;
            } catch (Exception e2)
            {
                // Clears any application-wide cursor override before the error box is shown; the
                // method then returns null, as it does when no browser exists.
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(string.Format(this.GetLocalizedString("InitializationVectorDidNotHave0ByteLength"), e2.Message), this);
                string result = null;
                return result;
            }
        }

        public TypifiedText GetFilePath()
        {
            TypifiedText result = filePathInput.TypifiedText;
            return result;
        }

        public void SetFilePath(TypifiedText e)
        {
            ExportGoogleSheetsActionControl actionControl = GetExportAction();
            // Binds the path together with metadata from the action's FirstInput; when no export
            // action is set, null metadata is passed.
            filePathInput.BindWithMetaData(e, ((actionControl != null) ? actionControl.Action : null)?.FirstInput);
        }

        public ExistingGoogleSpreadsheetNotFoundOption GetNotFoundOption()
        {
            ExistingGoogleSpreadsheetNotFoundOption result = (ExistingGoogleSpreadsheetNotFoundOption)notFoundOptionSelector.SelectedIndex;
            return result;
        }

        public void SetNotFoundOption(ExistingGoogleSpreadsheetNotFoundOption e)
        {
            notFoundOptionSelector.SelectedIndex = (int)e;
        }

        public ExportGoogleSheetsSheetMode GetSheetMode()
        {
            ExportGoogleSheetsSheetMode result = (ExportGoogleSheetsSheetMode)sheetModeSelector.GetSelectedIndex();
            return result;
        }

        public void SetSheetMode(ExportGoogleSheetsSheetMode e)
        {
            sheetModeSelector.SetSelectedIndex((int)e);
        }

        protected string GetLocalizedString(string e)
        {
            // A missing translation becomes an empty string, so callers never receive null.
            string result = Localizer.Localize(this, e) ?? string.Empty;
            return result;
        }
    }
}
