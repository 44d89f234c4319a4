using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The check box of the desktop's option pages; its pages use it as a plain check box (IsChecked, Content,
    /// Checked/Unchecked).
    /// </summary>
    internal class StyledCheckBox : CheckBox
    {
    }
}
