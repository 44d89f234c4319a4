using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A check box of the ntfy button dialog; its page uses it as a plain check box (IsChecked, Content,
    /// Checked/Unchecked).
    /// </summary>
    internal class CheckBox2 : CheckBox
    {
    }
}
