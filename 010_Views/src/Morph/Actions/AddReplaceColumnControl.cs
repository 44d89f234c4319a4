/*
 * A WPF control edits an AddReplaceColumn action. Initialize stores the action and its dataset
 * metadata, then ShowProperties copies the action's state into two radio buttons, a text box and a
 * combo box. The IsNewColumn and ColumnName properties read and write those controls directly: a
 * free-text box when adding, a list of known names when replacing. GetPropertyChanges reports
 * differences without touching the action, and Apply writes them back.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using Views;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace Morph.Actions;

/// <summary>
///     Interaction logic for AddReplaceColumnControl.xaml
/// </summary>
internal partial class AddReplaceColumnControl : UserControl
{
    private AddReplaceColumn _addReplaceColumn;
    
    private MetaDataset _metaDataset;

    public AddReplaceColumnControl()
    {
        InitializeComponent();
    }

    public event EventHandler SelectionChanged;

    public event StringEventHandler ColumnNameChanged;

    public void Initialize(AddReplaceColumn addReplaceColumn, MetaDataset metaDataset)
    {
        _addReplaceColumn = addReplaceColumn;
        _metaDataset = metaDataset;

        ShowProperties();
    }

    public void ShowProperties()
    {
        // IsNewColumn is set before ColumnName because the ColumnName setter writes into whichever
        // control the current mode selects.
        IsNewColumn = _addReplaceColumn.IsNewColumn;
        var calculated = MetaDataset.IsCalculated(_metaDataset);
        // Only a calculated dataset allows typing a name or switching between add and replace.
        txtColumnName.IsReadOnly = !calculated;
        rbAdd.IsEnabled = calculated;
        rbReplace.IsEnabled = calculated;
        cboColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(_metaDataset, _addReplaceColumn.ColumnName),
            _addReplaceColumn.ColumnName, false);
        ColumnName = _addReplaceColumn.ColumnName;
    }

    public void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (IsNewColumn != _addReplaceColumn.IsNewColumn)
        {
            // Each change records the old and new value; the action itself stays unchanged until
            // Apply.
            propertyChanges.AddItem(_addReplaceColumn, "IsNewColumn", _addReplaceColumn.IsNewColumn, IsNewColumn);
        }

        if (ColumnName != _addReplaceColumn.ColumnName)
        {
            propertyChanges.AddItem(_addReplaceColumn, "ColumnName", _addReplaceColumn.ColumnName, ColumnName);
        }
    }

    public void Apply()
    {
        _addReplaceColumn.IsNewColumn = IsNewColumn;
        _addReplaceColumn.ColumnName = ColumnName;
    }

    protected virtual void OnSelectionChanged(EventArgs e)
    {
        SelectionChanged?.Invoke(this, e);
    }

    protected virtual void OnColumnNameChanged(StringEventArgs e)
    {
        ColumnNameChanged?.Invoke(this, e);
    }

    private void rbAdd_Checked(object sender, RoutedEventArgs e)
    {
        // When Checked fires, rbAdd is already checked, so this clears the text box of the mode
        // being entered. The next line then unchecks Replace and swaps which control is visible.
        ColumnName = string.Empty;
        IsNewColumn = true;
        OnSelectionChanged(EventArgs.Empty);
    }

    private void rbReplace_Checked(object sender, RoutedEventArgs e)
    {
        ColumnName = string.Empty;
        IsNewColumn = false;
        OnSelectionChanged(EventArgs.Empty);
    }

    private void txtColumnName_TextChanged(object sender, TextChangedEventArgs e)
    {
        // ColumnName resolves from the active mode's control, which need not be the control that
        // raised the event.
        OnColumnNameChanged(new StringEventArgs(ColumnName));
    }

    private void cboColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        OnColumnNameChanged(new StringEventArgs(ColumnName));
    }

    public void Focus()
    {
        rbAdd.Focus();
    }

    #region Properties that associate the UI back to the Action

    public string ColumnName
    {
        get
        {
            if (IsNewColumn)
            {
                // Added names are trimmed, so "  Total " is reported and compared as "Total".
                return txtColumnName.Text.Trim();
            }

            return cboColumnName.SelectedValue;
        }
        set
        {
            if (IsNewColumn)
            {
                txtColumnName.Text = value;
                return;
            }

            cboColumnName.SelectedValue = value;
        }
    }

    public bool IsNewColumn
    {
        get => rbAdd.IsChecked.Value;
        set
        {
            rbAdd.IsChecked = value;
            rbReplace.IsChecked = !value;
            // Only the control matching the mode is shown.
            WpfUtil.SetVisibility(value, txtColumnName);
            WpfUtil.SetVisibility(!value, cboColumnName);
        }
    }

    #endregion
}
