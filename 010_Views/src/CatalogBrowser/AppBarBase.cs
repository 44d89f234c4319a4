using System.Windows.Controls;

namespace CatalogBrowser
{
    /// <summary>
    /// The base of the app bar panels (the about bar, the catalog browser's analysis bar): a user control their
    /// pages derive from; neither subclass overrides or reads anything of it.
    /// </summary>
    internal class AppBarBase : UserControl
    {
    }
}
