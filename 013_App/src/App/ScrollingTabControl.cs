/*
 * A tab control whose template places the tab headers in a scroll viewer with left and right
 * repeat buttons. The constructor loads the template from the "TabControlTemplate" resource, and
 * OnApplyTemplate looks up the three named parts and wires their events; both steps are skipped in
 * the designer. Each scroll change shows the buttons only when there is more than one tab and the
 * headers overflow. It also enables each button only while scrolling in its direction is possible.
 * Each click scrolls by one line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Wpf.Common.Utils;

namespace App
{
    internal sealed class ScrollingTabControl : TabControl
    {
        /// <summary>
        /// These must match the part names in the template, because GetTemplateChild returns null
        /// for a name it cannot find.
        /// </summary>
        private const string scrollViewerName = "scrollViewer";
        private const string scrollRepeatButtonLeftName = "ScrollBtnLeft";
        private const string scrollRepeatButtonRightName = "ScrollBtnRight";
        private ScrollViewer scrollViewer;
        private RepeatButton scrollRepeatButtonLeft;
        private RepeatButton scrollRepeatButtonRight;

        public ScrollingTabControl()
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }
            // FindResource throws if the key cannot be found in any reachable resource dictionary.
            Template = (ControlTemplate)FindResource("TabControlTemplate");

        }

        public override void OnApplyTemplate()
        {
            if (WpfUtil.IsDesignMode())
            {
                return;
            }
            // The null checks make each part be looked up and subscribed only once, even if the
            // template is applied again.
            if (scrollViewer == null)
            {
                scrollViewer = (ScrollViewer)GetTemplateChild(scrollViewerName);
                scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
            }

            if (scrollRepeatButtonLeft == null)
            {
                scrollRepeatButtonLeft = (RepeatButton)GetTemplateChild(scrollRepeatButtonLeftName);
                scrollRepeatButtonLeft.Click += ScrollHeaderPanel_LeftClick;
            }

            if (scrollRepeatButtonRight == null)
            {
                scrollRepeatButtonRight = (RepeatButton)GetTemplateChild(scrollRepeatButtonRightName);
                scrollRepeatButtonRight.Click += ScrollHeaderPanel_RightClick;
            }
            base.OnApplyTemplate();
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            WpfUtil.SetVisibility(NeedsScrolling(), scrollRepeatButtonLeft, scrollRepeatButtonRight);
            scrollRepeatButtonLeft.IsEnabled = scrollViewer.HorizontalOffset > 0;
            // For example, with an extent of 500 and a viewport of 300, the right button stays
            // enabled while the offset is below 200.
            scrollRepeatButtonRight.IsEnabled = scrollViewer.HorizontalOffset < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth;
        }

        private void ScrollHeaderPanel_LeftClick(object sender, RoutedEventArgs e)
        {
            scrollViewer.LineLeft();
        }

        private void ScrollHeaderPanel_RightClick(object sender, RoutedEventArgs e)
        {
            scrollViewer.LineRight();
        }

        public bool NeedsScrolling()
        {
            // Applying the template first makes sure the parts are looked up before scrollViewer
            // is read. For example, three tabs with an extent of 450 and a viewport of 300 give
            // true, while a single tab always gives false.
            ApplyTemplate();
            return Items.Count > 1 && scrollViewer.ViewportWidth < scrollViewer.ExtentWidth;
        }
    }
}
