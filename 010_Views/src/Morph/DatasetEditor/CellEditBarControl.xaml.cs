/*
 * Edits one dataset cell at a time. SetCell loads a cell and its column into a type box, a text
 * box, a true/false selector and a date picker. Enter, loss of focus, or a change of type, boolean
 * or date calls Apply. Apply builds a new Cell from the chosen type and the text and raises
 * ModifyCellRequest for the owner to store. The _isShowingProperties flag is held while code fills
 * the controls, so the change handlers that check it don't write those values back. Expansion is
 * only requested through events; the owner sets IsExpanded, and wrapping applies only to text
 * cells.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;
using static Morph.Wpf.Common.Utils.WpfUtil;

namespace Morph.DatasetEditor;

/// <summary>
/// Interaction logic for CellEditBarControl.xaml
/// </summary>
internal partial class CellEditBarControl : UserControl
{
    /// <summary>
    /// The cell last loaded or applied; null means no cell is selected, and
    /// SetAvailabilityOfControls then hides the value editors.
    /// </summary>
    private Cell? _cell = null;
    private MetaColumn? _metaColumn = null;

    /// <summary>
    /// True while code writes into the controls; the type, boolean and date handlers check it so
    /// programmatic changes don't call Apply and raise ModifyCellRequest.
    /// </summary>
    private bool _isShowingProperties = false;
    private bool _isExpanded = false;

    public CellEditBarControl()
    {
        InitializeComponent();

        // Starts with no cell, so the type box is cleared and the value editors are hidden.
        SetCell(null, null);
        SetAvailabilityOfControls();
    }

    public Views.DatasetView? DatasetEditorGrid { get; set; }

    public void SetCell(Cell? cell, MetaColumn? metaColumn)
    {
        // Set before CellType, Value and BooleanValue change below, because those setters fire
        // control events that would otherwise apply the defaults to the cell.
        _isShowingProperties = true;

        _cell = cell;
        _metaColumn = metaColumn;

        // Defaults
        CellType = null;
        // These defaults stay when the cell is null or its type has no matching case: empty text,
        // and true (selector index 0).
        Value = string.Empty;
        BooleanValue = true;

        if (_cell is not null)
        {
            CellType = CellValueView.GetCellType(_cell);

            switch (CellType)
            {
                case DatasetCellType.Text:
                    Value = (_cell as Cell.Text)!.Item;
                    break;
                case DatasetCellType.Error:
                    Value = (_cell as Cell.Error)!.Item;
                    break;
                case DatasetCellType.Number:
                    // A number shows as its decimal text; ShowAsDate also fills the date picker
                    // when the column has a date format.
                    Value = (_cell as Cell.Number)!.Item.ToString();
                    ShowAsDate();
                    break;
                case DatasetCellType.Boolean:
                    BooleanValue = (_cell as Cell.Boolean)!.Item;
                    break;
            }
        }

        // Runs after CellType is set, because expansion, colour and visibility all read it.
        SetIsExpanded();
        SetTextForeground();

        SetAvailabilityOfControls();

        _isShowingProperties = false;
    }

    private void ShowAsDate()
    {
        // The picker is left untouched when there is no cell or column, or the cell isn't a
        // number.
        if (_cell is null || _metaColumn is null)
            return;

        if (!_cell.IsNumber)
            return;

        var value = (_cell as Cell.Number)!.Item;

        try
        {
            // DateTime.FromOADate reads the number as an OLE Automation date and throws
            // ArgumentException when it is out of range, which the catch below handles.
            ctlDate.SelectedDate = ContractsUtil.IsDateColumnFormat(_metaColumn.Format)
                                   ? DateTime.FromOADate(Convert.ToDouble(value))
                                   : null;
        }
        catch (ArgumentException)
        {
            // A number with no matching date clears the picker without reporting an edit.
            var wasShowingProperties = _isShowingProperties;
            _isShowingProperties = true;
            ctlDate.SelectedDate = null;
            _isShowingProperties = wasShowingProperties;
        }
    }

    /// <summary>
    /// Runs on a user change of type. A non-empty text that doesn't parse as a number is cleared
    /// when switching to Number: "abc" becomes empty, so Apply then produces Cell.Nothing instead
    /// of a text cell.
    /// </summary>
    private void ChangeCellType()
    {
        _isShowingProperties = true;

        if (CellType == DatasetCellType.Number)
        {
            if (!string.IsNullOrEmpty(Value))
            {
                if (NumberUtil.ParseTextToNumber(Value, true) is null)
                    Value = string.Empty;
            }
        }

        SetTextForeground();

        _isShowingProperties = false;
    }

    private void cboCellType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isShowingProperties)
        {
            ChangeCellType();
            cboCellType.SelectItem(CellValueView.GetCellTypeItem(CellType));
            SetIsExpanded();
            SetAvailabilityOfControls();

            // Applied before CellTypeChanged is raised, so listeners see the cell already rebuilt
            // with the new type.
            Apply();

            OnCellTypeChanged(EventArgs.Empty);
        }
    }

    private void rsBoolean_SelectionChanged(object? sender, StringEventArgs e)
    {
        if (!_isShowingProperties)
            Apply();
    }

    private void txtEdit_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter commits the edit, and marking it handled keeps the key from being processed
        // further.
        if (e.Key == Key.Enter)
        {
            Apply();
            e.Handled = true;
        }
    }

    private void txtValue_LostFocus(object sender, RoutedEventArgs e)
    {
        // Leaving the box also commits, so an edit isn't lost when focus moves; no guard applies
        // here, so it runs even when nothing changed.
        Apply();
    }

    private void numValue_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            Apply();
            e.Handled = true;
        }
    }

    private void numValue_LostFocus(object sender, RoutedEventArgs e)
    {
        Apply();
    }

    private void ctlDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isShowingProperties)
            return;

        // A typed date that fails validation is ignored and nothing is applied.
        if (!ctlDate.ValidateSelectedDate(false, null))
            return;

        // The date is turned back into its OLE Automation number and written as decimal text. A
        // cleared date empties the text, so Apply gives Cell.Nothing for a Number cell.
        if (ctlDate.SelectedDate is not null)
            Value = Convert.ToDecimal(ctlDate.SelectedDate.Value.ToOADate()).ToString();
        else
            Value = null;
        Apply();
    }

    private void btnExpand_Click(object sender, RoutedEventArgs e)
    {
        // The control never changes its own expansion; it asks the owner, which is expected to set
        // IsExpanded.
        if (IsExpanded)
            OnCollapseRequest(EventArgs.Empty);
        else
            OnExpandRequest(EventArgs.Empty);
    }

    /// <summary>
    /// Builds the cell from CellType and the text box. Empty text gives Cell.Nothing for Text,
    /// Number and Error. Number text that doesn't parse is kept as text: "12a" becomes a Text cell.
    /// With no type selected, the cell stays null.
    /// </summary>
    private void Apply()
    {
        Cell? cell = null;

        switch (CellType)
        {
            case DatasetCellType.Text:
                if (!string.IsNullOrEmpty(Value))
                    cell = Cell.NewText(txtValue.Text);
                else
                    cell = Cell.Nothing;
                break;
            case DatasetCellType.Number:
                if (!string.IsNullOrEmpty(Value))
                {
                    var newValue = NumberUtil.ParseTextToNumber(Value, true);

                    if (newValue is not null)
                        cell = Cell.NewNumber(newValue.Value);
                    else
                        cell = Cell.NewText(txtValue.Text);
                }
                else
                    cell = Cell.Nothing;
                break;
            case DatasetCellType.Error:
                if (!string.IsNullOrEmpty(Value))
                    cell = Cell.NewError(txtValue.Text);
                else
                    cell = Cell.Nothing;
                break;
            case DatasetCellType.Boolean:
                cell = Cell.NewBoolean(BooleanValue);
                break;
            case DatasetCellType.Empty:
                cell = Cell.Nothing;
                break;
        }

        OnModifyCellRequest(cell);

        // Stored after the event, so ShowAsDate refreshes the picker from the value just applied.
        _cell = cell;

        ShowAsDate();
    }

    private void SetAvailabilityOfControls()
    {
        if (_cell is null)
            WpfUtil.SetVisibility(false, txtValue, bdrEmpty, rsBoolean, btnExpand);
        else
        {
            WpfUtil.SetVisibility(HelperUtil.IsOneOf(CellType, DatasetCellType.Text, DatasetCellType.Number, DatasetCellType.Error), txtValue);

            var isDateVisible = CellType == DatasetCellType.Boolean;
            WpfUtil.SetVisibility(isDateVisible, rsBoolean);

            bool numberFormattedAsDate = IsNumberFormattedAsDate(CellType, _metaColumn?.Format);
            // Shown for text cells and for numbers in date-formatted columns.
            WpfUtil.SetVisibility(CellType == DatasetCellType.Text || numberFormattedAsDate, rect);
            WpfUtil.SetVisibility(CellType == DatasetCellType.Text, btnExpand);
            WpfUtil.SetVisibility(CellType == DatasetCellType.Empty, bdrEmpty);
            WpfUtil.SetVisibility(numberFormattedAsDate, ctlDate);
        }
    }

    private DatasetCellType? CellType
    {

        // No selection yields null, and Apply then sends a null cell.
        get => cboCellType.SelectedValue as DatasetCellType?;
        set
        {
            if (value is not null)
                cboCellType.Initialize(value.Value);
            else
                cboCellType.Clear();

            cboCellType.SelectItem(CellValueView.GetCellTypeItem(value));
        }
    }

    private string? Value
    {
        get => txtValue.Text;
        set => txtValue.Text = value;
    }

    private bool BooleanValue
    {
        // Index 0 means true and index 1 means false; setting false selects index 1.
        get => rsBoolean.SelectedIndex == 0;
        set => rsBoolean.SelectedIndex = value == false ? 1 : 0;
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            _isExpanded = value;
            SetIsExpanded();
        }
    }

    private void SetIsExpanded()
    {
        // Wrapping and multi-line entry apply only when expanded and the type is Text; an expanded
        // number cell stays single-line.
        if (ActualIsExpanded)
        {
            txtValue.TextWrapping = TextWrapping.Wrap;
            txtValue.AcceptsReturn = true;
            txtValue.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            btnExpand.Image = MorphImages.DialogViewGreen;
            btnExpand.ToolTip = ProductInformation.TxtDialogViewNormalText;
        }
        else
        {
            txtValue.TextWrapping = TextWrapping.NoWrap;
            txtValue.AcceptsReturn = false;
            txtValue.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            btnExpand.Image = MorphImages.DialogViewMulti;
            btnExpand.ToolTip = ProductInformation.TxtDialogViewMultiText;
        }
    }

    /// <summary>
    /// An error value is written in the error colour the dataset grid gives error cells; any other
    /// type takes the box's own foreground again.
    /// </summary>
    private void SetTextForeground()
    {
        if (CellType == DatasetCellType.Error)
            txtValue.Foreground = Views.DatasetView.GetErrorBrush();
        else
            txtValue.ClearValue(Control.ForegroundProperty);
    }

    public bool ActualIsExpanded
    {
        get => IsExpanded && CellType == DatasetCellType.Text;
    }

    #region Events

    /// <summary>
    /// Carries the rebuilt cell, which is null when no type is selected.
    /// </summary>
    public event ObjectEventHandler<Cell>? ModifyCellRequest;
    public event EventHandler? CellTypeChanged;
    public event EventHandler? ExpandRequest;
    public event EventHandler? CollapseRequest;

    protected virtual void OnModifyCellRequest(ObjectEventArgs<Cell> e)
    {
        ModifyCellRequest?.Invoke(this, e);
    }

    protected virtual void OnModifyCellRequest(Cell? value)
    {
        OnModifyCellRequest(new ObjectEventArgs<Cell?>(value));
    }

    protected virtual void OnCellTypeChanged(EventArgs e)
    {
        CellTypeChanged?.Invoke(this, e);
    }

    protected virtual void OnExpandRequest(EventArgs e)
    {
        ExpandRequest?.Invoke(this, e);
    }

    protected virtual void OnCollapseRequest(EventArgs e)
    {
        CollapseRequest?.Invoke(this, e);
    }

    #endregion Events

    private static bool IsNumberFormattedAsDate(DatasetCellType? cellType, ColumnFormat? format)
    {
        // True only for the Number type with a non-null format that ContractsUtil treats as a date
        // format.
        return cellType == DatasetCellType.Number && format is not null && ContractsUtil.IsDateColumnFormat(format.Value);
    }
}
