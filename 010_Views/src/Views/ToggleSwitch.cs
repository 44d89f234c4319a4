using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// An on/off option with a caption (Content); its state is IsChecked, and it raises Checked, Unchecked and
    /// Click as a check box does.
    /// </summary>
    internal class ToggleSwitch : CheckBox
    {
    }
}
