using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Localization;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Views;

namespace Morph.Actions
{
  /// <summary>
  /// Interaction logic for ExistingGoogleSpreadsheetDefinitionControl.xaml
  /// </summary>
  internal partial class ExistingGoogleSpreadsheetDefinitionControl
  {
    private GoogleDriveFileBrowser _fileBrowser;
    private ExportGoogleSheetsActionControl _actionControl;

    #region Construction

    public ExistingGoogleSpreadsheetDefinitionControl()
    {
      InitializeComponent();

      // Initialization
      ctlFilePath.HideListOption();
      ctlFilePath.ShowInputPicker(ResourceLoader.GetImage("Sheet path"), Localizer.Localize("Verifying sheet path"), ShowFileBrowserDialog);
      ctlFilePath.SetInputDateMode(false);
      ctlExisting.SpreadsheetDefinitionControl = this;

      rsSpreadsheetNotFoundOption.SetEnumOptionsExcept<ExistingGoogleSpreadsheetNotFoundOption>(null);
      // One toggle per sheet mode, in the enum's order, as SheetMode casts the toggle index.
      tsSheetMode.AddItems(Enum.GetNames(typeof(ExportGoogleSheetsSheetMode)));
    }

    #endregion


    #region Properties

    public ExistingGoogleSpreadsheetDefinition ExistingGoogleSpreadsheetDefinition { get; set; }

    #endregion


    #region Public methods

    /// <summary>
    /// Handlers are detached while values are loaded so that setting the path and sheet mode does
    /// not start loading sheet names or resizing before the whole definition is shown.
    /// </summary>
    public void ShowProperties()
    {
      // Temporarily remove event handlers
      ctlFilePath.ValueChanged -= ctlFilePath_ValueOrTypeChanged;
      ctlFilePath.Changed -= ctlFilePath_ValueOrTypeChanged;
      tsSheetMode.SelectionChanged -= tsSheetMode_SelectedIndexChanged;

      // Show properties of actiond efinition
      FilePath = ExistingGoogleSpreadsheetDefinition.FilePath.Clone();
      SpreadsheetNotFoundOption = ExistingGoogleSpreadsheetDefinition.SpreadsheetNotFoundOption;
      SheetMode = ExistingGoogleSpreadsheetDefinition.SheetMode;

      ctlNew.NewSheetDefinition = ExistingGoogleSpreadsheetDefinition.NewSheetDefinition;
      ctlExisting.ExistingSheetDefinition = ExistingGoogleSpreadsheetDefinition.ExistingSheetDefinition;

      // Reattach event handlers
      ctlFilePath.ValueChanged += ctlFilePath_ValueOrTypeChanged;
      ctlFilePath.Changed += ctlFilePath_ValueOrTypeChanged;
      tsSheetMode.SelectionChanged += tsSheetMode_SelectedIndexChanged;

      // Called once after reattaching, because the sheet mode handler that would otherwise update
      // visibility was detached while the mode was set.
      SetAvailabilityOfControls();

      // Show properties in subcontrols
      ctlNew.ShowProperties();
      ctlExisting.ShowProperties();
    }

    /// <summary>
    /// Records only values that differ from the definition, each with its old and new value, for
    /// undo. Only the sub-control for the current sheet mode contributes, so edits in the hidden
    /// one are not recorded.
    /// </summary>
    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
      // Property changes of control for actiond efinition
      if (!FilePath.Equals(ExistingGoogleSpreadsheetDefinition.FilePath))
      {
        propertyChanges.AddItem(ExistingGoogleSpreadsheetDefinition, "FilePath", ExistingGoogleSpreadsheetDefinition.FilePath, FilePath);
      }

      if (SpreadsheetNotFoundOption != ExistingGoogleSpreadsheetDefinition.SpreadsheetNotFoundOption)
      {
        propertyChanges.AddItem(ExistingGoogleSpreadsheetDefinition, "SpreadsheetNotFoundOption", ExistingGoogleSpreadsheetDefinition.SpreadsheetNotFoundOption, SpreadsheetNotFoundOption);
      }

      if (SheetMode != ExistingGoogleSpreadsheetDefinition.SheetMode)
      {
        propertyChanges.AddItem(ExistingGoogleSpreadsheetDefinition, "SheetMode", ExistingGoogleSpreadsheetDefinition.SheetMode, SheetMode);
      }

      if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
      {
        ctlNew.GetPropertyChanges(propertyChanges);
      }
      else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
      {
        ctlExisting.GetPropertyChanges(propertyChanges);
      }
    }

    /// <summary>
    /// Only the sub-control for the current sheet mode writes its settings; the other keeps its
    /// previous definition values.
    /// </summary>
    public void Apply()
    {
      // Apply changes of control for actiond efinition
      ExistingGoogleSpreadsheetDefinition.FilePath = FilePath.Clone();
      ExistingGoogleSpreadsheetDefinition.SpreadsheetNotFoundOption = SpreadsheetNotFoundOption;
      ExistingGoogleSpreadsheetDefinition.SheetMode = SheetMode;

      if (SheetMode == ExportGoogleSheetsSheetMode.CreateNew)
      {
        ctlNew.Apply();
      }
      else if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
      {
        ctlExisting.Apply();
      }
    }

    #endregion


    #region Auxiliary methods

    private void SetAvailabilityOfControls()
    {
      WpfUtil.SetVisibility(SheetMode == ExportGoogleSheetsSheetMode.CreateNew, ctlNew);
      WpfUtil.SetVisibility(SheetMode == ExportGoogleSheetsSheetMode.SelectExisting, ctlExisting);

      // Resize dialog
      ActionControl?.Container?.Resize();
    }

    #endregion


    #region Event handlers

    /// <summary>
    /// Both the value and the type change of the path trigger this, since either can change which
    /// spreadsheet the sheet names come from.
    /// </summary>
    private async void ctlFilePath_ValueOrTypeChanged(object sender, EventArgs e)
    {
      // Reload sheet names when showing existing sheet
      if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
      {
        await ctlExisting.ShowSheets(forceReloadIfAlreadyLoaded: true);
      }
    }

    private async void tsSheetMode_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Update visibility of controls
      SetAvailabilityOfControls();

      // Load sheet names when showing existing sheet
      if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
      {
        // No forced reload here, unlike a path change or ShowSheets: a finished load is kept.
        await ctlExisting.ShowSheets(forceReloadIfAlreadyLoaded: false);
      }
      else
      {
        // Terminate background worker
        ctlExisting.CancelAsync();
      }
    }

    public async Task ShowSheets()
    {
      // Show sheets
      if (SheetMode == ExportGoogleSheetsSheetMode.SelectExisting)
      {
        await ctlExisting.ShowSheets(forceReloadIfAlreadyLoaded: true);
      }
    }

    /// <summary>
    /// The file browser and the sheet name lookup are always set together: both for a working
    /// connector, both cleared when it is null or creating the browser fails.
    /// </summary>
    public async Task SetDataConnector(GoogleDriveDataConnector dataConnector)
    {
      if (dataConnector != null)
      {
        try
        {
          // Try to create file browser
          _fileBrowser = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(dataConnector, null, System.Threading.CancellationToken.None);

          // Set data connector for control with existing sheet such that sheet names can be retrieved
          await ctlExisting.SetDataConnector(dataConnector);

          // Indicate data connector is ok
          ActionControl?.ClearError();
        }
        catch (Exception ex)
        {
          // Unable to create file browser
          _fileBrowser = null;

          // Set data connector for control with existing sheet such that sheet names can be retrieved
          await ctlExisting.SetDataConnector(null);

          // Indicate data connector is not ok
          ActionControl?.SetError(ex);
        }
      }
      else
      {
        // Unable to create file browser
        _fileBrowser = null;

        // Set data connector for control with existing sheet such that sheet names can be retrieved
        await ctlExisting.SetDataConnector(null);
      }

      // The picker input mode follows whether a file browser is available.
      ctlFilePath.SetInputDateMode(_fileBrowser != null);
    }

    public void CancelAsync()
    {
      ctlExisting.CancelAsync();
    }

    #endregion


    #region Properties

    public ExportGoogleSheetsActionControl ActionControl
    {
      get
      {
        return _actionControl;
      }

      // The sub-controls share the same action control so they can report errors and resize the
      // dialog.
      set
      {
        _actionControl = value;

        ctlNew.ActionControl = _actionControl;
        ctlExisting.ActionControl = _actionControl;
      }
    }

    /// <summary>
    /// Shows dialog for browsing Google Drive files
    /// </summary>
    private string? ShowFileBrowserDialog(string path)
    {
      try
      {
        if (_fileBrowser != null)
        {
          return FileBrowserDialog.ShowDialog(_fileBrowser, path, owner: Window.GetWindow(this));
        }

        // Without a file browser the picker returns null, leaving the path unchanged.
        return null;
      }
      catch (Exception ex)
      {
        // Cursor may have been changed by a background worker
        Mouse.OverrideCursor = null;

        MessageDialogs.ShowError(String.Format(Localizer.Localize("Failed to create file browser for Google Drive: {0}"), ex.Message), this);
        return null;
      }
    }

    public TypifiedText FilePath
    {
      get
      {
        return ctlFilePath.TypifiedText;
      }

      set
      {
        // The first input of the action is passed so the path can refer to its columns; it is null
        // until ActionControl is set.
        ctlFilePath.SetValueWithColumns(value, _actionControl?.Action?.FirstInput);
      }
    }

    public ExistingGoogleSpreadsheetNotFoundOption SpreadsheetNotFoundOption
    {
      get
      {
        // The selected index is cast straight to the enum; this relies on the options being filled
        // from the same enum in declaration order with none excluded.
        return (ExistingGoogleSpreadsheetNotFoundOption)rsSpreadsheetNotFoundOption.SelectedIndex;
      }

      set
      {
        rsSpreadsheetNotFoundOption.SelectedIndex = (int)value;
      }
    }

    public ExportGoogleSheetsSheetMode SheetMode
    {
      get
      {
        // The enum value is the toggle index, so ExportGoogleSheetsSheetMode must list its values
        // in the toggle order.
        return (ExportGoogleSheetsSheetMode)tsSheetMode.SelectedIndex;
      }

      set
      {
        tsSheetMode.SelectedIndex = (int)value;
      }
    }

    #endregion
  }
}
