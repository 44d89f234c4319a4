using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A check box for one option of an editor: its caption is Content, its state IsChecked.
    /// </summary>
    internal class OptionCheckBox : CheckBox
    {
    }
}
