using System.Windows;
using System.Windows.Media;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Filter callback for VisualTreeHelper.HitTest that prunes an element and its whole subtree
    /// when it cannot receive hits or is not visible.
    /// </summary>
    public static class HitTestFilters
    {
        public static HitTestFilterBehavior HitTestFilterVisibleOnly(DependencyObject target)
        {
            UIElement targetUIElement = target as UIElement;
            if (targetUIElement != null)
            {
                if (!targetUIElement.IsHitTestVisible ||
                    !targetUIElement.IsVisible)
                {
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
            }
            // Non-UIElement visuals are always tested normally.
            return HitTestFilterBehavior.Continue;
        }

    }
}
