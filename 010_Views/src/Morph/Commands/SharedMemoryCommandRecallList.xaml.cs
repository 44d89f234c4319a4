/*
 * Edits a command that recalls a list from shared memory, using a column-name drop-down and a
 * key-not-found selector. ShowProperties fills the drop-down from the column names known for the
 * command's first input and selects the command's current column name. GetPropertyChanges records
 * each value that differs from the command, and Apply writes both back.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands;

internal partial class SharedMemoryCommandRecallListControl
{
    public SharedMemoryCommandRecallListControl(SharedMemoryCommandBase command) : base(command)
    {
        InitializeComponent();

        rsKeyNotFoundOption.SetEnumOptionsExcept<SharedMemoryRecallKeyNotFoundOption>(null);
    }

    public SharedMemoryCommandRecallList CastedCommand => (SharedMemoryCommandRecallList) this.GetCommand();

    public override void ShowProperties()
    {
        cboColumnName.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(CastedCommand.FirstInput, CastedCommand.ColumnName),
            CastedCommand.ColumnName, false);
        KeyNotFoundOption = CastedCommand.KeyNotFoundOption;
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // ColumnName is the picker's selection and may be null when nothing is selected, so Equals
        // is called through the static string.Equals instead.
        if (!string.Equals(ColumnName, CastedCommand.ColumnName))
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecallList.ColumnName),
                CastedCommand.ColumnName, ColumnName);
        }
            
        if (KeyNotFoundOption != CastedCommand.KeyNotFoundOption)
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecallList.KeyNotFoundOption),
                CastedCommand.KeyNotFoundOption, KeyNotFoundOption);
        }
    }

    public override void Apply()
    {
        CastedCommand.ColumnName = ColumnName;
        CastedCommand.KeyNotFoundOption = KeyNotFoundOption;
    }

    #region GUI related methods

    /// <summary>
    /// This property is read-only. The drop-down's items and selection are set only in
    /// ShowProperties, and Apply stores whatever is selected, including null when nothing is.
    /// </summary>
    private string ColumnName => cboColumnName.SelectedValue;

    private SharedMemoryRecallKeyNotFoundOption KeyNotFoundOption
    {
        // The selector index is cast straight to the enum, so the option order must match the
        // enum's numeric values.
        get => (SharedMemoryRecallKeyNotFoundOption) rsKeyNotFoundOption.SelectedIndex;
        set => rsKeyNotFoundOption.SelectedIndex = (int) value;
    }
        
    #endregion
}
