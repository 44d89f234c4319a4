/*
 * Filter callback for visual hit testing. It skips a UIElement and its whole subtree when the
 * element is hidden or not hit-test visible. Any other object is tested as usual.
 */
using System.Windows;
using System.Windows.Media;

namespace Morph.Wpf.Common.Utils
{
    public static class HitTestFilters
    {
        public static HitTestFilterBehavior HitTestFilterVisibleOnly(DependencyObject target)
        {
            UIElement element = target as UIElement;
            if (element != null)
            {
                if (!element.IsHitTestVisible || !element.IsVisible)
                {
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
            }
            return HitTestFilterBehavior.Continue;
        }
    }
}
