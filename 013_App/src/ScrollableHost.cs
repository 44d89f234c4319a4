/*
 * Hosts a VirtualScrollPanel inside a scroll viewer with automatic scroll bars, and sets every
 * child to the host's width each time the host's size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Controls;

class ScrollableHost : UserControl
{
    private readonly VirtualScrollPanel m_datasources;
    private readonly DragScrollViewer m_scrollviewer;
    public ScrollableHost()
    {
        this.IsTabStop = false;
        m_datasources = new VirtualScrollPanel();
        m_scrollviewer = ControlFactory.CreateScrollViewer(m_datasources, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
        // Setting ScrollOwner tells the panel which viewer to report its extent and offset to.
        m_datasources.ScrollOwner = m_scrollviewer;
        this.Content = m_scrollviewer;
        this.SizeChanged += (sender, e) =>
        {
            foreach (FrameworkElement child in m_datasources.Children)
            {
                child.Width = this.ActualWidth;
            }
        };
        // FindResource throws if no resource named Gray_00 can be found.
        this.Background = (Brush)FindResource("Gray_00");
    }
}
