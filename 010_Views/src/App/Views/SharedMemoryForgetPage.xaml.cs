/*
 * Editor page for a shared-memory forget command's key and key-not-found option. LoadFromCommand
 * copies the command's values into the key input and the option selector. CollectChanges records
 * each value that differs from the command, and ApplyToCommand writes both values back. IsValid
 * checks only the key input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;

namespace App.Views
{
    sealed partial class SharedMemoryForgetPage : CommandEditorBase3
    {
        public SharedMemoryForgetPage(SharedMemoryCommandBase e)
          : base(e)
        {
            this.InitializeComponent();

            // keyInput exists only after InitializeComponent, so InitControl must come after it.
            InitControl(keyInput);

            // The get and set helpers convert between SelectedIndex and the enum by casting. That
            // holds only while item i in this list is enum value i.
            optionSelector.EnumDataSource<SharedMemoryForgetKeyNotFoundOption>();
        }

        /// <summary>
        /// Gets the command being edited by this control.
        /// </summary>
        /// <returns>The command being edited by this control</returns>
        public SharedMemoryCommandForget GetForgetCommand()
        {
            // The cast throws InvalidCastException if the command given to the constructor is not
            // a SharedMemoryCommandForget.
            return (SharedMemoryCommandForget)GetCommand();
        }

        public override void LoadFromCommand()
        {
            // The control is loaded with Key.Clone() rather than the command's Key object itself.
            _key_SetValue(GetForgetCommand().Key.Clone());
            _keyNotFoundOption_SetValue(GetForgetCommand().KeyNotFoundOption);
        }

        public override void CollectChanges(ChangeRecorder e)
        {
            // Each changed property is recorded with its old and new value. When nothing differs,
            // nothing is added.
            if (!_key_GetValue().Equals(GetForgetCommand().Key))
                e.Add(GetForgetCommand(), Strings.PropSharedMemoryForget_Key, GetForgetCommand().Key, _key_GetValue());
            if (_keyNotFoundOption_GetValue() != GetForgetCommand().KeyNotFoundOption)
                e.Add(GetForgetCommand(), Strings.PropSharedMemoryForget_KeyNotFoundOption, GetForgetCommand().KeyNotFoundOption, _keyNotFoundOption_GetValue());
        }

        public override void ApplyToCommand()
        {
            GetForgetCommand().Key = _key_GetValue();
            GetForgetCommand().KeyNotFoundOption = _keyNotFoundOption_GetValue();
        }

        public override bool IsValid()
        {
            // Only the key is validated. Any selected option counts as valid.
            if (!keyInput.ValidateInput(Strings.PropSharedMemoryForget_Key, null))
                return false;
            return true;
        }

        #region helpers

        TypifiedText _key_GetValue()
        {
            return keyInput.TypifiedText;
        }

        void _key_SetValue(TypifiedText value)
        {
            keyInput.SetValue(value, GetTypifiedTextUsage());
        }

        SharedMemoryForgetKeyNotFoundOption _keyNotFoundOption_GetValue()
        {
            return (SharedMemoryForgetKeyNotFoundOption)optionSelector.SelectedIndex;
        }

        void _keyNotFoundOption_SetValue(SharedMemoryForgetKeyNotFoundOption value)
        {
            optionSelector.SelectedIndex = (int)value;
        }
        #endregion
    }
}
