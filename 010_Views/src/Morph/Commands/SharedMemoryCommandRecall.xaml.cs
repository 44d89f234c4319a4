/*
 * Edits a command that recalls a shared-memory entry by key into a column. ShowProperties loads
 * the command's key, column-name choice, custom column name, append flag and key-not-found option
 * into the controls. GetPropertyChanges compares each control with the command and records the old
 * and new values of each one that differs. Apply writes the values back to the command. The custom
 * column name only counts when the Custom radio button is chosen, and its field is only visible
 * then.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Wpf.Common.Utils;

namespace Morph.Commands;

internal partial class SharedMemoryCommandRecallControl
{
    /// <summary>
    /// ctlKey is set up as a picker and the column-name field loses its list option before any
    /// property is shown. The key-not-found selector is filled from
    /// SharedMemoryRecallKeyNotFoundOption.
    /// </summary>
    public SharedMemoryCommandRecallControl(SharedMemoryCommandBase command) : base(command)
    {
        InitializeComponent();
        ConfigurePicker(ctlKey);
        ctlColumnName.HideListOption();

        rsKeyNotFoundOption.SetEnumOptionsExcept<SharedMemoryRecallKeyNotFoundOption>(null);
    }

    public SharedMemoryCommandRecall CastedCommand => (SharedMemoryCommandRecall) this.GetCommand();

    public override void ShowProperties()
    {
        Key = CastedCommand.Key.Clone();
        ColumnNameOption = CastedCommand.ColumnNameOption;
        ColumnName = CastedCommand.ColumnName.Clone();
        AppendColumn = CastedCommand.AppendColumn;
        KeyNotFoundOption = CastedCommand.KeyNotFoundOption;
    }
        
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!Key.Equals(CastedCommand.Key))
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecall.Key), CastedCommand.Key, Key);
        }

        if (ColumnNameOption != CastedCommand.ColumnNameOption)
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecall.ColumnNameOption),
                CastedCommand.ColumnNameOption, ColumnNameOption);
        }

        // The column name only counts under Custom. If LastSubkey is chosen and the name field was
        // edited, no change is recorded here, and Apply leaves the command's ColumnName as it was.
        if (ColumnNameOption == SharedMemoryColumnNameOption.Custom && !ColumnName.Equals(CastedCommand.ColumnName))
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecall.ColumnName),
                CastedCommand.ColumnName, ColumnName);
        }

        if (AppendColumn != CastedCommand.AppendColumn)
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecall.AppendColumn),
                CastedCommand.AppendColumn, AppendColumn);
        }

        if (KeyNotFoundOption != CastedCommand.KeyNotFoundOption)
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRecall.KeyNotFoundOption),
                CastedCommand.KeyNotFoundOption, KeyNotFoundOption);
        }
    }

    public override void Apply()
    {
        CastedCommand.Key = Key;
        CastedCommand.ColumnNameOption = ColumnNameOption;
        if (ColumnNameOption == SharedMemoryColumnNameOption.Custom)
        {
            CastedCommand.ColumnName = ColumnName;
        }
        CastedCommand.AppendColumn = AppendColumn;
        CastedCommand.KeyNotFoundOption = KeyNotFoundOption;
    }
        
    /// <summary>
    /// Hides the custom column-name field unless Custom is selected. It is called from the radio
    /// buttons' Checked handler, so the field follows the current choice.
    /// </summary>
    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(ColumnNameOption == SharedMemoryColumnNameOption.Custom, ctlColumnName);
    }

    private void rbColumnNameOption_Checked(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
    }

    #region GUI related methods

    private TypifiedText Key
    {
        get => ctlKey.TypifiedText;
        set => ctlKey.SetValueWithColumns(value, GetFirstInput());
    }

    private SharedMemoryColumnNameOption ColumnNameOption
    {
        get
        {
            // Any state other than LastSubkey or FullKeyName being checked reads as Custom, so the
            // Custom radio button itself is never inspected.
            if (rbColumnNameOptionLastSubkey.IsChecked!.Value)
            {
                return SharedMemoryColumnNameOption.LastSubkey;
            }
            if (rbColumnNameOptionFullKeyName.IsChecked!.Value)
            {
                return SharedMemoryColumnNameOption.FullKeyName;
            }
            return SharedMemoryColumnNameOption.Custom;
        }
        set
        {
            if (value == SharedMemoryColumnNameOption.LastSubkey)
            {
                rbColumnNameOptionLastSubkey.IsChecked = true;
            }
            else if (value == SharedMemoryColumnNameOption.FullKeyName)
            {
                rbColumnNameOptionFullKeyName.IsChecked = true;
            }
            else
            {
                rbColumnNameOptionCustom.IsChecked = true;
            }
        }
    }

    private TypifiedText ColumnName
    {
        get => ctlColumnName.TypifiedText;
        set => ctlColumnName.SetValueWithColumns(value, GetFirstInput());
    }

    private bool AppendColumn
    {
        get => chkAppendColumn.IsChecked!.Value;
        set => chkAppendColumn.IsChecked = value;
    }

    private SharedMemoryRecallKeyNotFoundOption KeyNotFoundOption
    {
        // The selector's index is used directly as the enum value, so its option order must match
        // the enum's numeric values. For example, index 1 maps to value 1.
        get => (SharedMemoryRecallKeyNotFoundOption) rsKeyNotFoundOption.SelectedIndex;
        set => rsKeyNotFoundOption.SelectedIndex = (int) value;
    }
        
    #endregion
}
