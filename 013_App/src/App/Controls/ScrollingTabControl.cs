/*
 * Tab control whose tab strip scrolls horizontally. The template's ScrollViewer reports scroll
 * changes, and the handler shows the left and right repeat buttons only while the tabs overflow.
 * Each button is enabled only while there is room to scroll in its direction, and each repeat
 * scrolls by one line.
 */
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Controls
{
    internal sealed class ScrollingTabControl : TabControl
    {
        private ScrollViewer scrollViewer;
        private RepeatButton scrollLeftButton;
        private RepeatButton scrollRightButton;

        public ScrollingTabControl()
        {
            // In the designer the default template is kept and no parts are looked up.
            if (WpfUtil.IsDesignMode())
                return;
            this.Template = (ControlTemplate)this.FindResource((object)ResourceStrings.aau(-1182728929));
        }

        public override void OnApplyTemplate()
        {
            if (WpfUtil.IsDesignMode())
                return;
            // Each part is fetched and hooked only once, so a later template application does not
            // add a second handler.
            if (this.scrollViewer == null)
            {
                this.scrollViewer = (ScrollViewer)this.GetTemplateChild(ResourceStrings.aau(-1182728842));
                this.scrollViewer.ScrollChanged += new ScrollChangedEventHandler(this.OnScrollChanged);
            }
            if (this.scrollLeftButton == null)
            {
                this.scrollLeftButton = (RepeatButton)this.GetTemplateChild(ResourceStrings.aau(-1182728882));
                this.scrollLeftButton.Click += new RoutedEventHandler(this.OnScrollLeftClick);
            }
            if (this.scrollRightButton == null)
            {
                this.scrollRightButton = (RepeatButton)this.GetTemplateChild(ResourceStrings.aau(-1182728796));
                this.scrollRightButton.Click += new RoutedEventHandler(this.OnScrollRightClick);
            }
            base.OnApplyTemplate();
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            WpfUtil.SetVisibility(this.HasOverflow(), this.scrollLeftButton, this.scrollRightButton);
            this.scrollLeftButton.IsEnabled = this.scrollViewer.HorizontalOffset > 0.0;
            // Right stays enabled until the offset reaches extent minus viewport; with extent 500
            // and viewport 300 it is disabled at offset 200.
            this.scrollRightButton.IsEnabled = this.scrollViewer.HorizontalOffset < this.scrollViewer.ExtentWidth - this.scrollViewer.ViewportWidth;
        }

        private void OnScrollLeftClick(object sender, RoutedEventArgs e) => this.scrollViewer.LineLeft();

        private void OnScrollRightClick(object sender, RoutedEventArgs e) => this.scrollViewer.LineRight();

        public bool HasOverflow()
        {
            this.ApplyTemplate();
            // A single tab never counts as overflow, even when it is wider than the viewport.
            return this.Items.Count > 1 && this.scrollViewer.ViewportWidth < this.scrollViewer.ExtentWidth;
        }
    }
}
