namespace App.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// The scrolling section under a header: the pages place their lists in it as its content and size it, and
    /// the views make it as their scroll viewer.
    /// </summary>
    internal sealed class HeaderSectionView : ScrollViewer
    {
    }
}
