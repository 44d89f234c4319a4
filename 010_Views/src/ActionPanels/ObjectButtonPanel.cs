/*
 * Shows a list of object items as link buttons in a scrollable wrap panel and raises ObjectClicked
 * with the clicked button's Tag. SetItems rebuilds the buttons, wires each one to a shared click
 * handler and removes the old ones. Each button's margin is cached in buttonPadding. That cache is
 * recomputed from the orientation, ItemPadding and item spacing whenever one of those changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;

namespace ActionPanels
{
    internal sealed class ObjectButtonPanel : UserControl
    {
        #region Private Properties

        /// <summary>
        /// Scroll wrapper around PageButtonPanel. Its horizontal scroll bar setting backs
        /// IsHorizontalScrollEnabled and SetHorizontalScrollEnabled.
        /// </summary>
        private readonly ColumnListPanel Grid;
        private readonly WrapPanel PageButtonPanel;
        /// <summary>
        /// Margin on the sides that do not separate one button from the next. It is exposed as
        /// ItemPadding.
        /// </summary>
        private double BetweenSideMargin = 0;
        private Thickness buttonPadding;
        /// <summary>
        /// Gap after each button along the stacking direction. It is exposed through GetItemSpacing
        /// and SetItemSpacing.
        /// </summary>
        private double BetweenBottomMargin = 4;

        #endregion

        #region Construction

        public ObjectButtonPanel()
        {
            PageButtonPanel = new WrapPanel() { Orientation = Orientation.Vertical };
            Grid = ControlFactory.CreateScrollPanel(PageButtonPanel, false, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            Content = Grid;
            // Must run after PageButtonPanel is created, because GetMargin reads its orientation.
            // With the default values this gives Thickness(0, 0, 0, 4).
            buttonPadding = GetMargin();
        }

        #endregion

        #region Public Events

        public event ObjectEventHandler ObjectClicked;

        #endregion

        #region Public Methods

        public void SetItems(IEnumerable<IObjectItem> list)
        {
            // ToList takes a snapshot, so buttons can be removed without changing the collection
            // being enumerated. Children of other types stay in the panel.
            List<FormatLinkControl> format = PageButtonPanel.Children.OfType<FormatLinkControl>().ToList();

            for (int i = format.Count - 1; i >= 0; i--)
            {
                var s = format[i];
                // The handler is detached before removal, so a dropped button can no longer raise
                // ObjectClicked.
                s.Click -= new RoutedEventHandler(ButHarness_Click);
                PageButtonPanel.Children.Remove(s);
            }

            // A null list only clears the old buttons, which is how ClearItems works.
            if (list != null)
            {
                foreach (var item in list)
                {
                    // Each button takes the margin cached at this moment, and item.Tag is passed
                    // along with it.
                    var but = ControlFactory.CreateLinkButton(item.Label, buttonPadding, ButHarness_Click, HorizontalAlignment.Left, VerticalAlignment.Center, null, item.Image, false, true, item.Tag);
                    PageButtonPanel.Children.Add(but);
                }
            }
        }


        public void ClearItems()
        {
            SetItems(null);
        }

        #endregion

        #region Event Handlers

        private void ButHarness_Click(object sender, RoutedEventArgs e)
        {
            OnButtonSelected(sender);
        }

        private void OnButtonSelected(object sender)
        {
            // The cast expects the sender to be one of the link buttons. Any other sender throws
            // InvalidCastException.
            var tag = ((FormatLinkControl)sender).Tag;
            OnObjectClicked(new ObjectEventArgs(tag));
        }

        private void OnObjectClicked(ObjectEventArgs e)
        {
            ObjectClicked?.Invoke(this, e);
        }

        #endregion

        #region Private Methods

        private Thickness GetMargin()
        {
            // Thickness takes left, top, right, bottom. Vertical stacking puts the spacing below
            // each button, and horizontal puts it to the right. With side 2 and spacing 4,
            // vertical gives (2, 2, 2, 4) and horizontal gives (2, 2, 4, 2).
            if (PageButtonPanel.Orientation != Orientation.Vertical)
                return new Thickness(BetweenSideMargin, BetweenSideMargin, BetweenBottomMargin, BetweenSideMargin);
            return new Thickness(BetweenSideMargin, BetweenSideMargin, BetweenSideMargin, BetweenBottomMargin);
        }

        #endregion

        #region Public properties

        public bool IsHorizontalScrollEnabled()
        {
            // Only Auto returns true, so Visible counts as not enabled.
            return Grid.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto;
        }

        public void SetHorizontalScrollEnabled(bool value)
        {
            Grid.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
        }

        public Orientation GetOrientation()
        {
            return PageButtonPanel.Orientation;
        }

        public void SetOrientation(Orientation value)
        {
            PageButtonPanel.Orientation = value;
            // Unlike ItemPadding and SetItemSpacing, this also applies the new margin to the
            // buttons already shown.
            buttonPadding = GetMargin();
            foreach (var item in PageButtonPanel.Children.OfType<FormatLinkControl>())
            {
                item.Margin = buttonPadding;
            }
        }


        public double ItemPadding
        {
            get
            {
                return BetweenSideMargin;
            }
            set
            {
                BetweenSideMargin = value;
                // Buttons already in the panel keep their old margin. The new value reaches
                // buttons built by the next SetItems call or updated by SetOrientation.
                buttonPadding = GetMargin();
            }
        }

        public double GetItemSpacing()
        {
            return BetweenBottomMargin;
        }

        public void SetItemSpacing(double value)
        {
            BetweenBottomMargin = value;
            buttonPadding = GetMargin();
        }

        #endregion
    }
}
