/*
 * Shows a small icon beside wrapping text inside a Border that holds a Grid, and lets callers add
 * buttons to the right of the text or beneath it. The grid starts with an Auto column for the icon
 * and a Star column for the text. Each compact or image button adds a further Auto column, so
 * buttons line up left to right in call order. Text is a dependency property whose change callback
 * forwards to the virtual OnTextChanged, which fills the TextBlock. The copy button copies that
 * property's value to the clipboard.
 */
namespace App.Controls
{
    internal class ImageTextControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Icon element in column 0, created 16 by 16. Assigning the Image property shows it when a
        /// source is set and hides it when the source is null.
        /// </summary>
        private readonly System.Windows.Controls.Image image;
        private readonly System.Windows.Controls.TextBlock textBlock;
        /// <summary>
        /// Protected so subclasses, like the Add*Button methods here, can append rows and columns.
        /// Its alignment is what the Get/SetHorizontalAlignment and Get/SetVerticalAlignment
        /// methods read and write.
        /// </summary>
        protected System.Windows.Controls.Grid ContentGrid;
        protected System.Windows.Controls.Border ContentBorder;

        public ImageTextControl()
        {
            ContentBorder = new System.Windows.Controls.Border();
            ContentGrid = new System.Windows.Controls.Grid();
            // The Auto column is as wide as the icon, and the Star column gives the text all
            // remaining width.
            Morph.Wpf.Common.Utils.WpfUtil.AddGridColumns(ContentGrid, System.Windows.GridLength.Auto, new System.Windows.GridLength(1d, System.Windows.GridUnitType.Star));

            textBlock = Morph.Util.ControlFactories.CreateTextBlock(string.Empty, new System.Windows.Thickness(5, 0, 0, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, true, false);
            // Caps the text block at 200 units high, so long text cannot make the control grow
            // without limit.
            textBlock.MaxHeight = 200;

            image = ControlFactory.CreateImage(null, 16, 16, null, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null);

            // The AddToGrid arguments are column then row: the icon goes in column 0 and the text
            // in column 1, both in row 0.
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(image, ContentGrid, 0, 0);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(textBlock, ContentGrid, 1, 0);
            ContentBorder.Child = ContentGrid;
            this.Content = ContentBorder;
        }

        /// <summary>
        /// Registered with a null default. Every change runs OnTextPropertyChanged, so setting Text
        /// from code or from a binding both reach OnTextChanged.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextProperty = System.Windows.DependencyProperty.Register(
            ResourceStrings.GetString(-1182743420), typeof(string), typeof(ImageTextControl), new System.Windows.UIPropertyMetadata(null, OnTextPropertyChanged));

        /// <summary>
        /// Virtual so subclasses can render the text differently. The base version just copies the
        /// string into the text block, and a null value clears it.
        /// </summary>
        public virtual void OnTextChanged(string text)
        {
            textBlock.Text = text;
        }

        /// <summary>
        /// Exposes the text block's inline collection so callers can add formatted runs instead of
        /// plain text.
        /// </summary>
        public System.Windows.Documents.InlineCollection GetInlines()
        {
            return textBlock.Inlines;
        }

        public System.Windows.Media.ImageSource Image
        {
            get
            {
                return image.Source;
            }
            set
            {
                image.Source = value;
                // Visibility follows the source: assigning null hides the icon, and assigning an
                // image shows it again.
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(image.Source != null, image);
            }
        }

        /// <summary>
        /// These accessors change the Image element's size, overriding the 16 by 16 set in the
        /// constructor.
        /// </summary>
        public double GetIconWidth()
        {
            return image.Width;
        }
        public void SetIconWidth(double width)
        {
            image.Width = width;
        }

        public double GetIconHeight()
        {
            return image.Height;
        }
        public void SetIconHeight(double height)
        {
            image.Height = height;
        }

        /// <summary>
        /// These act on the inner grid, not on the control itself, so they position the icon and
        /// text block inside the border.
        /// </summary>
        public System.Windows.HorizontalAlignment GetHorizontalAlignment()
        {
            return ContentGrid.HorizontalAlignment;
        }
        public void SetHorizontalAlignment(System.Windows.HorizontalAlignment alignment)
        {
            ContentGrid.HorizontalAlignment = alignment;
        }

        public System.Windows.VerticalAlignment GetVerticalAlignment()
        {
            return ContentGrid.VerticalAlignment;
        }
        public void SetVerticalAlignment(System.Windows.VerticalAlignment alignment)
        {
            ContentGrid.VerticalAlignment = alignment;
        }
        public virtual string Text
        {
            get
            {
                return (string)(GetValue(TextProperty));
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Static callback required by the dependency property system. The cast is valid because
        /// the property is registered with this type as owner. A non-string value arrives as null
        /// through "as".
        /// </summary>
        private static void OnTextPropertyChanged(System.Windows.DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            ImageTextControl control = (ImageTextControl)(sender);
            control.OnTextChanged(args.NewValue as string);
        }

        private void OnCopyClick(object sender, System.Windows.RoutedEventArgs args)
        {
            // Copies the Text property value. Inlines added through GetInlines are not part of it.
            Morph.Util.ClipboardHelper.Copy(this.Text, this);
        }

        public System.Windows.Controls.Button AddButton(string text, double? width, double topMargin, System.Windows.HorizontalAlignment alignment, System.Windows.RoutedEventHandler handler)
        {
            // Adds two Auto rows so that row 1 exists below the icon and text row.
            Morph.Wpf.Common.Utils.WpfUtil.AddGridRows(ContentGrid, System.Windows.GridLength.Auto, System.Windows.GridLength.Auto);

            System.Windows.Controls.Button button = ControlFactory.CreateTextButton(text, width, 24, new System.Windows.Thickness(5, topMargin, 5, 5), new System.Windows.Thickness(5, 0, 5, 0), alignment, System.Windows.VerticalAlignment.Center, handler);
            // Places the button at column 0, row 1. The extra argument 2 matches the two columns
            // built in the constructor, so the button sits under both icon and text.
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(button, ContentGrid, 0, 1, 2);
            return button;
        }

        public System.Windows.Controls.Button AddCompactButton(string text, double? width, System.Windows.RoutedEventHandler handler)
        {
            // Each call appends one Auto column, so the new button lands to the right of every
            // earlier column.
            ContentGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = System.Windows.GridLength.Auto });

            System.Windows.Controls.Button button = ControlFactory.CreateTextButton(text, width, 24, new System.Windows.Thickness(10, 5, 5, 5), new System.Windows.Thickness(5, 0, 5, 0), System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Center, handler);
            // Count - 1 is the column just added. For example, on a fresh control the count
            // becomes 3, so the button goes in column 2, row 0.
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(button, ContentGrid, ContentGrid.ColumnDefinitions.Count - 1, 0);
            return button;
        }

        public Morph.Controls.ImageButton AddImageButton(System.Windows.Media.ImageSource buttonImage, string toolTip, double? width, double? height, System.Windows.Thickness? margin, System.Windows.Thickness? padding, System.Windows.RoutedEventHandler handler, bool styled)
        {
            ContentGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = System.Windows.GridLength.Auto });

            // A null margin falls back to 5 on every side. A padding of null is passed through
            // unchanged.
            if (margin == null)
            {
                margin = new System.Windows.Thickness(5);
            }

            // The icon is fixed at 16 by 16 inside the button. When styled is false, the style
            // argument is null.
            Morph.Controls.ImageButton button = ControlFactory.CreateImageButton(buttonImage, toolTip, width, height, 16, 16, margin, padding, null, true, System.Windows.HorizontalAlignment.Right, System.Windows.VerticalAlignment.Center, styled ? ResourceStrings.GetString(-1182741838) : null, null, handler);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(button, ContentGrid, ContentGrid.ColumnDefinitions.Count - 1, 0);
            return button;
        }

        public void AddCopyButton(System.Windows.Thickness? margin, bool styled)
        {
            // Builds a 24 by 24 image button with zero padding whose click copies Text, as in
            // OnCopyClick.
            this.AddImageButton(IconLoader.GetImage(ResourceStrings.GetString(-1182741884)), ResourceStrings.GetString(-1182743231), 24, 24, margin, new System.Windows.Thickness(0), OnCopyClick, styled);
        }

        public bool HasText()
        {
            // Checks the text block's own Text, which the base OnTextChanged keeps equal to the
            // Text property.
            return !string.IsNullOrEmpty(textBlock.Text);
        }
    }
}
