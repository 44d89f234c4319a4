/*
 * Builds a small panel that shows an icon beside a block of text, wrapped in a Border so
 * subclasses can style the frame. The grid starts with two columns: an Auto column for the 16x16
 * icon and a star column that takes the remaining width for the text. Callers can then add a
 * button row below the icon and text, or a button or image button in an extra Auto column on the
 * right. A copy button can be added that puts the current Text on the clipboard.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Editors
{

    /// <summary>
    /// ContentGrid and outerBorder are protected so subclasses can add to the layout or restyle the
    /// frame.
    /// </summary>
    internal class IconTextPanel : UserControl
    {
        private Image _icon;
        private TextBlock _textBlock;
        protected Grid ContentGrid;
        protected Border outerBorder;

        public IconTextPanel()
        {
            outerBorder = new Border();
            ContentGrid = new Grid();
            // Column 0 sizes to the icon and column 1 takes the rest, so long text stays beside
            // the icon and does not push it away.
            WpfUtil.AddGridColumns(ContentGrid, new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });

            _textBlock = ControlFactory.CreateTextBlock(String.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null);
            // Caps the text height at 200 so a very long message cannot make the panel grow
            // without limit.
            _textBlock.MaxHeight = 200;

            _icon = ControlFactory.CreateImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);

            // AddToGrid takes the column before the row: the icon goes in column 0 and the text in
            // column 1, both in row 0.
            WpfUtil.AddToGrid(_icon, ContentGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(_textBlock, ContentGrid, 1, 0, 1, 1);

            outerBorder.Child = ContentGrid;
            Content = outerBorder;
        }

        public virtual string Text
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }

        /// <summary>
        /// Exposes the TextBlock's inlines for formatted content; setting Text afterwards replaces
        /// whatever inlines were built here.
        /// </summary>
        public InlineCollection GetInlines()
        {
            return _textBlock.Inlines;
        }

        public ImageSource Image
        {
            get { return _icon.Source; }
            set { _icon.Source = value; }
        }

        public double IconWidth
        {
            get { return _icon.Width; }
            set { _icon.Width = value; }
        }

        public double IconHeight
        {
            get { return _icon.Height; }
            set { _icon.Height = value; }
        }

        public HorizontalAlignment ContentHorizontalAlignment
        {
            get { return ContentGrid.HorizontalAlignment; }
            set { ContentGrid.HorizontalAlignment = value; }
        }

        public Button AddButtonRow(string text, double width, HorizontalAlignment alignment, RoutedEventHandler click)
        {
            // The first call adds two Auto rows: icon and text stay in row 0, and the button spans
            // both columns in row 1. A later call adds one row and puts its button there.
            if (ContentGrid.RowDefinitions.Count == 0)
                WpfUtil.AddGridRows(ContentGrid, new GridLength[] { GridLength.Auto, GridLength.Auto });
            else
                WpfUtil.AddGridRows(ContentGrid, new GridLength[] { GridLength.Auto });

            Button button = ControlFactory.CreateButton(text, width, 24, new Thickness(5), alignment, VerticalAlignment.Center, click);
            WpfUtil.AddToGrid(button, ContentGrid, 0, ContentGrid.RowDefinitions.Count - 1, 2, 1);

            return button;
        }

        public Button AddButton(string text, double width, RoutedEventHandler click)
        {
            // Adds a third Auto column, index 2, to the right of the text, and the button is
            // placed in that column in row 0.
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Button button = ControlFactory.CreateButton(text, width, 24, new Thickness(5), HorizontalAlignment.Right, VerticalAlignment.Center, click);
            WpfUtil.AddToGrid(button, ContentGrid, 2, 0, 1, 1);

            return button;
        }

        public ImageButton AddImageButton(ImageSource image, string toolTip, double width, double height, Thickness? padding, RoutedEventHandler click)
        {
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            ImageButton button = ControlFactory.CreateImageButton(image, toolTip, width, height, 16, 16, new Thickness(5), padding, HorizontalAlignment.Right, VerticalAlignment.Center, null, click);
            WpfUtil.AddToGrid(button, ContentGrid, 2, 0, 1, 1);

            return button;
        }

        public void AddCopyButton()
        {
            // The handler reads Text when it is clicked, so it copies the current value, including
            // a subclass override of Text.
            AddImageButton(ImageSourceLoader.Load(FolderIcons.Copy), LanguageManager.Gm(this, LanguageKeys.TOOLTIP_COPY_TO_CLIPBOARD), 24, 24, new Thickness(0), (o, e) =>
            {
                ClipboardHelper.SetText(Text);
            });
        }
    }

}
