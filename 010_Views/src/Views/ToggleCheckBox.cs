using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// An on/off option of the desktop's editors; its pages use it as a plain check box (IsChecked, Content, Click).
    /// </summary>
    internal class ToggleCheckBox : CheckBox
    {
    }
}
