/*
 * A modal WPF dialog edits the list of values in a ConditionIn. The list is either a constant list
 * shown in a cell-set editor, or a query list of strings. EditCondition sets the condition, column
 * details, an async dataset loader, a cancel callback and an error prefix, then shows the dialog.
 * On load, the saved ListType picks which of two separate cell sets gets the condition's values
 * and which editor is filled. OK writes the chosen editor's values, then the list type, back into
 * the condition; the caller gets the modified flag only when the dialog returns true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace ActionPanels;

/// <summary>
/// Interaction logic for ConditionListDialog.xaml
/// </summary>
internal sealed partial class ConditionListDialog : DialogBase
{
    /// <summary>
    /// Must be set before the window loads, because the Loaded handler reads its ListType and
    /// Values; a failure there goes to that handler's catch.
    /// </summary>
    private ConditionIn _condition;

    private string _columnName = String.Empty;
    private ColumnFormat _columnFormat;
    private DbColumnType _columnType;

    /// <summary>
    /// When this is null, RepopulateConstantList fills the editor with a null dataset and does not
    /// touch the OK button.
    /// </summary>
    private Func<Task<Dataset>> _getQueryDataAsync;
    /// <summary>
    /// Called when the dialog closes, and when switching to the query list while the editor is
    /// loading.
    /// </summary>
    private Action _cancelGetQueryDataDelegate;

    /// <summary>
    /// Holds the text given to SetErrorPrefix. ShowError puts it in front of each message, joined
    /// by " : ".
    /// </summary>
    private string _queryString = String.Empty;

    // Used to make sure the 2 lists are separate.
    private CellSet _constantCellData = new CellSet();

    /// <summary>
    /// Gets the condition's values only when the saved type is not a constant list; otherwise it
    /// stays the empty set created here.
    /// </summary>
    private CellSet _queryCellData = new CellSet();

    // Need this to distinguish if we really changed the data or not.
    private bool _isModified;

    public ConditionListDialog()
    {
        InitializeComponent();

        Loaded += new RoutedEventHandler(ConditionListDialog_Loaded);
    }

    public ConditionIn GetCondition()
    {
        return _condition;
    }

    public void SetCondition(ConditionIn condition)
    {
        _condition = condition;
    }

    public string ColumnName
    {
        get { return _columnName; }
        set { _columnName = value; }
    }

    public ColumnFormat GetColumnFormat()
    {
        return _columnFormat;
    }

    public void SetColumnFormat(ColumnFormat columnFormat)
    {
        _columnFormat = columnFormat;
    }

    public DbColumnType GetColumnType()
    {
        return _columnType;
    }

    public void SetColumnType(DbColumnType columnType)
    {
        _columnType = columnType;
    }

    public Func<Task<Dataset>> GetDatasetLoader()
    {
        return _getQueryDataAsync;
    }

    public void SetDatasetLoader(Func<Task<Dataset>> getQueryDataAsync)
    {
        _getQueryDataAsync = getQueryDataAsync;
    }

    public Action GetOnClose()
    {
        return _cancelGetQueryDataDelegate;
    }

    public void SetOnClose(Action cancelGetQueryDataDelegate)
    {
        _cancelGetQueryDataDelegate = cancelGetQueryDataDelegate;
    }

    public string GetErrorPrefix()
    {
        return _queryString;
    }

    public void SetErrorPrefix(string errorPrefix)
    {
        _queryString = errorPrefix;
    }

    public bool IsModified()
    {
        return _isModified;
    }

    /// <summary>
    /// Only OnValuesEdited calls this, always with true, so once the values are edited the flag
    /// stays set for the life of the dialog.
    /// </summary>
    private void UpdateModifiedStatus(bool isModifed)
    {
        _isModified = isModifed;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // To get the min-size we need
        SizeToContent = SizeToContent.Manual;
        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Cancels the database operation.
        try
        {
            // Invokes the caller's cancel callback before disposing the editor; any exception is
            // swallowed so the window can still close.
            GetOnClose()?.Invoke();
            cellSetEditor.Dispose();
        }
        catch (Exception)
        {
        }
    }

    private void ConditionListDialog_Loaded(object sender, EventArgs e)
    {
        try
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Fix DPI issues.
            cellSetEditor.FixupForDpi();

            columnNameText.Text = ColumnName;

            // When loading the list, default to the saved list type.
            SelectedListType = GetCondition().ListType;

            // Only one of the two cell sets receives the saved values, so switching to the other
            // list type starts from an empty list.
            if (SelectedListType == ConditionListType.ConstantListSpecified)
            {
                _constantCellData = GetCondition().Values;
            }
            else
            {
                _queryCellData = GetCondition().Values;
            }

            if (SelectedListType == ConditionListType.ConstantListSpecified)
            {
                RepopulateConstantList();
            }
            else
            {
                // The query editor is filled from strings converted out of the cell set; it is not
                // driven by the dataset loader.
                stringListEditor.ClearAndItemsWithQueryResults(StringCollection.FromCellSet(_queryCellData));
            }

            UpdateControlVisibility();
        }
        catch (Exception ex)
        {
            ShowError(ex, null);
        }
    }

    private void UpdateControlVisibility()
    {
        WpfUtil.SetVisibility(SelectedListType == ConditionListType.ConstantListSpecified, manualValuesGrid);
        WpfUtil.SetVisibility(SelectedListType == ConditionListType.QueryListSpecified, columnListPanel, browseButton);
        // The browse button needs at least two items: with one item it is disabled, with two it is
        // enabled.
        browseButton.IsEnabled = (stringListEditor.GetItems().Count > 1);
    }

    private void ListType_SelectionChanged(object sender, ValueEventArgs e)
    {
        UpdateControlVisibility();

        if (SelectedListType == ConditionListType.ConstantListSpecified)
        {
            // Reloads only when no load is running and the last one did not fail, so switching
            // back neither restarts a running load nor replaces a shown error.
            if (!cellSetEditor.IsDataTaskInProgress() && !cellSetEditor.DidDataLoadError())
            {
                RepopulateConstantList();
            }
        }
        else
        {
            if (cellSetEditor.IsDataTaskInProgress())
            {
                // Leaving constant mode while the editor is still loading cancels that load
                // through the same callback used on close.
                GetOnClose()?.Invoke();
            }

            // Query mode does not wait for data, so this re-enables OK after
            // RepopulateConstantList or ShowError disabled it.
            okButton.IsEnabled = true;
        }
    }

    private ConditionListType SelectedListType
    {
        get
        {
            // Casts the selected index directly, so the selector's item order must match the
            // ConditionListType values.
            return (ConditionListType)listTypeSelector.SelectedIndex;
        }
        set
        {
            listTypeSelector.SelectedIndex = (int)value;
        }
    }

    // Show the column data for the constant list.
    private void RepopulateConstantList()
    {
        if (GetDatasetLoader() == null)
        {
            cellSetEditor.Populate(_constantCellData, (Dataset)null, ColumnName, GetColumnFormat());
            return;
        }

        try
        {
            // OK stays disabled until OnEditorDataLoaded re-enables it; if the load fails,
            // ShowError keeps it off.
            okButton.IsEnabled = false;

            WpfUtil.SetVisibility(false, errorBox);
            WpfUtil.SetVisibility(true, cellSetEditor);

            cellSetEditor.Populate(_constantCellData, GetDatasetLoader(), ColumnName, GetColumnFormat());
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }
    }

    private void ShowError(string errorMessage)
    {
        // Prefix the error message.
        if (!String.IsNullOrEmpty(GetErrorPrefix()))
        {
            // Example: prefix "Query" and message "timeout" produce "Query : timeout".
            errorMessage = GetErrorPrefix() + " : " + errorMessage;
        }

        errorBox.ErrorText = errorMessage;
        WpfUtil.SetVisibility(true, errorBox);
        WpfUtil.SetVisibility(false, cellSetEditor);

        okButton.IsEnabled = false;
    }

    protected void OnValuesEdited(object sender, EventArgs e)
    {
        UpdateModifiedStatus(true);
    }

    private void OnEditorDataLoaded(object sender, EventArgs e)
    {
        okButton.IsEnabled = true;
    }

    private void ShowPreviewTaskError(object sender, ValueEventArgs e)
    {
        ShowError(e.Value);
    }

    private void StringList_CollectionChanged(object sender, EventArgs e)
    {
        UpdateControlVisibility();
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        // Shows the current items in a selection dialog; the dialog's result is not used.
        SelectionDialog<string>.Show(stringListEditor.GetItems(), string.Empty, ResourceStrings.Get(-1450325405), ResourceStrings.Get(-1450325359), null, null, null);
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            CommitCondition();
        }
        catch (Exception ex)
        {
            ShowError(ex, null);
        }
    }

    private void CommitCondition()
    {
        // ListType is written only after the query items pass validation.
        if (SelectedListType == ConditionListType.ConstantListSpecified)
        {
            GetCondition().Values = cellSetEditor.GetCurrentCellSet();
        }
        else
        {
            // Makes sure there is no leading and trailing whitespace and a non-empty item.
            if (!stringListEditor.ValidateItems(ResourceStrings.Get(-1450345872), ResourceStrings.Get(-1450325412)))
            {
                // On failed validation, DialogResult is not set, so the dialog stays open and the
                // condition is unchanged.
                return;
            }

            // The flag passed to ToCellSet is true only for Int columns.
            GetCondition().Values = stringListEditor.GetItems().ToCellSet(GetColumnType() == DbColumnType.Int);
        }

        // Update the list type.
        GetCondition().ListType = SelectedListType;

        DialogResult = true;
    }

    public static bool EditCondition(ConditionIn condition, string columnName, ColumnFormat columnFormat, DbColumnType columnType, Func<Task<Dataset>> getQueryDataAsync, Action onClose, string errorPrefix, Window owner, ref bool isModified)
    {
        ConditionListDialog dialog = new ConditionListDialog();
        dialog.SetCondition(condition);
        dialog.ColumnName = columnName;
        dialog.SetColumnFormat(columnFormat);
        dialog.SetColumnType(columnType);
        dialog.SetDatasetLoader(getQueryDataAsync);
        dialog.SetOnClose(onClose);
        dialog.SetErrorPrefix(errorPrefix);
        dialog.Owner = owner;

        bool result = dialog.ShowDialog().Value;
        if (result)
        {
            // On cancel, the caller's isModified keeps its incoming value.
            isModified = dialog.IsModified();
        }

        return result;
    }
}
