using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The check box of the shared memory list editor's page; its code-behind uses it as a plain toggle (IsChecked).
    /// </summary>
    internal class ThemedCheckBox : CheckBox
    {
    }
}
