namespace App.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// A group of options of which one is chosen; the dialogs read the chosen one by its SelectedIndex.
    /// </summary>
    internal sealed class OptionGroup : ListBox
    {
    }
}
