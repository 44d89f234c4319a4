namespace App.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// A button for one option of a dialog (the paste button of the separator dialog), enabled and disabled by its
    /// dialog.
    /// </summary>
    internal sealed class OptionButton : Button
    {
    }
}
