/*
 * Builds a header-plus-list panel that shows rows of parameter data under bold "Name" and
 * "Expression" headers. The constructor lays out a two-column, two-row grid, with the headers in
 * the auto-height first row and a scroll container in the star-sized second row. That container
 * holds a VirtualList, which owns all row state. Every public method only forwards to that list,
 * so callers configure it through per-index provider and handler delegates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class ParameterListPanel : UserControl
    {
        /// <summary>
        /// The single VirtualList behind every public method of this panel; it is created once in
        /// the constructor and never replaced.
        /// </summary>
        private VirtualList p_VirtualizingHorizontalStackPanel;
        /// <summary>
        /// Hosts the VirtualList; the list is given this container as its scroll owner so the two
        /// stay paired.
        /// </summary>
        private ScrollContainer v_scrollViewer;

        public ParameterListPanel()
        {
            // The panel itself takes no keyboard focus, so Tab moves straight into the list
            // content.
            IsTabStop = false;

            var l_Grid = new Grid();
            // Two equal star columns (0.5 each) split the width evenly between the Name and
            // Expression headers.
            l_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            l_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            // The header row sizes to its text, and the star row below gives all remaining height
            // to the scrolling list.
            l_Grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            l_Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Both headers are built by the same helper, so they share background, bottom border
            // and bold text, and differ only in label and grid position.
            WpfUtil.AddToGrid(createTextEndingBorder("Name"), l_Grid
                   , 0, 0, 1, 1);
            WpfUtil.AddToGrid(createTextEndingBorder("Expression"), l_Grid
                   , 1, 0, 1, 1);

            // A 2-pixel top margin keeps the first list row off the headers' bottom border line.
            p_VirtualizingHorizontalStackPanel = new VirtualList { Margin = new Thickness(0, 2, 0, 0) };

            // CanContentScroll is true, so the content is asked to scroll itself instead of being
            // scrolled by pixel offsets of the whole element.
            v_scrollViewer = new ScrollContainer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
                                                          , VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                                                          , CanContentScroll = true
                                                          , Focusable = false
                                                          , Content = p_VirtualizingHorizontalStackPanel
                                                          };
            // This links the list back to its container so that scroll bar extents and offsets set
            // by the list reach the container.
            p_VirtualizingHorizontalStackPanel.ScrollOwner = v_scrollViewer;
            WpfUtil.AddToGrid(v_scrollViewer, l_Grid
                   , 0, 1, 2, 1);
            Content = l_Grid;

            // Any resize switches auto-scrolling off, so a size change does not leave the list
            // following new rows until a caller calls SetAutoScroll(true) again.
            this.SizeChanged += (sender, e) => {
                p_VirtualizingHorizontalStackPanel.SetAutoScroll(false);
            };

            // FindResource throws if the key cannot be resolved; at construction the panel has no
            // parent yet, so the key must come from its own or application-level resources.
            Background = (Brush)FindResource("WindowBackgroundColor_CornflowerLightMediumLightBlend");
        }

        /// <summary>
        /// Lets callers turn auto-scrolling back on after the resize handler has turned it off.
        /// </summary>
        public void SetAutoScroll(bool authorize)
        {
            p_VirtualizingHorizontalStackPanel.SetAutoScroll(authorize);
        }

        public void ResetView()
        {
            p_VirtualizingHorizontalStackPanel.ResetView();
        }

        public void ScrollToTop()
        {
            // Sets the list's vertical offset to 0, which is its first position.
            p_VirtualizingHorizontalStackPanel.SetVerticalOffset(0);
        }

        /// <summary>
        /// The count comes straight from the list; this panel keeps no copy.
        /// </summary>
        public int GetVisibleCount()
        {
            return p_VirtualizingHorizontalStackPanel.GetVisibleCount();
        }

        public void SetVisibleCount(int value)
        {
            p_VirtualizingHorizontalStackPanel.SetVisibleCount(value);
        }

        public bool IsEditable()
        {
            return p_VirtualizingHorizontalStackPanel.IsEditable();
        }

        public void SetEditable(bool value)
        {
            p_VirtualizingHorizontalStackPanel.SetEditable(value);
        }

        /// <summary>
        /// Provider delegates take an int row index and return that row's text, label, tooltip or
        /// enabled state; the list calls them as it needs row data.
        /// </summary>
        public Func<int, string> GetTextProvider()
        {
            return p_VirtualizingHorizontalStackPanel.GetTextProvider();
        }

        public void SetTextProvider(Func<int, string> value)
        {
            p_VirtualizingHorizontalStackPanel.SetTextProvider(value);
        }

        public Func<int, string> GetLabelProvider()
        {
            return p_VirtualizingHorizontalStackPanel.GetLabelProvider();
        }

        public void SetLabelProvider(Func<int, string> value)
        {
            p_VirtualizingHorizontalStackPanel.SetLabelProvider(value);
        }

        public Func<int, string> GetTooltipProvider()
        {
            return p_VirtualizingHorizontalStackPanel.GetTooltipProvider();
        }

        public void SetTooltipProvider(Func<int, string> value)
        {
            p_VirtualizingHorizontalStackPanel.SetTooltipProvider(value);
        }

        public Func<int, bool> GetEnabledProvider()
        {
            return p_VirtualizingHorizontalStackPanel.GetEnabledProvider();
        }

        public void SetEnabledProvider(Func<int, bool> value)
        {
            p_VirtualizingHorizontalStackPanel.SetEnabledProvider(value);
        }

        /// <summary>
        /// Handler delegates receive the row index plus the new checked state or edited text, so
        /// callers map the index back to their own data.
        /// </summary>
        public Action<int, bool> GetCheckedHandler()
        {
            return p_VirtualizingHorizontalStackPanel.GetCheckedHandler();
        }

        public void SetCheckedHandler(Action<int, bool> value)
        {
            p_VirtualizingHorizontalStackPanel.SetCheckedHandler(value);
        }

        public Action<int, string> GetEditHandler()
        {
            return p_VirtualizingHorizontalStackPanel.GetEditHandler();
        }

        public void SetEditHandler(Action<int, string> value)
        {
            p_VirtualizingHorizontalStackPanel.SetEditHandler(value);
        }

        public Action<int> GetClickHandler()
        {
            return p_VirtualizingHorizontalStackPanel.GetClickHandler();
        }

        public void SetClickHandler(Action<int> value)
        {
            p_VirtualizingHorizontalStackPanel.SetClickHandler(value);
        }

        /// <summary>
        /// Builds a header cell as a bold, left-aligned TextBlock with a 5-pixel margin, inside a
        /// Border that uses two theme brushes from resources.
        /// </summary>
        private Border createTextEndingBorder(string text)
        {
            var l_TextBlock = new TextBlock
            {
                Text = text,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5)
            };
            // Thickness(0, 0, 0, 1) draws only a 1-pixel bottom edge, which underlines the header
            // row.
            return new Border { BorderThickness = new Thickness(0, 0, 0, 1)
                              , Background = (Brush)FindResource("ControlBackgroundBrush_CornflowerBlueBright")
                              , BorderBrush = (Brush)FindResource("ButtonBorderBrush_SteelGrayLight")
                              , Child = l_TextBlock
                              };
        }
    }
}
