/*
 * Edits a NewGoogleSpreadsheetDefinition by moving its folder path, file name, sheet name and
 * exists option into child controls and back. The caller sets NewGoogleSpreadsheetDefinition, then
 * calls ShowProperties to fill the controls. GetPropertyChanges then records the fields whose
 * control value differs from the definition, and Apply writes all four values back.
 * SetDataConnector, which runs asynchronously, builds the Google Drive browser that the folder
 * picker callback opens; without a browser the picker returns nothing.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.FileBrowser;
using Morph.CSContracts.Localization;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;

namespace Morph.Actions;

///<summary>
///UserControl for editing NewGoogleSpreadsheetDefinition within ExportGoogleSheetsControls
///</summary>
internal partial class NewGoogleSpreadsheetDefinitionControl : UserControl
{
    #region Class variables

    private GoogleDriveFileBrowser? _fileBrowser;

    #endregion

    public NewGoogleSpreadsheetDefinitionControl()
    {
        InitializeComponent();

        ctlFolderPath.HideListOption();
        // The folder field gets a picker whose callback, ShowFileBrowserDialog, receives the
        // current path and returns the chosen one.
        ctlFolderPath.ShowInputPicker(ResourceLoader.GetImage("GoogleDriveFolder"), Localizer.Localize("*Drive folder"), ShowFileBrowserDialog);
        // The mode starts off and is switched on only by SetDataConnector once a file browser
        // exists.
        ctlFolderPath.SetInputDateMode(false);

        ctlFileName.HideListOption();
        ctlSheetName.HideListOption();
        // SpreadsheetExistsOption casts SelectedIndex straight to the enum, so the options filled
        // here must keep the enum's order.
        rsSpreadsheetExistsOption.SetEnumOptionsExcept<NewGoogleSpreadsheetExistsOption>(null);
    }

    /// <summary>
    /// Gets the instance of the NewGoogleSpreadsheetDefinition to be used by this instance
    /// </summary>
    public NewGoogleSpreadsheetDefinition NewGoogleSpreadsheetDefinition { get; set; }

    /// <summary>
    /// Action control
    /// </summary>
    public ExportGoogleSheetsActionControl? ActionControl { get; set; }

    /// <summary>
    /// Shows the properties of the action so that they can be edited.
    /// </summary>
    public void ShowProperties()
    {
        // The controls are given Clone() results rather than the definition's own TypifiedText
        // objects, and GetPropertyChanges compares the control values against those stored values.
        FolderPath = NewGoogleSpreadsheetDefinition.FolderPath.Clone();
        FileName = NewGoogleSpreadsheetDefinition.FileName.Clone();
        SpreadsheetExistsOption = NewGoogleSpreadsheetDefinition.SpreadsheetExistsOption;
        SheetName = NewGoogleSpreadsheetDefinition.SheetName.Clone();
    }

    /// <summary>
    /// Checks which properties have changed and adds the changes to the given propertyChanges instance
    /// Only changed properties are added to the changes.
    /// </summary>
    /// <param name="propertyChanges">The instance that keeps track of the property changes</param>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Each field is recorded only when it differs, passing the owning definition, the property
        // name, and the old and new values.
        if (!FolderPath.Equals(NewGoogleSpreadsheetDefinition.FolderPath))
            propertyChanges.AddItem(NewGoogleSpreadsheetDefinition, nameof(NewGoogleSpreadsheetDefinition.FolderPath),
                NewGoogleSpreadsheetDefinition.FolderPath, FolderPath);

        if (!FileName.Equals(NewGoogleSpreadsheetDefinition.FileName))
            propertyChanges.AddItem(NewGoogleSpreadsheetDefinition, nameof(NewGoogleSpreadsheetDefinition.FileName),
                NewGoogleSpreadsheetDefinition.FileName, FileName);

        if (SpreadsheetExistsOption != NewGoogleSpreadsheetDefinition.SpreadsheetExistsOption)
            propertyChanges.AddItem(NewGoogleSpreadsheetDefinition, nameof(NewGoogleSpreadsheetDefinition.SpreadsheetExistsOption),
                NewGoogleSpreadsheetDefinition.SpreadsheetExistsOption, SpreadsheetExistsOption);

        if (!SheetName.Equals(NewGoogleSpreadsheetDefinition.SheetName))
            propertyChanges.AddItem(NewGoogleSpreadsheetDefinition, nameof(NewGoogleSpreadsheetDefinition.SheetName),
                NewGoogleSpreadsheetDefinition.SheetName, SheetName);
    }

    /// <summary>
    /// Applies the changes on the action that the user has applied for the action properties
    /// in this control.
    /// </summary>
    public void Apply()
    {
        // Apply writes every field back, changed or not, whereas GetPropertyChanges records only
        // the changed ones.
        NewGoogleSpreadsheetDefinition.FolderPath = FolderPath;
        NewGoogleSpreadsheetDefinition.FileName = FileName;
        NewGoogleSpreadsheetDefinition.SpreadsheetExistsOption = SpreadsheetExistsOption;
        NewGoogleSpreadsheetDefinition.SheetName = SheetName;
    }

    /// <summary>
    /// Sets the data connector for this control
    /// </summary>
    /// <param name="dataConnector"></param>
    public async Task SetDataConnector(GoogleDriveDataConnector? dataConnector)
    {
        if (dataConnector is not null)
        {
            try
            {
                // The call is awaited, so the previous browser, or null, stays in _fileBrowser
                // until creation finishes.
                _fileBrowser = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(dataConnector, null, CancellationToken.None);
                // With AllowFiles set to false, the browser is configured for picking a folder.
                _fileBrowser.AllowFiles = false;
                ActionControl?.ClearError();
            }
            catch (Exception ex)
            {
                // On failure the browser is dropped so the picker yields null, and the exception
                // is reported on the action control instead of being thrown.
                _fileBrowser = null;
                ActionControl?.SetError(ex);
            }
        }
        else
            _fileBrowser = null;

        // Runs after every branch, so the input mode always reflects whether a browser is now
        // available.
        ctlFolderPath.SetInputDateMode(_fileBrowser is not null);
    }

    #region Event handlers

    private string? ShowFileBrowserDialog(string path)
    {
        try
        {
            // Returns null with no dialog while no data connector has produced a browser.
            return _fileBrowser is null ? null :
                FileBrowserDialog.ShowDialog(_fileBrowser, path, null, null, null, false, false, true, string.Empty,
                    Window.GetWindow(this));
        }
        catch (Exception ex)
        {
            // Restore mouse cursor
            Mouse.OverrideCursor = null;
            MessageDialogs.ShowError(string.Format
                (Localizer.Localize("*Error trying to retrieve Google Drive information: {0}"), ex.Message), this);
            // After an error the current path is not replaced, since null is returned as with a
            // cancelled pick.
            return null;
        }
    }
    #endregion

    /// <summary>
    /// Setters pass the action's first input to SetValueWithColumns; getters assume the control
    /// always holds a TypifiedText.
    /// </summary>
    private TypifiedText FolderPath { get => ctlFolderPath.TypifiedText!; set => ctlFolderPath.SetValueWithColumns(value, ActionControl?.Action?.FirstInput); }
    private TypifiedText FileName { get => ctlFileName.TypifiedText!; set => ctlFileName.SetValueWithColumns(value, ActionControl?.Action?.FirstInput); }
    private NewGoogleSpreadsheetExistsOption SpreadsheetExistsOption { get => (NewGoogleSpreadsheetExistsOption)rsSpreadsheetExistsOption.SelectedIndex; set => rsSpreadsheetExistsOption.SelectedIndex = (int)value; }
    private TypifiedText SheetName { get => ctlSheetName.TypifiedText!; set => ctlSheetName.SetValueWithColumns(value, ActionControl?.Action?.FirstInput); }
}
