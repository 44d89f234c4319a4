/*
 * Edits an action that imports Parquet files. ShowPropertiesOverride copies the action's values
 * into the controls, GetPropertyChangesOverride reports what differs, and Apply writes the
 * controls back to the action. The row limit, column choices and advanced options apply only in
 * Columns mode. When specific columns are chosen, ShowColumns reads the column list from the
 * selected file asynchronously. Each new load cancels the previous one through _ctsColumns, so
 * only the latest load updates the widgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.AdvancedOptions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Parquet;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
  /// <summary>
  /// Interaction logic for ImportApacheParquetActionControl.xaml
  /// </summary>
  internal partial class ImportApacheParquetActionControl : ActionEditorBase
  {
    /// <summary>
    /// Advanced options editor that lives as long as the panel. It is shown in a dialog by
    /// btnOptions_Click and synced alongside the panel's own properties.
    /// </summary>
    private readonly ImportApacheParquetOptionsControl _ctlOptions = new ImportApacheParquetOptionsControl();
    /// <summary>
    /// Token source of the most recent column load. It is replaced on each load and cancelled by
    /// the next load or by Dispose.
    /// </summary>
    private CancellationTokenSource _ctsColumns;

    #region Constructor

    public ImportApacheParquetActionControl()
    {
      InitializeComponent();
      // Each column item's icon and tooltip come from its tag, which ShowColumns sets to a
      // ParquetColumnInfo.
      ctlColumns.ExternalGetItemImageCallback = GetItemImage;
      ctlColumns.ExternalGetItemImageToolTipCallback = GetItemImageToolTip;
    }

    #endregion

    #region Public and overridden methods

    public ImportApacheParquetAction CastedAction => (ImportApacheParquetAction)Action;

    /// <summary>
    /// The change flags below must be computed before the controls are overwritten, because the
    /// private properties read the controls and would afterwards return the action's own values.
    /// </summary>
    public override async void ShowPropertiesOverride()
    {
      _ctlOptions.Action = Action;
      _ctlOptions.ShowProperties();

      // Get old state before overwritting it
      var isInputFileDefChanged = InputFileDefinition == null || InputFileDefinition.IsEmpty ||
                                  !InputFileDefinition.Equals(CastedAction.InputFileDefinition);
      // Compares the names as sets, so the same columns in a different order do not count as a
      // change.
      var isColumnsChanged = LoadAllColumns != CastedAction.LoadAllColumns || !CollectionUtil.AreSetsEqual(CastedAction.ColumnNames, ColumnNames);

      // Hands the control a clone rather than the action's own instance, so edits in the panel
      // stay separate until Apply.
      InputFileDefinition = CastedAction.InputFileDefinition.Clone();

      Mode = CastedAction.Mode;
      UseTopRows = CastedAction.UseTopRows;
      TopRows = CastedAction.TopRows.Clone();
      LoadAllColumns = CastedAction.LoadAllColumns;

      SetAvailabilityOfControls();
      // Columns are reloaded only in Columns mode, and only when the file or column selection
      // differs from what the panel showed before. On first show, InputFileDefinition is null or
      // empty, so a reload happens if Mode is Columns.
      if (Mode == ImportApacheParquetMode.Columns && (isInputFileDefChanged || isColumnsChanged))
      {
        await ShowColumns();
      }
    }

    public override void SetInitialFocus()
    {
      ctlInputFile.Focus();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
      // Each entry records the property name, the action's current value and the panel's value.
      if (!InputFileDefinition.Equals(CastedAction.InputFileDefinition))
      {
        propertyChanges.AddItem(nameof(CastedAction.InputFileDefinition), CastedAction.InputFileDefinition, InputFileDefinition);
      }

      if (Mode != CastedAction.Mode)
      {
        propertyChanges.AddItem(nameof(CastedAction.Mode), CastedAction.Mode, Mode);
      }

      // All properties below only apply to Columns mode.
      if (Mode == ImportApacheParquetMode.Columns)
      {
        if (UseTopRows != CastedAction.UseTopRows)
        {
          propertyChanges.AddItem(nameof(CastedAction.UseTopRows), CastedAction.UseTopRows, UseTopRows);
        }

        // TopRows is compared only while the limit is enabled, so editing the number with the
        // checkbox cleared records no change.
        if (UseTopRows && !TopRows.Equals(CastedAction.TopRows))
        {
          propertyChanges.AddItem(nameof(CastedAction.TopRows), CastedAction.TopRows, TopRows);
        }

        if (LoadAllColumns != CastedAction.LoadAllColumns)
        {
          propertyChanges.AddItem(nameof(CastedAction.LoadAllColumns), CastedAction.LoadAllColumns, LoadAllColumns);
        }

        // A column widget that was never filled records no column change.
        if (ctlColumns.AreItemsInitialized && !CollectionUtil.AreSetsEqual(CastedAction.ColumnNames, ColumnNames))
        {
          propertyChanges.AddItem(nameof(CastedAction.ColumnNames), CastedAction.ColumnNames, ColumnNames);
        }
        
        // Advanced option changes are reported only in Columns mode, matching Apply.
        _ctlOptions.GetPropertyChanges(propertyChanges);
      }
    }

    public override void Apply()
    {
      CastedAction.InputFileDefinition = InputFileDefinition;

      CastedAction.Mode = Mode;

      // Outside Columns mode, the row limit, column choices and advanced options on the action are
      // left as they were.
      if (Mode == ImportApacheParquetMode.Columns)
      {
        CastedAction.UseTopRows = UseTopRows;
        // With the limit disabled, the action keeps its previous TopRows value.
        if (UseTopRows)
        {
          CastedAction.TopRows = TopRows;
        }

        CastedAction.LoadAllColumns = LoadAllColumns;
        CastedAction.ColumnNames = ColumnNames;
        
        _ctlOptions.Apply();
      }
    }

    /// <summary>
    /// Cancels any pending column load and removes the progress indicator when the panel is torn
    /// down.
    /// </summary>
    public override void Dispose()
    {
      _ctsColumns?.Cancel();
      ctlColumns.CancelProgressIndicator();
    }

    private ImageSource GetItemImage(object tag)
    {
      // Only items filled by InitializeWithTagsAndStrings carry a ParquetColumnInfo tag.
      return Global.GetDbColumnTypeImage(((ParquetColumnInfo)tag).DbColumnType);
    }

    private string GetItemImageToolTip(object tag)
    {
      ParquetColumnInfo columnInfo = (ParquetColumnInfo)tag;
      // A column with logical type STRING and physical type BYTE_ARRAY shows "STRING
      // (BYTE_ARRAY)".
      return columnInfo.LogicalTypeName + " (" + columnInfo.PhysicalTypeName + ")";
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Has three outcomes. If all columns are loaded, the list is hidden. If no file is set, the
    /// list shows the action's saved names in limited mode. Otherwise the columns are read from the
    /// file. Every call first stops the previous load.
    /// </summary>
    private async Task ShowColumns()
    {
      // When user deselects the "Load all columns" checkbox, the selected columns in the columns widget 
      // are reset to be all the previous selected columns (even if they no longer exists in the file)
      // This is done by CheckBoxList.InitializeWithCheckboxes() when the widget is initialized.

      ctlColumns.HideProgressIndicator(); // Stop any current data load, if running
      _ctsColumns?.Cancel();

      if (LoadAllColumns)
      {
        ctlColumns.Clear();
        WpfUtil.SetVisibility(false, lblNoColumns, ctlColumns);
        Container.Resize();
        return;
      }

      if (InputFileDefinition.IsEmpty)
      {
        ctlColumns.LimitedMode = true;
        // Passing null items with the action's names keeps the saved selection visible even though
        // there is no file to list.
        ctlColumns.Initialize(null, CastedAction.ColumnNames, false);
        lblNoColumns.Text = Localize("Select a Parquet file first");
        if (!CollectionUtil.IsListNullOrEmpty(CastedAction.ColumnNames))
        {
          lblNoColumns.Text += Localize("\r\nNote that the columns below are loaded from the action definition file , but most probably don't exist in the current file currently selected.");
        }

        WpfUtil.SetVisibility( true, lblNoColumns, ctlColumns);
        Container.Resize();
        return;
      }

      WpfUtil.SetVisibility( false, lblNoColumns, ctlColumns);
      Container.Resize();
      // The local cts is what the catch and finally check after the await. The field may by then
      // hold a newer load's source.
      var cts = new CancellationTokenSource();
      _ctsColumns = cts;
      ctlColumns.ShowProgressIndicator(Localize("Loading columns..."));
      try
      {
        // Only the first file from the input control is read, as the error text below explains.
        var importDriver =
          new ParquetImportDriver(ctlInputFile.GetFirstFile2(),
                               ParquetImportOptions.Default);
        List<ParquetColumnInfo> columns = await importDriver.GetColumnInfoAsync(cts.Token);
        if (CollectionUtil.IsListNullOrEmpty(columns))
        {
          lblNoColumns.Text = Localize("No columns could be found in file");
          WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);

          ctlColumns.LimitedMode = true;
          ctlColumns.Initialize(null, CastedAction.ColumnNames, false);
        }
        else
        {
          WpfUtil.SetVisibility(false, lblNoColumns);
          WpfUtil.SetVisibility(true, ctlColumns);
          ctlColumns.LimitedMode = false;
          // Each column's name becomes the display text, and its ParquetColumnInfo becomes the tag
          // used by the image callbacks.
          var namesAndTags = new List<Tuple<string, object>>(columns.Select(b => new Tuple<string, object>(b.Name, b)));
          ctlColumns.LimitedMode = false;
          // The action's saved column names are pre-selected among the file's columns.
          ctlColumns.InitializeWithTagsAndStrings(namesAndTags, CastedAction.ColumnNames, false, true);
        }
      }
      catch (OperationCanceledException) when (cts.IsCancellationRequested)
      {
        // A newer load or the panel's disposal owns the controls now.
        return;
      }
      catch (Exception ex)
      {
        ctlColumns.LimitedMode = true;
        ctlColumns.Initialize(null, CastedAction.ColumnNames, false);
        lblNoColumns.Text = string.Format(Localize("An error occurred loading the columns contained in the file.\r\nFor highest possible performance, the column information is loaded only from the first file part.\r\n\r\nIf the file consists of multiple files with different columns the initial file may not behave as expected.\r\nEven worse: If the column types are not compatible between the different file parts, the driver can fail.\r\nYou might go ahead using the driver as if you knew the file parts look the same.\r\n\r\nThis is the reported error:\r\n{0}"),
          StringUtil.AppendIfNotEndsWith(ex.Message, "\r\n"));
        if (!CollectionUtil.IsListNullOrEmpty(CastedAction.ColumnNames))
        {
          lblNoColumns.Text += Localize("\r\nNote that the columns below are loaded from the action definition file , but most probably don't exist in the current file currently selected.");
        }
         
        WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);
      }
      finally
      {
        // Runs on success, on an empty result and on an exception, so the progress indicator never
        // stays up. A cancelled load leaves it to the newer load or to disposal.
        if (!cts.IsCancellationRequested)
        {
          ctlColumns.HideProgressIndicator();
        }
      }

      // Reached after success, an empty result or an error, but not after a cancellation, which
      // returns early.
      Container.Resize();
    }

    #endregion

    #region Properties

    /// <summary>
    /// These properties read and write the controls directly, so their values are whatever the
    /// controls show at that moment.
    /// </summary>
    private InputFileDefinition InputFileDefinition
    {
      get => ctlInputFile.GetDefinition();
      set => ctlInputFile.SetDefinition(value);
    }

    private ImportApacheParquetMode Mode
    {
      get => cboMode.SelectedEnumValue<ImportApacheParquetMode>();
      set => cboMode.Initialize(value);
    }

    private bool UseTopRows
    {
      get => chkUseTopRows.IsChecked.GetValueOrDefault();
      set => chkUseTopRows.IsChecked = value;
    }

    private TypifiedNumber TopRows
    {
      get => numTopRows.TypifiedNumber;

      set => numTopRows.BindTo(value, GetFirstInput());
    }

    private bool LoadAllColumns
    {
      // The checkbox is inverted. Checked means load only the selected columns. An indeterminate
      // (null) state compares unequal to false, so it also yields false here.
      get => chkLoadSelectedColumns.IsChecked == false;
      set => chkLoadSelectedColumns.IsChecked = !value;
    }

    /// <summary>
    /// Builds a new collection from the widget's current selection on every read.
    /// </summary>
    private StringCollection ColumnNames => new StringCollection(ctlColumns.SelectedItems);

    #endregion

    #region Events

    private async void ctlInputFile_PropertyChanged(object sender, EventArgs e)
    {
      // Returns early while isRefreshing is set, so updates to the input control during a refresh
      // do not start a column load.
      if (isRefreshing)
      {
        return;
      }

      await ShowColumns();
    }

    private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
    {
      Container.Resize();
    }

    private void chkUseTopRows_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
      if (isRefreshing)
      {
        return;
      }

      SetAvailabilityOfControls();
    }

    private void btnOptions_Click(object sender, RoutedEventArgs e)
    {
      // A confirmed dialog raises PropertyChanged so the host picks up the option edits.
      if (AdvancedOptionsDialog.ShowDialog(_ctlOptions, String.Empty, Window.GetWindow(this)))
      {
        RaisePropertyChanged(EventArgs.Empty);
      }
    }

    private void cboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (isRefreshing)
      {
        return;
      }

      SetAvailabilityOfControls();
    }

    /// <summary>
    /// Toggling between all and selected columns hides the list or reloads it.
    /// </summary>
    private async void chkLoadSelectedColumns_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
      if (isRefreshing)
      {
        return;
      }

      await ShowColumns();
    }

    private void SetAvailabilityOfControls()
    {
      // The columns section only applies to Columns mode. It is hidden in other modes, matching
      // what Apply writes.
      WpfUtil.SetVisibility(Mode == ImportApacheParquetMode.Columns, gridColumnsMode);
      // The row count editor and its label are enabled only while the limit checkbox is checked.
      WpfUtil.EnableControls(UseTopRows, numTopRows, tbTopRows);

      Container.Resize();
    }

    #endregion

  }
}
