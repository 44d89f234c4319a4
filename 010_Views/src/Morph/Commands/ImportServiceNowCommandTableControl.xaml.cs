/*
 * Edits the settings of an ImportServiceNowCommandTable: ShowProperties copies the command's
 * values into the controls, GetPropertyChanges records what differs, and Apply writes the values
 * back. Connect builds a ServiceNowDriver from the connector factory, then RefreshFieldsList asks
 * it to describe the chosen table and fills both the field picker and the filter control's
 * available fields. The chosen field names live in _selectedFieldNames, which the picker's
 * selection and paste handlers replace and InitializeFields pushes back into the picker. A
 * progress flag and a cancellation token source keep overlapping describe requests apart, and
 * SetAvailabilityOfControls recomputes visibility and enabled state after each change.
 */
namespace Morph.Commands;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ServiceNow;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Interaction logic for <seealso cref="ImportServiceNowCommandTableControl" />.
/// </summary>
internal partial class ImportServiceNowCommandTableControl : ServiceNowImportControlBase
{
    /// <summary>
    /// Each entry pairs a display name (Item1) with the field name boxed as the tag (Item2); the
    /// list is empty until a describe succeeds.
    /// </summary>
    private List<Tuple<string, object>> _fieldsList = new();
    /// <summary>
    /// Kept apart from the picker so the selection survives a rebuild of the field list; names not
    /// found in _fieldsList are kept too.
    /// </summary>
    private List<string> _selectedFieldNames = new();

    private ServiceNowDriver? _driver;
    private ServiceNowDataConnector? _dataConnector;
    private ServiceNowTableDescriptor? _tableDescriptor;

    /// <summary>
    /// Set while InitializeFields repopulates the picker, so the SelectionChanged handler ignores
    /// that change instead of overwriting _selectedFieldNames.
    /// </summary>
    private bool _isInitializingFields;
    private bool _isGettingFieldsInProgress;
    /// <summary>
    /// Belongs to the latest RefreshFieldsList call; replacing it lets a newer call cancel an older
    /// one and tells the older call's finally block it no longer owns the progress bar.
    /// </summary>
    private CancellationTokenSource? _ctsGetFieldsNames;

    #region Constructor

    public ImportServiceNowCommandTableControl(ImportServiceNowCommandTable command)
        : base(command)
    {
        InitializeComponent();

        ctlFieldNames.SelectionChanged += this.ctlFieldNames_SelectionChanged;
        ctlFieldNames.SelectionPasted += this.ctlFieldNames_SelectionPasted;

        // Cancels a pending describe request when the control is unloaded, so its result is not
        // applied afterwards.
        Unloaded += (_, _) => { _ctsGetFieldsNames?.Cancel(); };
    }
    #endregion

    #region Public methods

    public ImportServiceNowCommandTable CastedCommand => (ImportServiceNowCommandTable)GetImportCommand();

    public override void ShowProperties()
    {
        // Values are cloned so edits in the controls leave the command untouched until Apply, and
        // GetPropertyChanges can compare against the originals.
        TableName = CastedCommand.TableName.Clone();
        ServiceNowFilters = CastedCommand.ServiceNowFilters.Clone();
        ImportSelectedFields = CastedCommand.ImportSelectedFields;
        ImportOnlyTopRows = CastedCommand.ImportOnlyTopRows;
        TopRowsCount = CastedCommand.TopRowsCount.Clone();
        IncludeRowIdsColumn = CastedCommand.IncludeRowIdsColumn;
        _selectedFieldNames = CastedCommand.FieldsCollection.ToList();

        InitializeFields();

        ServiceNowFilterCollectionControl.FirstInput = InputDataset;
        ServiceNowFilterCollectionControl.ShowProperties();

        // Connect is async void and returns at its first await, so SetAvailabilityOfControls below
        // runs before the field list has loaded.
        Connect();
        SetAvailabilityOfControls();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!TableName.Equals(CastedCommand.TableName))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.TableName), CastedCommand.TableName, TableName);
        if (!ServiceNowFilters.SequenceEqual(CastedCommand.ServiceNowFilters, new ServiceNowFilterComparer()))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ServiceNowFilters), CastedCommand.ServiceNowFilters,
                ServiceNowFilters);
        // Field names are compared as sets, so the same names in another order record no change.
        if (!CollectionUtil.AreSetsEqual(CastedCommand.FieldsCollection, _selectedFieldNames))
            propertyChanges.AddItem(nameof(CastedCommand.FieldsCollection), CastedCommand.FieldsCollection,
                new StringCollection(_selectedFieldNames));
        if (ImportSelectedFields != CastedCommand.ImportSelectedFields)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ImportSelectedFields),
                CastedCommand.ImportSelectedFields, ImportSelectedFields);
        if (ImportOnlyTopRows != CastedCommand.ImportOnlyTopRows)
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ImportOnlyTopRows),
                CastedCommand.ImportOnlyTopRows, ImportOnlyTopRows);
        if (!TopRowsCount.Equals(CastedCommand.TopRowsCount))
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.TopRowsCount), CastedCommand.TopRowsCount,
                TopRowsCount);
        if (IncludeRowIdsColumn != CastedCommand.IncludeRowIdsColumn)
            propertyChanges.AddItem(nameof(CastedCommand.IncludeRowIdsColumn), CastedCommand.IncludeRowIdsColumn,
                IncludeRowIdsColumn);

        ServiceNowFilterCollectionControl.GetPropertyChanges(propertyChanges);
    }

    public override void Apply()
    {
        CastedCommand.TableName = TableName;
        // The filter control commits its own edits first, so the Items read on the next line are
        // current.
        ServiceNowFilterCollectionControl.Apply();
        CastedCommand.ServiceNowFilters = ServiceNowFilters;
        CastedCommand.FieldsCollection = new StringCollection(_selectedFieldNames);
        CastedCommand.ImportSelectedFields = ImportSelectedFields;
        CastedCommand.ImportOnlyTopRows = ImportOnlyTopRows;
        CastedCommand.TopRowsCount = TopRowsCount;
        CastedCommand.IncludeRowIdsColumn = IncludeRowIdsColumn;
    }

    public override void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(_isGettingFieldsInProgress, pbProgress);
        // Tabs are disabled while fields load and whenever no table name is set; the warning shows
        // only in the latter case once loading is done.
        WpfUtil.EnableControls(!_isGettingFieldsInProgress && TableName.HasValue, tabControl);
        WpfUtil.SetVisibility(!_isGettingFieldsInProgress && !TableName.HasValue, tbWarning);

        WpfUtil.SetVisibility(ImportSelectedFields, ctlFieldNames);
        WpfUtil.EnableControls(ImportOnlyTopRows, numTopRowsCount);

        // Without a table name the tab control is hidden, not merely disabled.
        WpfUtil.SetVisibility(TableName.HasValue, tabControl);
        GetActionContainer().Resize();
    }

    /// <summary>
    /// Cancels only the table picker's load; the describe request is cancelled on Unloaded.
    /// </summary>
    public void CancelAsyncOperations() { ctlTableName.CancelLoad(); }
    #endregion

    #region Overrides

    public override async void Connect()
    {
        // The previous driver is disposed before a new one is built, so reconnecting does not keep
        // the old one open.
        _driver?.Dispose();
        _driver = null;
        try
        {
            _dataConnector = GetConnectorFactory().Invoke();
            if (_dataConnector != null)
            {
                _driver = new ServiceNowDriver(_dataConnector);
            }

            ctlTableName.SetServiceNowDriver(_driver);
        }
        catch (Exception)
        {
            // If building the driver throws, the table picker gets no driver and the refresh below
            // stops at its null check.
            _driver = null;
            ctlTableName.SetServiceNowDriver(null);
        }

        // Runs even when no connector was produced, which clears the field list.
        await RefreshFieldsList();
    }

    public override void Dispose()
    {
        CancelAsyncOperations();
        _driver?.Dispose();
        base.Dispose();
    }
    #endregion

    #region Properties

    private TypifiedText TableName
    {
        get => ctlTableName.TypifiedText;
        set => ctlTableName.SetValueWithColumns(value, InputDataset!);
    }

    private ServiceNowFilterCollection ServiceNowFilters
    {
        get => ServiceNowFilterCollectionControl.Items;
        set
        {
            ServiceNowFilterCollectionControl.Items = null;
            ServiceNowFilterCollectionControl.Items = value;
        }
    }

    private bool ImportSelectedFields
    {
        // Index 1 of the selector means import only the selected fields; index 0 means import all.
        get => rsImportColumnsOption.SelectedIndex == 1;
        set => rsImportColumnsOption.SelectedIndex = value ? 1 : 0;
    }

    private bool ImportOnlyTopRows
    {
        // Relies on the check box never being indeterminate; a null IsChecked would throw here.
        get => chkImportOnlyTopRows.IsChecked!.Value;
        set => chkImportOnlyTopRows.IsChecked = value;
    }

    private TypifiedNumber TopRowsCount
    {
        get => numTopRowsCount.TypifiedNumber;
        set => numTopRowsCount.BindTo(value, InputDataset!);
    }

    private bool IncludeRowIdsColumn
    {
        get => chkIncludeRowIdsColumn.IsChecked!.Value;
        set => chkIncludeRowIdsColumn.IsChecked = value;
    }
    #endregion

    #region Event handlers

    private async void CtlTableName_OnValueChanged(object sender, EventArgs e)
    {
        await RefreshFieldsList();
    }

    private void ShowGetFieldsProgressBar()
    {
        _isGettingFieldsInProgress = true;
        SetAvailabilityOfControls();
    }

    private void HideGetFieldsProgressBar()
    {
        _isGettingFieldsInProgress = false;
        SetAvailabilityOfControls();
    }

    private void InitializeFields()
    {
        // Matches each selected name to a picker entry by case-insensitive field name; an
        // unmatched name, e.g. "u_custom" while the list is empty, becomes an entry whose display
        // text and tag are both the name, so it stays selected.
        var dataForFieldChoice = _selectedFieldNames.Select(name =>
            _fieldsList.FirstOrDefault(b => string.Equals((string)b.Item2, name, StringComparison.OrdinalIgnoreCase)) ??
            Tuple.Create(name, (object)name)).ToList();

        _isInitializingFields = true;
        try
        {
            ctlFieldNames.InitializeWithTags(_fieldsList, dataForFieldChoice, true);
        }
        finally
        {
            _isInitializingFields = false;
        }
    }

    private void ctlFieldNames_SelectionChanged(object sender, EventArgs e)
    {
        if (_isInitializingFields)
            return;
        var newSelectionTags = ctlFieldNames.SelectedTags;
        // If any tag is not a string the change is ignored and the previous selection is kept.
        if (newSelectionTags.Any(b => b is not string))
        {
            return;
        }

        _selectedFieldNames = newSelectionTags.Cast<string>().ToList();
    }

    /// <summary>
    /// Each pasted text is resolved in order: an exact case-sensitive match on a display name gives
    /// that field's name, otherwise the table descriptor tries to resolve it, and an unresolved
    /// text is kept as typed. An ambiguous text aborts the whole paste, shows an error and restores
    /// the picker from the unchanged selection.
    /// </summary>
    private void ctlFieldNames_SelectionPasted(object sender, ObjectEventArgs<List<string>> e)
    {
        var pasted = new List<string>();
        foreach (var text in e.Object)
        {
            var direct = _fieldsList.FirstOrDefault(b => string.Equals(b.Item1, text, StringComparison.Ordinal));
            if (direct != null)
            {
                pasted.Add((string)direct.Item2);
                continue;
            }

            if (_tableDescriptor != null)
            {
                if (_tableDescriptor.TryResolveField(text, true, out var fieldDescriptor, out var ambiguous))
                {
                    pasted.Add(fieldDescriptor.Name);
                }
                else if (ambiguous)
                {
                    MessageDialogs.ShowError("The pasted field value " + text +
                                             " is ambiguous and was not changed.", this);
                    InitializeFields();
                    return;
                }
                else
                {
                    pasted.Add(text);
                }
            }
            else
            {
                pasted.Add(text);
            }
        }

        // Duplicates are dropped ignoring case, so pasting "Number" and "number" yields a single
        // entry.
        _selectedFieldNames = pasted.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        InitializeFields();
    }

    private async Task RefreshFieldsList()
    {
        // The local cts and driver copies let this call later check whether it is still the
        // current one after awaiting.
        _ctsGetFieldsNames?.Cancel();
        var cts = new CancellationTokenSource();
        _ctsGetFieldsNames = cts;
        var driver = _driver;

        // Clears the previous table's fields before the request, so the picker and filters show no
        // stale fields while loading.
        _tableDescriptor = null;
        _fieldsList = new List<Tuple<string, object>>();
        ServiceNowFilterCollectionControl.AvailableFields = new Dictionary<string, string>();
        InitializeFields();

        // With no table name or driver there is nothing to describe, so the lists stay empty and
        // the progress bar is hidden.
        if (!TableName.HasValue || driver == null)
        {
            HideGetFieldsProgressBar();
            return;
        }

        ShowGetFieldsProgressBar();
        try
        {
            // The table name may refer to module parameters or the input dataset, so it is
            // resolved to text first.
            var table = TableName.GetTextValue(CastedCommand.Action!.Module.Parameters, InputDataset!, false);
            var tableDescriptor = await driver.DescribeTable(table, cts.Token);
            // The result is dropped if a newer refresh cancelled this one or Connect replaced the
            // driver in the meantime.
            if (cts.IsCancellationRequested || !ReferenceEquals(driver, _driver))
                return;

            _tableDescriptor = tableDescriptor;
            var dict = tableDescriptor.GetFieldDisplayNames(false);

            // Each Key becomes the tag compared with selected names, and each Value becomes the
            // display text matched against pasted text.
            _fieldsList = dict.Select(b => Tuple.Create(b.Value, (object)b.Key)).ToList();
            ServiceNowFilterCollectionControl.AvailableFields = tableDescriptor.GetFieldDisplayNames(false);
            // Runs again so selected names now pick up their described entries instead of
            // bare-name ones.
            InitializeFields();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
        finally
        {
            // Only the call that still owns the token source hides the progress bar; a superseded
            // call finishing late leaves it shown for the newer one.
            if (ReferenceEquals(cts, _ctsGetFieldsNames))
                HideGetFieldsProgressBar();
        }
    }

    /// <summary>
    /// Switching between all and selected fields shows or hides the field picker.
    /// </summary>
    private void rsImportColumnsOption_SelectionChanged(object sender, StringEventArgs e) { SetAvailabilityOfControls(); }

    #endregion

    #region Events and delegates

    public event EventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(EventArgs e) { PropertyChanged?.Invoke(this, e); }

    /// <summary>
    /// Forwards filter edits as this control's PropertyChanged, so listeners see them.
    /// </summary>
    private void ServiceNowFilterCollectionControl_OnPropertyChanged(object sender, EventArgs e) { OnPropertyChanged(e); }

    /// <summary>
    /// Enables the top-rows count only while the box is checked.
    /// </summary>
    private void ChkImportOnlyTopRows_OnCheckedUnchecked(object sender, RoutedEventArgs e) { SetAvailabilityOfControls(); }
    #endregion
}
