using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A check box of the connector editors; its pages use it as a plain check box (IsChecked, IsEnabled, Content,
    /// Checked/Unchecked).
    /// </summary>
    internal class ExtendedCheckBox : CheckBox
    {
    }
}
