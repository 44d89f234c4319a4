/*
 * Edits a shared-memory forget command: the key to forget and the option for a key that is not
 * found. ShowProperties copies the command's values into the two controls. GetPropertyChanges
 * records an old/new pair for each control that differs from the command. Apply writes both
 * controls back to the command. Each member reads the command anew through ForgetCommand.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views;

/// <summary>
/// Interaction logic for ForgetFromSharedMemoryActionEditor.xaml
/// </summary>
internal sealed partial class ForgetFromSharedMemoryActionEditor
{
    public ForgetFromSharedMemoryActionEditor(SharedMemoryCommandBase command)
        : base(command)
    {
        InitializeComponent();

        ConfigurePicker(KeyBox);

        KeyNotFoundOptionBox.SetEnumOptionsExcept<SharedMemoryForgetKeyNotFoundOption>(null);
    }

    public SharedMemoryCommandForget ForgetCommand()
    {
        return (SharedMemoryCommandForget) GetCommand();
    }

    public override void ShowProperties()
    {
        // The box receives a clone of the command's key rather than the command's own instance.
        SetKey(ForgetCommand().Key.Clone());
        SetKeyNotFoundOption(ForgetCommand().KeyNotFoundOption);
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Only fields whose values differ are recorded, so an unchanged editor adds nothing to
        // propertyChanges.
        if (!GetKey().Equals(ForgetCommand().Key))
        {
            propertyChanges.AddItem(ForgetCommand(), nameof(SharedMemoryCommandForget.Key), ForgetCommand().Key, GetKey());
        }

        if (GetKeyNotFoundOption() != ForgetCommand().KeyNotFoundOption)
        {
            propertyChanges.AddItem(ForgetCommand(), nameof(SharedMemoryCommandForget.KeyNotFoundOption),
                ForgetCommand().KeyNotFoundOption, GetKeyNotFoundOption());
        }
    }

    public override void Apply()
    {
        ForgetCommand().Key = GetKey();
        ForgetCommand().KeyNotFoundOption = GetKeyNotFoundOption();
    }

    private TypifiedText GetKey()
    {
        return KeyBox.TypifiedText;
    }

    private void SetKey(TypifiedText key)
    {
        // The key is set together with the columns of the first input, which GetFirstInput
        // supplies.
        KeyBox.SetValueWithColumns(key, GetFirstInput());
    }

    private SharedMemoryForgetKeyNotFoundOption GetKeyNotFoundOption()
    {
        // The casts here and in SetKeyNotFoundOption treat a list position as the enum's numeric
        // value, so the options must be listed in enum order with default numbering.
        return (SharedMemoryForgetKeyNotFoundOption) KeyNotFoundOptionBox.SelectedIndex;
    }

    private void SetKeyNotFoundOption(SharedMemoryForgetKeyNotFoundOption keyNotFoundOption)
    {
        KeyNotFoundOptionBox.SelectedIndex = (int)keyNotFoundOption;
    }
}
