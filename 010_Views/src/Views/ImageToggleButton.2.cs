using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Util;
using System.ComponentModel;

namespace Views
{
    // A custom button control that contains an image, some text (like "Insert from other definition")
    // and a drop indicator
    internal class ImageToggleButton : ToggleButton
    {
        ContextMenu contextMenu;
        Image image;                // The image displayed beside the text
        TextBlock label;            // The text displayed on the button
        Path dropIndicator;         // The drop indicator
        StackPanel contentPanel;    // container for the image and the text

        /// <summary>
        /// Set by SetImageOffset only; SetOrientation does not reapply it.
        /// </summary>
        int imageOffset;            // The image's padding on the side facing the previous element: the left if orientation is horizontal, else the top
        int textPadding;            // The concentric padding on the left and right sides of the text (if orientation horizontal) or ontop and bottom (if orientation vertical)
        int iconOffset;             // The padding on the right side of the Path drop indicator
        /// <summary>
        /// Holds the handler chain; it is updated only through the compare-exchange loops below.
        /// </summary>
        CancelEventHandler dropdownOpening;

        public ImageToggleButton()
            : base()
        {
            // For some reason, the XAML visual styling overides the default Width and Height properties given to
            // the controls and define them to be the size of the content, even though we want them to be
            // (say) 50% of the available space.
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Stretching the content lets the layout grid fill the button, so the star column can
            // push the drop indicator to the far edge.
            this.VerticalContentAlignment = VerticalAlignment.Stretch;

            // The template and focus style must be resources reachable from this control when it
            // is built, or FindResource throws.
            this.Template = (ControlTemplate)this.FindResource("CompactToggleButton_ControlTemplate");
            this.FocusVisualStyle = (Style)FindResource("SimpleBorderFocusVisual");

            // Image on the left
            image = new Image() { Stretch = Stretch.Fill, StretchDirection = StretchDirection.DownOnly, };
            // This margin is overwritten by SetImageOffset and by SetOrientation(Vertical).
            image.Margin = new Thickness(5, 5, 3, 5);

            // Text on the right
            label = ControlFactory.CreateTextBlock(String.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center,
                horizTextAlignmentCenter: true, wrapText: false);

            // Drop-down indicator
            dropIndicator = new Path
            {
                Data = Geometry.Parse("M 5,5 L 5,10 10, 10, 10,5, 5,5 M 0,5 L 5,0 10,5 Z"),
                Fill = (Brush)this.FindResource("FieldControlStorageTimeMismatchAnnotation"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            // Sets the drop indicator's margin to (2, 0, 5, 0).
            SetIconOffset(5);

            // Layout these out
            contentPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            contentPanel.Children.Add(image);
            contentPanel.Children.Add(label);
            Grid layoutGrid = new Grid();
            // The star column takes the image and text; the auto column keeps the indicator at its
            // own width at the right.
            WpfUtil.AddGridColumns(layoutGrid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddToGrid(contentPanel, layoutGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(dropIndicator, layoutGrid, 1, 0, 1, 1);
            this.Content = layoutGrid;

            // Wire this thing up to dim the image and the text if disabled
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler((object sender, DependencyPropertyChangedEventArgs e) =>
            {
                // Disabled state dims the image and indicator to 30% opacity and swaps the text
                // brush.
                image.Opacity = this.IsEnabled ? 1 : 0.3;
                label.Foreground = this.IsEnabled ? (Brush)this.FindResource("GlobalTextStandardForegroundBrush") : (Brush)this.FindResource("PreferencesDisabledTextBrush");
                dropIndicator.Opacity = image.Opacity;
            });

            // Always starts with an empty menu, so contextMenu is not null unless SetContextMenu
            // is given null, which throws there.
            SetContextMenu(new ContextMenu());
        }

        /// <summary>
        /// When the menu closes, the button is unchecked unless the pointer is over the button
        /// or its content. If it is, the click that follows toggles the button off, so it is not
        /// unchecked twice.
        /// </summary>
        private void CheckedComboBoxItem_ContextMenuClosing(object sender, RoutedEventArgs e)
        {
            if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
                IsChecked = false;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // The menu opens before the base Checked event is raised.
            OpenContextMenu();
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            CloseContextMenu();
            base.OnUnchecked(e);
        }

        public void OpenContextMenu()
        {
            if (contextMenu != null && !contextMenu.IsOpen)
            {
                CancelEventArgs e = new CancelEventArgs();
                // A handler can set Cancel to keep the menu shut; the button then stays checked.
                OnDropdownOpening(e);
                if (e.Cancel)
                    return;

                // Placed below the button each time it opens.
                contextMenu.PlacementTarget = this;
                contextMenu.Placement = PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        void CloseContextMenu()
        {
            if (contextMenu != null && contextMenu.IsOpen)
                contextMenu.IsOpen = false;
        }

        public ImageSource Image
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

        public double ImageWidth
        {
            get { return image.Width; }
            set { image.Width = value; }
        }

        public double ImageHeight
        {
            get { return image.Height; }
            set { image.Height = value; }
        }

        public string Label
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public int GetImageOffset()
        {
            return imageOffset;
        }

        /// <summary>
        /// The offset is applied to the leading side only; the other margins become 0.
        /// </summary>
        public void SetImageOffset(int value)
        {
            imageOffset = value;
            if (GetOrientation() == Orientation.Horizontal)
                image.Margin = new Thickness(imageOffset, 0, 0, 0);
            else
                image.Margin = new Thickness(0, imageOffset, 0, 0);
        }

        public int TextPadding
        {
            get { return textPadding; }
            set
            {
                textPadding = value;
                // The margin layout depends on the orientation at the time of the call, so setting
                // orientation later does not move the padding.
                if (GetOrientation() == Orientation.Horizontal)
                    label.Margin = new Thickness(textPadding, 2, textPadding, 2);
                else
                    label.Margin = new Thickness(2, textPadding, 2, textPadding);
            }
        }

        public int GetIconOffset()
        {
            return iconOffset;
        }

        public void SetIconOffset(int value)
        {
            iconOffset = value;
            this.dropIndicator.Margin = new Thickness(2, 0, iconOffset, 0);
        }

        public double LabelFontSize
        {
            get { return label.FontSize; }
            set { label.FontSize = value; }
        }

        public ContextMenu GetContextMenu()
        {
            return contextMenu;
        }

        public void SetContextMenu(ContextMenu value)
        {
            contextMenu = value;
            // The handler is added to every menu passed in and never taken off an earlier menu, so
            // a replaced menu keeps its link to this button.
            contextMenu.Closed += CheckedComboBoxItem_ContextMenuClosing;
        }

        public Orientation GetOrientation()
        {
            return contentPanel.Orientation;
        }

        /// <summary>
        /// Set this before SetImageOffset and TextPadding, which read the orientation. Vertical
        /// also resets the image margin to 2 on every side.
        /// </summary>
        public void SetOrientation(Orientation value)
        {
            this.contentPanel.Orientation = value;
            if (value == Orientation.Horizontal)
            {
                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.VerticalAlignment = VerticalAlignment.Center;
                label.TextAlignment = TextAlignment.Left;
            }
            else
            {
                image.HorizontalAlignment = HorizontalAlignment.Center;
                image.VerticalAlignment = VerticalAlignment.Top;
                image.Margin = new Thickness(2);
                label.TextAlignment = TextAlignment.Center;
            }
        }

        /// <summary>
        /// Lock-free add: the chain is combined and swapped in only if no other thread changed it
        /// meanwhile; otherwise it retries with the new value.
        /// </summary>
        public void AddDropdownOpeningHandler(CancelEventHandler value)
        {
            CancelEventHandler expected;
            CancelEventHandler current = dropdownOpening;
            do
            {
                expected = current;
                CancelEventHandler combined = (CancelEventHandler)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange<CancelEventHandler>(ref dropdownOpening, combined, expected);
            } while (current != expected);
        }

        /// <summary>
        /// Same retry loop as the add; removing a handler that is not present leaves the chain as
        /// it was.
        /// </summary>
        public void RemoveDropdownOpeningHandler(CancelEventHandler value)
        {
            CancelEventHandler expected;
            CancelEventHandler current = dropdownOpening;
            do
            {
                expected = current;
                CancelEventHandler remaining = (CancelEventHandler)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange<CancelEventHandler>(ref dropdownOpening, remaining, expected);
            } while (current != expected);
        }

        protected virtual void OnDropdownOpening(CancelEventArgs e)
        {
            // Reads the field twice, so a handler removed on another thread between the check and
            // the call could leave it null.
            if (dropdownOpening != null)
                dropdownOpening(this, e);
        }
    }
}
