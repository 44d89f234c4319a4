using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Base class for various buttons.
    /// </summary>
    internal class ImageLabel : ControlBase
    {
        #region Fields

        /// <summary>
        /// Dependency property for Image.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(LocalizedStrings.mal(977478351), typeof(ImageSource), typeof(ImageLabel), new UIPropertyMetadata(null, OnImageChanged));

        /// <summary>
        /// Dependency property for text.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(LocalizedStrings.mal(977487529), typeof(string), typeof(ImageLabel), new UIPropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// Image shown on the button.
        /// </summary>
        private readonly Image iconImage;

        /// <summary>
        /// Image overlayed to indicate button action.
        /// </summary>
        private Image badgeImage;

        /// <summary>
        /// Text shown on the button.
        /// </summary>
        private readonly TextBlock labelText;

        /// <summary>
        /// Grid containing image and text.
        /// </summary>
        private readonly Grid layoutGrid;

        /// <summary>
        /// Margin between image and text.
        /// </summary>
        private int iconOffset;

        /// <summary>
        /// Margin between content border and image/text.
        /// </summary>
        private int labelOffset;

        /// <summary>
        /// True if text comes before image.
        /// </summary>
        private bool iconAfterLabel;

        /// <summary>
        /// Orientation of button.
        /// </summary>
        private Orientation orientation;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ImageLabel()
        {
            // Stretch lets the layout grid fill the whole content area, so the star column or row
            // can take the leftover space.
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;

            // The grid is built in code and used as Content; ArrangeContent rebuilds its rows,
            // columns and children whenever orientation or icon order changes.
            layoutGrid = new Grid();
            Content = layoutGrid;

            // CreateIconImage is virtual and is called from the constructor, so an override runs
            // before the derived class's own constructor body.
            iconImage = CreateIconImage();
            iconImage.Stretch = Stretch.Fill;

            labelText = ControlFactory.NewTextBlock(String.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null);

            // LabelOffset has to be set after labelText exists, because its setter writes the text
            // block's margin.
            LabelOffset = 5;

            Template = (ControlTemplate)FindResource(LocalizedStrings.mal(977533168));
            FocusVisualStyle = (Style)FindResource(LocalizedStrings.mal(977468425));
            IsEnabledChanged += OnIsEnabledChanged;
            // Setting the orientation last performs the first layout pass; until then the grid is
            // empty and neither the image nor the text is shown.
            LabelOrientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Invoked when window is enabled or disabled.
        /// </summary>
        /// <param name="d">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnIsEnabledChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            // A disabled control shows its icon at 30% opacity and swaps the text brush for a
            // resource brush.
            iconImage.Opacity = IsEnabled ? 1 : 0.3;
            labelText.Foreground = IsEnabled
                                 ? (Brush)
                                       FindResource(LocalizedStrings.mal(977533588))
                                 : (Brush)
                                       FindResource(LocalizedStrings.mal(977533628));
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for Image changes.
        /// </summary>
        /// <param name="dobj">Parent object.</param>
        /// <param name="eventArgs">Event args.</param>
        private static void OnImageChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The metadata is registered for ImageLabel only, so the cast holds for this control
            // and for subclasses.
            var watermark = (ImageLabel)dobj;
            watermark.SetIconSource(eventArgs.NewValue as ImageSource);
        }

        /// <summary>
        /// Event handler for Text changes.
        /// </summary>
        /// <param name="dobj">Parent object.</param>
        /// <param name="eventArgs">Event args.</param>
        private static void OnTextChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
        {
            var watermark = (ImageLabel)dobj;
            watermark.SetLabelText(eventArgs.NewValue as string);
        }

        #endregion

        #region Virtuals

        /// <summary>
        /// Create the image.
        /// </summary>
        /// <returns>Image.</returns>
        protected virtual Image CreateIconImage()
        {
            return ControlFactory.NewImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Width of image.
        /// </summary>
        public double IconWidth
        {
            get { return iconImage.Width; }
            set { iconImage.Width = value; }
        }

        /// <summary>
        /// Height of image.
        /// </summary>
        public double IconHeight
        {
            get { return iconImage.Height; }
            set { iconImage.Height = value; }
        }

        /// <summary>
        /// Margin between image and text.
        /// </summary>
        public int IconOffset
        {
            get { return iconOffset; }
            set
            {
                iconOffset = value;
                // The margin is worked out from the orientation at the moment of setting; horizontal
                // layout recomputes it, and vertical layout overwrites it with a uniform margin of 2.
                iconImage.Margin = LabelOrientation == Orientation.Horizontal
                                 ? new Thickness(iconOffset, 0, 0, 0)
                                 : new Thickness(0, iconOffset, 0, 0);
            }
        }

        /// <summary>
        /// Margin between content border and image/text.
        /// </summary>
        public int LabelOffset
        {
            get { return labelOffset; }
            set
            {
                labelOffset = value;
                // Only left and right margins are set, so in vertical layout the text gets no top
                // or bottom spacing from this offset.
                labelText.Margin = new Thickness(labelOffset, 0, labelOffset, 0);
            }
        }

        /// <summary>
        /// Orientation.
        /// </summary>
        public Orientation LabelOrientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                ArrangeContent();
            }
        }

        /// <summary>
        /// True if text comes before image.
        /// </summary>
        public bool IconAfterLabel
        {
            get { return iconAfterLabel; }
            set
            {
                iconAfterLabel = value;
                ArrangeContent();
            }
        }

        /// <summary>
        /// Image to display.
        /// </summary>
        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Text to display under image.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Font size.
        /// </summary>
        public double FontSize
        {
            get { return labelText.FontSize; }
            set { labelText.FontSize = value; }
        }

        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Sets the text of the button.
        /// </summary>
        /// <param name="value">Text.</param>
        public void SetLabelText(string value)
        {
            labelText.Text = value;
        }

        /// <summary>
        /// Sets the image used in the button.
        /// </summary>
        /// <param name="value">Image.</param>
        public void SetIconSource(ImageSource value)
        {
            iconImage.Source = value;
        }

        /// <summary>
        /// Set up the layout.
        /// </summary>
        private void ArrangeContent()
        {
            // Everything is cleared first so that repeated calls do not pile up definitions or
            // children; a badge that is showing gets removed too, and badgeImage is reset so that
            // ShowBadge can add it again.
            layoutGrid.ColumnDefinitions.Clear();
            layoutGrid.RowDefinitions.Clear();
            layoutGrid.Children.Clear();
            badgeImage = null;

            if (LabelOrientation == Orientation.Horizontal)
            {
                iconImage.HorizontalAlignment = HorizontalAlignment.Left;
                iconImage.Margin = new Thickness(iconOffset, 0, 0, 0);
                iconImage.VerticalAlignment = VerticalAlignment.Center;
                labelText.TextAlignment = TextAlignment.Left;

                if (iconAfterLabel)
                {
                    layoutGrid.AddGridColumns(new GridLength(1, GridUnitType.Star), GridLength.Auto);

                    iconImage.AddToGrid(layoutGrid, 1, 0);
                    labelText.AddToGrid(layoutGrid, 0, 0);
                }
                else
                {
                    layoutGrid.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star));

                    iconImage.AddToGrid(layoutGrid, 0, 0);
                    labelText.AddToGrid(layoutGrid, 1, 0);
                }
            }
            else
            {
                iconImage.HorizontalAlignment = HorizontalAlignment.Center;
                iconImage.VerticalAlignment = VerticalAlignment.Top;
                iconImage.Margin = new Thickness(2);

                labelText.TextAlignment = TextAlignment.Center;

                if (iconAfterLabel)
                {
                    // When the icon comes after the label, the text takes the star row on top and
                    // the icon sits in the auto-sized row under it.
                    layoutGrid.AddGridRows(new GridLength(1, GridUnitType.Star), GridLength.Auto);

                    iconImage.AddToGrid(layoutGrid, 0, 1);
                    labelText.AddToGrid(layoutGrid, 0, 0);
                }
                else
                {
                    layoutGrid.AddGridRows(GridLength.Auto, new GridLength(1, GridUnitType.Star));

                    iconImage.AddToGrid(layoutGrid, 0, 0);
                    labelText.AddToGrid(layoutGrid, 0, 1);
                }
            }
        }

        /// <summary>
        /// Sets the marker image.
        /// </summary>
        /// <param name="image">Image.</param>
        public void ShowBadge(ImageSource image)
        {
            // Nothing happens when the same source is already shown, so repeated calls do not
            // restack the badge. The image must not be null, because its Height is read.
            if (badgeImage == null || badgeImage.Source != image)
            {
                // The badge sits at the bottom-left of the icon: with a 16-high icon and a 16-high
                // badge the offset is 0, so the top margin is 5 and the badge is moved 5 left of
                // the icon's x.
                var offset = IconHeight - image.Height;
                // TranslatePoint gives a usable position only after layout; before that the x used
                // here may be 0.
                int column = Grid.GetColumn(iconImage), row = Grid.GetRow(iconImage);
                double x = iconImage.TranslatePoint(new Point(0, 0), layoutGrid).X - (column > 0 ? layoutGrid.ColumnDefinitions[column].Offset : 0);
                var margin = new Thickness(x - 5, offset + 5, 0, 0);

                if (badgeImage == null)
                {
                    badgeImage = ControlFactory.NewImage(image, 16, 16, margin, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                    // The badge goes into the icon's cell, whichever side of the label it is on.
                    badgeImage.AddToGrid(layoutGrid, column, row);
                }
                else if (badgeImage.Source != image)
                {
                    badgeImage.Source = image;
                    badgeImage.Margin = margin;
                }
            }
        }

        /// <summary>
        /// Removes the marker image.
        /// </summary>
        public void HideBadge()
        {
            if (badgeImage != null)
            {
                layoutGrid.Children.Remove(badgeImage);
                badgeImage = null;
            }
        }

        #endregion
    }
}
