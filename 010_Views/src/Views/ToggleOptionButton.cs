using System.Windows.Controls.Primitives;

namespace Views
{
    /// <summary>
    /// A toggle button for one option of a catalog command page (Views.CatalogColumnEditor): its state IsChecked.
    /// </summary>
    internal class ToggleOptionButton : ToggleButton
    {
    }
}
