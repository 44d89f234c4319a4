/*
 * Shows an icon and a text label side by side or stacked, inside a Grid that serves as the
 * control's whole content. The Image and TextBlock are created once in the constructor and then
 * moved between grid cells by UpdateLayoutGrid. UpdateLayoutGrid runs whenever
 * ImageTextOrientation or IconAfterText is set. The Text dependency property forwards each change
 * to SetLabel, and toggling IsEnabled dims the icon and swaps the label brush.
 */
namespace App.Views
{
    using Morph.CSContracts.Util;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    internal sealed class IconLabel : TemplatedControlBase
    {
        private Image iconImage;
        private TextBlock labelText;
        private Grid layoutGrid;
        private int iconMargin;
        private int textMargin;
        private bool iconAfterText;
        private Orientation orientation;

        public IconLabel()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;

            // The grid, image and text block must all exist before ImageTextOrientation is set
            // below, because its setter calls UpdateLayoutGrid, which uses all three.
            this.layoutGrid = new Grid();
            this.Content = this.layoutGrid;

            this.iconImage = ScrollHostFactory.dcb(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
            this.iconImage.Stretch = Stretch.Fill;

            this.labelText = ScrollHostFactory.dbx(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null);

            // Going through the setter also applies the margin to the TextBlock, giving
            // Thickness(5, 0, 5, 0).
            this.TextMargin = 5;
            this.Template = (ControlTemplate)this.FindResource(StringResources.bcp(1620345471));
            this.FocusVisualStyle = (Style)this.FindResource(StringResources.bcp(1620410399));
            this.IsEnabledChanged += this.OnIsEnabledChanged;

            // Set last so the first grid layout runs once both children are fully configured; this
            // sets the field and builds the horizontal layout.
            this.ImageTextOrientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Changes reach the visual tree only through OnTextChanged, since the TextBlock is not
        /// bound to this property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            StringResources.bcp(1620318174), typeof(string), typeof(IconLabel),
            new UIPropertyMetadata(null, OnTextChanged));

        private void OnIsEnabledChanged(object e, DependencyPropertyChangedEventArgs s)
        {
            // A disabled control shows its icon at 30% opacity, and the label brush switches
            // between two resources looked up on each change.
            this.iconImage.Opacity = this.IsEnabled ? 1.0 : 0.3;
            this.labelText.Foreground = this.IsEnabled ? (Brush)this.FindResource(StringResources.bcp(1620345299)) : (Brush)this.FindResource(StringResources.bcp(1620344875));
        }

        public ImageSource Image
        {
            get
            {
                return this.iconImage.Source;
            }

            set
            {
                this.iconImage.Source = value;
            }
        }

        public double IconWidth
        {
            get
            {
                return this.iconImage.Width;
            }

            set
            {
                this.iconImage.Width = value;
            }
        }

        public double IconHeight
        {
            get
            {
                return this.iconImage.Height;
            }

            set
            {
                this.iconImage.Height = value;
            }
        }

        public int IconMargin
        {
            get
            {
                return this.iconMargin;
            }

            set
            {
                this.iconMargin = value;

                // The icon margin goes on the left when horizontal and on top when vertical;
                // horizontal layout applies it again, vertical layout replaces it with 2.
                if (this.ImageTextOrientation == Orientation.Horizontal)
                {
                    this.iconImage.Margin = new Thickness(this.iconMargin, 0, 0, 0);
                }
                else
                {
                    this.iconImage.Margin = new Thickness(0, this.iconMargin, 0, 0);
                }
            }
        }

        public int TextMargin
        {
            get
            {
                return this.textMargin;
            }

            set
            {
                this.textMargin = value;
                // The same value is applied to both left and right, so the text keeps equal
                // spacing from the icon whichever side the icon is on.
                this.labelText.Margin = new Thickness(this.textMargin, 0, this.textMargin, 0);
            }
        }

        public Orientation ImageTextOrientation
        {
            get
            {
                return this.orientation;
            }

            set
            {
                this.orientation = value;
                // Setting the property always rebuilds the grid, even when the value has not
                // changed.
                this.UpdateLayoutGrid();
            }
        }

        public bool IconAfterText
        {
            get
            {
                return this.iconAfterText;
            }

            set
            {
                this.iconAfterText = value;
                this.UpdateLayoutGrid();
            }
        }

        /// <summary>
        /// This writes the TextBlock directly and leaves the Text dependency property unchanged, so
        /// reading Text afterwards can return an older value.
        /// </summary>
        public void SetLabel(string e)
        {
            this.labelText.Text = e;
        }

        public double LabelFontSize
        {
            get
            {
                return this.labelText.FontSize;
            }

            set
            {
                this.labelText.FontSize = value;
            }
        }

        /// <summary>
        /// Clears all rows, columns and children, then re-adds the same two elements, so it can run
        /// any number of times without duplicating children. For example, horizontal layout without
        /// IconAfterText gives columns [Auto, 1*], with the icon in the Auto column and the text
        /// filling the remaining width. IconAfterText swaps the order to [1*, Auto].
        /// </summary>
        private void UpdateLayoutGrid()
        {
            this.layoutGrid.ColumnDefinitions.Clear();
            this.layoutGrid.RowDefinitions.Clear();
            this.layoutGrid.Children.Clear();

            if (this.ImageTextOrientation == Orientation.Horizontal)
            {
                this.iconImage.HorizontalAlignment = HorizontalAlignment.Left;
                // Reapplies the stored IconMargin so it survives a switch back from vertical
                // layout, which overwrote the margin.
                this.iconImage.Margin = new Thickness(this.iconMargin, 0, 0, 0);
                this.iconImage.VerticalAlignment = VerticalAlignment.Center;
                this.labelText.TextAlignment = TextAlignment.Left;

                if (this.IconAfterText)
                {
                    this.layoutGrid.AddGridColumns(new GridLength(1, GridUnitType.Star), GridLength.Auto);

                    this.iconImage.AddToGrid(this.layoutGrid, 1, 0, 1, 1);
                    this.labelText.AddToGrid(this.layoutGrid, 0, 0, 1, 1);
                }
                else
                {
                    this.layoutGrid.AddGridColumns(GridLength.Auto, new GridLength(1, GridUnitType.Star));

                    this.iconImage.AddToGrid(this.layoutGrid, 0, 0, 1, 1);
                    this.labelText.AddToGrid(this.layoutGrid, 1, 0, 1, 1);
                }
            }          
            else
            {
                // Vertical layout centres the icon above or below the text and centres the text
                // itself.
                this.iconImage.HorizontalAlignment = HorizontalAlignment.Center;
                this.iconImage.VerticalAlignment = VerticalAlignment.Top;
                this.iconImage.Margin = new Thickness(2);
                this.labelText.TextAlignment = TextAlignment.Center;

                if (this.IconAfterText)
                {
                    this.layoutGrid.AddGridRows(new GridLength(1, GridUnitType.Star), GridLength.Auto);

                    this.iconImage.AddToGrid(this.layoutGrid, 0, 1, 1, 1);
                    this.labelText.AddToGrid(this.layoutGrid, 0, 0, 1, 1);
                }
                else
                {
                    this.layoutGrid.AddGridRows(GridLength.Auto, new GridLength(1, GridUnitType.Star));

                    this.iconImage.AddToGrid(this.layoutGrid, 0, 0, 1, 1);
                    this.labelText.AddToGrid(this.layoutGrid, 0, 1, 1, 1);
                }
            }      
        }

        public string Text
        {
            get
            {
                return (string)this.GetValue(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        private static void OnTextChanged(DependencyObject e, DependencyPropertyChangedEventArgs s)
        {
            ((IconLabel)e).SetLabel(s.NewValue as string);
        }
    }
}
