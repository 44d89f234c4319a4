using Morph.Controls;

namespace Views
{
    /// <summary>
    /// The check box the editors' markup places under this name: the tree's styled check box
    /// (<see cref="CheckBoxEx"/>, which applies MorphCheckBoxStyle); callers use only CheckBox members.
    /// </summary>
    internal class StyledCheckBox : CheckBoxEx
    {
    }
}
