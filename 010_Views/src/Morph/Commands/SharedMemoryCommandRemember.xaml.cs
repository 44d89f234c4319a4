/*
 * Edits a command that stores a value in shared memory under a key, with an option for when the
 * key already exists. ShowProperties copies the key, value and option into the controls.
 * GetPropertyChanges records each one that differs from the command, with its old and new value.
 * Apply writes all three back unconditionally.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Morph.Commands;

internal partial class SharedMemoryCommandRememberControl
{
    public SharedMemoryCommandRememberControl(SharedMemoryCommandBase command) : base(command)
    {
        InitializeComponent();
        // The key field is set up as a picker and the value field loses its list option before any
        // property is shown.
        ConfigurePicker(ctlKey);
        ctlValue.HideListOption();

        rsKeyExistsOption.SetEnumOptionsExcept<SharedMemoryRememberKeyExistsOption>(null);
    }

    public SharedMemoryCommandRemember CastedCommand => (SharedMemoryCommandRemember) this.GetCommand();

    public override void ShowProperties()
    {
        Key = CastedCommand.Key.Clone();
        Value = CastedCommand.Value.Clone();
        KeyExistsOption = CastedCommand.KeyExistsOption;
    }
        
    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        if (!Key.Equals(CastedCommand.Key))
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRemember.Key), CastedCommand.Key, Key);
        }

        if (!Value.Equals(CastedCommand.Value))
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRemember.Value), CastedCommand.Value, Value);
        }

        if (KeyExistsOption != CastedCommand.KeyExistsOption)
        {
            propertyChanges.AddItem(CastedCommand, nameof(SharedMemoryCommandRemember.KeyExistsOption),
                CastedCommand.KeyExistsOption, KeyExistsOption);
        }
    }

    public override void Apply()
    {
        CastedCommand.Key = Key;
        CastedCommand.Value = Value;
        CastedCommand.KeyExistsOption = KeyExistsOption;
    }
        
    #region GUI related methods

    private TypifiedText Key
    {
        get => ctlKey.TypifiedText;
        // Both text fields are set together with the result of GetFirstInput().
        set => ctlKey.SetValueWithColumns(value, GetFirstInput());
    }

    private TypifiedText Value
    {
        get => ctlValue.TypifiedText;
        set => ctlValue.SetValueWithColumns(value, GetFirstInput());
    }

    private SharedMemoryRememberKeyExistsOption KeyExistsOption
    {
        // SelectedIndex is taken as the enum value, so the selector's option order set in the
        // constructor must match the numeric values of SharedMemoryRememberKeyExistsOption.
        get => (SharedMemoryRememberKeyExistsOption) rsKeyExistsOption.SelectedIndex;
        set => rsKeyExistsOption.SelectedIndex = (int) value;
    }
        
    #endregion
}
