/*
 * A user control that shows a 16x16 image beside wrapping text in a two-column grid inside a
 * border, and can grow extra buttons. Each change to the Text dependency property is passed
 * through the virtual SetText into the text block, so subclasses can change how text is displayed.
 * GetInlines exposes the text block's inlines for rich content. AddButton and AddImageButton
 * append auto-width columns to the right of row 0, while AddButtonRow adds rows underneath. The
 * copy button copies the Text property to the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Controls;
using Morph.Launcher.Properties;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace App
{
    internal class ImageTextPanel : UserControl
    {
        /// <summary>
        /// Defaults to null, and every change is routed to SetText through OnTextPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ImageTextPanel),
                 new UIPropertyMetadata (null, OnTextPropertyChanged));


        private readonly Image image;
        private readonly TextBlock textBlock;
        /// <summary>
        /// Protected so subclasses can add their own rows, columns or children to the layout.
        /// </summary>
        protected Grid LayoutGrid;
        protected Border ContentBorder;

        public ImageTextPanel()
        {
            ContentBorder = new Border();
            LayoutGrid = new Grid();
            // Column 0 is sized to the image, and column 1 takes all remaining width for the text.
            WpfUtil.AddGridColumns(LayoutGrid, GridLength.Auto, new GridLength(1, GridUnitType.Star));

            // The 5-pixel left margin keeps the text from touching the image.
            textBlock = ControlFactory.TextBlock(string.Empty,
                new Thickness(5, 0, 0, 0),
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                true,
                true,
                false);

            // Caps the text at 200 device-independent pixels tall, however much it wraps.
            textBlock.MaxHeight = 200;

            // The image starts without a source; the Image property assigns one later.
            image = ControlFactory.Image(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center);
            WpfUtil.AddToGrid(image, LayoutGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(textBlock, LayoutGrid, 1, 0, 1, 1);
            ContentBorder.Child = LayoutGrid;
            Content = ContentBorder;
        }

        public virtual string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Changes only the displayed text, not the Text property, so calling it directly leaves
        /// HasText and the copy button reading different values.
        /// </summary>
        public virtual void SetText(string newText)
        {
            textBlock.Text = newText;
        }

        private static void OnTextPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered with ImageTextPanel as its owner, so this cast holds for
            // this type and its subclasses.
            var textBox = (ImageTextPanel)dependencyObject;
            textBox.SetText(e.NewValue as string);
        }

        public InlineCollection GetInlines()
        {
            return textBlock.Inlines;
        }

        public ImageSource Image
        {
            get { return image.Source; }
            set { image.Source = value; }
        }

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
        /// These read and set the alignment of the inner grid, not of the control itself.
        /// </summary>
        public HorizontalAlignment GetHorizontalAlignment()
        {
            return LayoutGrid.HorizontalAlignment;
        }

        public void SetHorizontalAlignment(HorizontalAlignment horizontalAlignment)
        {
            LayoutGrid.HorizontalAlignment = horizontalAlignment;
        }

        public VerticalAlignment GetVerticalAlignment()
        {
            return LayoutGrid.VerticalAlignment;
        }

        public void SetVerticalAlignment(VerticalAlignment verticalAlignment)
        {
            LayoutGrid.VerticalAlignment = verticalAlignment;
        }


        /// <summary>
        /// The first call adds two auto rows and places the button in row 1 across both starting
        /// columns; a later call adds one row and places its button there.
        /// </summary>
        public Button AddButtonRow(string content, double? width, double topMargin, HorizontalAlignment horizontalAlignment, RoutedEventHandler action)
        {
            // Row 0 holds the image and text and has no row definition until the first call, so
            // that call must create it too. For example, the first call gives rows 0 and 1 and
            // places the button in row 1, and a second call adds row 2.
            if (LayoutGrid.RowDefinitions.Count == 0)
                WpfUtil.AddGridRows(LayoutGrid, GridLength.Auto, GridLength.Auto);
            else
                WpfUtil.AddGridRows(LayoutGrid, GridLength.Auto);
            var button = ControlFactory.Button(content, width, 24, new Thickness(5, topMargin, 5, 5), new Thickness(5, 0, 5, 0), horizontalAlignment, VerticalAlignment.Center, action);
            // A span of 2 covers the image and text columns but not any button columns added by
            // AddButton.
            WpfUtil.AddToGrid(button, LayoutGrid, 0, LayoutGrid.RowDefinitions.Count - 1, 2, 1);
            return button;
        }

        public Button AddButton(string content, double? width, RoutedEventHandler action)
        {
            // Each call appends a column, and the button goes into that new last column in row 0;
            // on a fresh panel the first button lands in column 2.
            LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var button = ControlFactory.Button(content, width, 24, new Thickness(10, 5, 5, 5), new Thickness(5, 0, 5, 0), HorizontalAlignment.Right, VerticalAlignment.Center, action);
            WpfUtil.AddToGrid(button, LayoutGrid, LayoutGrid.ColumnDefinitions.Count - 1, 0, 1, 1);
            return button;
        }

        public ImageButton AddImageButton(
           ImageSource image, string tooltip,
            double? width, double? height,
            Thickness? margin, Thickness? imageMargin,
            RoutedEventHandler action, bool addImageTextSpace)
        {
            LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // When no margin is given, the default is 5 on all sides.
            if (!margin.HasValue)
            {
                margin = new Thickness(5);
            }
            var button = ControlFactory.ImageButton(
                image,
                tooltip,
                width,
                height,
                16,
                16,
                margin,
                imageMargin,
                null,
                true,
                HorizontalAlignment.Right,
                VerticalAlignment.Center,
                addImageTextSpace ? Strings.ValueTextBox_ButtonMarginForImage : null,
                null,
                action);
            WpfUtil.AddToGrid(button, LayoutGrid, LayoutGrid.ColumnDefinitions.Count - 1, 0, 1, 1);
            return button;
        }


        public void AddCopyButton(Thickness? margin, bool addImageTextSpace)
        {
            // The copy button is 24x24, with a 16x16 icon and no image margin.
            AddImageButton(Icons.Copy_16, Strings.CopyToClipboard, 24, 24, margin, new Thickness(0), OnCopyButtonClicked, addImageTextSpace);
        }

        public bool HasText()
        {
            // Checks the text block, so it reflects both the Text property and direct SetText
            // calls.
            return !string.IsNullOrEmpty(textBlock.Text);
        }

        private void OnCopyButtonClicked(object sender, RoutedEventArgs e)
        {
            // Copies the Text dependency property, not the text block's contents.
            ClipboardHelper.Copy(Text, this);
        }
    }
}
