/*
 * Tab control for the launcher whose template, loaded from a resource keyed by the class name,
 * holds the tab headers in a horizontal scroll viewer with left and right repeat buttons.
 * OnApplyTemplate looks up the three named parts once and wires their events. After that, every
 * scroll change shows the buttons only while the headers overflow and enables each button only
 * when there is room to scroll that way. Design mode skips template loading and part wiring.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Morph.CSContracts.Util;

namespace Morph.Launcher
{
    internal class LauncherTabControl : TabControl
    {
        private ScrollViewer? _scrollViewer;
        private RepeatButton? _btnScrollLeft;
        private RepeatButton? _btnScrollRight;

        public LauncherTabControl()
        {
            if (WpfUtil.IsDesignMode())
                return;
            Template = (ControlTemplate)FindResource(nameof(LauncherTabControl));
        }

        public override void OnApplyTemplate()
        {
            if (WpfUtil.IsDesignMode())
                return;

            if (_scrollViewer == null)
            {
                _scrollViewer = (ScrollViewer)GetTemplateChild("PART_ScrollViewer");
                _scrollViewer.ScrollChanged += new ScrollChangedEventHandler(scrollViewer_ScrollChanged);
            }

            if (_btnScrollLeft == null)
            {
                _btnScrollLeft = (RepeatButton)GetTemplateChild("PART_ButtonLeft");
                _btnScrollLeft.Click += btnScrollLeft_Click;
            }

            if (_btnScrollRight == null)
            {
                _btnScrollRight = (RepeatButton)GetTemplateChild("PART_ButtonRight");
                _btnScrollRight.Click += btnScrollRight_Click;                
            }

            base.OnApplyTemplate();
        }

        void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            WpfUtil.SetVisibility(IsScrollingRequired, new UIElement[] { _btnScrollLeft, _btnScrollRight });
            _btnScrollLeft.IsEnabled = (_scrollViewer.HorizontalOffset > 0);
            // With an extent of 500 and a viewport of 300, an offset of 200 disables the right
            // button, and an offset of 0 disables the left one.
            _btnScrollRight.IsEnabled = (_scrollViewer.HorizontalOffset < _scrollViewer.ExtentWidth - _scrollViewer.ViewportWidth);
        }

        void btnScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            _scrollViewer.LineLeft();
        }

        void btnScrollRight_Click(object sender, RoutedEventArgs e)
        {
            _scrollViewer.LineRight();
        }

        public bool IsScrollingRequired
        {
            get
            {
                // Forces the template to be applied so the scroll viewer has been fetched before
                // it is read here.
                ApplyTemplate();
                return (Items.Count > 1
                        && _scrollViewer.ViewportWidth < _scrollViewer.ExtentWidth);
            }
        }
    }
}
