/*
 * Editor for a shared-memory forget command, with a key text box and a combo box for what to do
 * when the key is not found. LoadFromCommand copies both values into the controls, RecordChanges
 * logs each one that differs from the command, and ApplyToCommand writes both back. Only the key
 * box is validated.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Editors
{
    internal sealed partial class SharedMemoryForgetEditor : SharedMemoryCommandEditorBase
    {
        public SharedMemoryForgetEditor(SharedMemoryCommandBase command) : base(command)
        {
            InitializeComponent();
            RegisterInput(keyBox);
            // The conversion methods below cast SelectedIndex straight to and from the enum, so
            // they depend on the items being in enum order.
            notFoundOptionBox.FillWithEnum<SharedMemoryForgetKeyNotFoundOption>();
        }

        public SharedMemoryCommandForget GetCommand()
        {
            return (SharedMemoryCommandForget)GetBaseCommand();
        }

        public override void LoadFromCommand()
        {
            SetKey(GetCommand().Key.Clone());
            SetKeyNotFoundOption(GetCommand().KeyNotFoundOption);
        }

        public override void RecordChanges(ButtonState changes)
        {
            if (!GetKey().Equals(GetCommand().Key))
            {
                changes.AddModification(GetCommand(), StringTable.Get(1647234462), GetCommand().Key, GetKey());
            }

            // The enum values are compared with !=, while the key above is compared with Equals.
            if (GetKeyNotFoundOption() != GetCommand().KeyNotFoundOption)
            {
                changes.AddModification(GetCommand(), StringTable.Get(1647234452), GetCommand().KeyNotFoundOption, GetKeyNotFoundOption());
            }
        }

        public override void ApplyToCommand()
        {
            GetCommand().Key = GetKey();
            GetCommand().KeyNotFoundOption = GetKeyNotFoundOption();
        }

        public override bool ValidateInput()
        {
            if (!keyBox.Validate(StringTable.Get(1647234462), null))
            {
                return false;
            }

            return true;
        }

        private TypifiedText GetKey()
        {
            return keyBox.TypifiedText;
        }

        private void SetKey(TypifiedText key)
        {
            keyBox.SetTypifiedText(key, GetColumnNames());
        }

        private SharedMemoryForgetKeyNotFoundOption GetKeyNotFoundOption()
        {
            // With no selection, SelectedIndex is -1, and the cast gives an enum value of -1
            // instead of failing.
            return (SharedMemoryForgetKeyNotFoundOption)notFoundOptionBox.SelectedIndex;
        }

        private void SetKeyNotFoundOption(SharedMemoryForgetKeyNotFoundOption option)
        {
            notFoundOptionBox.SelectedIndex = (int)option;
        }
    }
}
