/*
 * Edits a ModifyJsonCommandFormat's format mode through the FormatModeList combo box, whose
 * selected index is cast directly to and from the enum. RefreshView copies the command's mode into
 * the combo. ApplyLink records a change only when the combo differs from the command. ClearView
 * writes the combo's value back into the command.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
  internal sealed partial class ModifyJsonFormatControl : ModifyJsonControlBase
  {
    public ModifyJsonFormatControl(ModifyJsonCommandFormat modifyJsonFormatCommand) : base(modifyJsonFormatCommand)
    {
      InitializeComponent();
      FormatModeList.SetEnumOptionsExcept<ModifyJsonFormatMode>(null);
    }

    public ModifyJsonCommandFormat GetCommand6() => (ModifyJsonCommandFormat) GetCommand();

    public override void RefreshView()
    {
      SetComboBoxValue(GetCommand6().FormatMode);
    }

    public override void ApplyLink(NamedItemCollection commandToolData)
    {
      if (GetComboBoxValue() != GetCommand6().FormatMode)
      {
        // The arguments are the command, the property name, its current value and the combo's
        // value, in that order.
        commandToolData.AddItem
        (
          GetCommand6(), nameof(ModifyJsonCommandFormat.FormatMode), GetCommand6().FormatMode, GetComboBoxValue()
        );
      }
    }

    public override void ClearView()
    {
      GetCommand6().FormatMode = GetComboBoxValue();
    }

    ModifyJsonFormatMode GetComboBoxValue()
    {
      // The cast requires the combo items to be in enum order; for example, index 1 becomes the
      // mode whose value is 1.
      return (ModifyJsonFormatMode) FormatModeList.SelectedIndex;
    }

    void SetComboBoxValue(ModifyJsonFormatMode selectedTypeOption)
    {
      FormatModeList.SelectedIndex = (int) selectedTypeOption;
    }
  }
}
