using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A check box of the desktop's dialogs; its pages use it as a plain check box (IsChecked, Content,
    /// Checked/Unchecked).
    /// </summary>
    internal class CheckBoxControl : CheckBox
    {
    }
}
