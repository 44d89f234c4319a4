/*
 * A user control that shows a 16×16 icon beside a text block in a two-column grid inside a border.
 * The displayed text follows the Title dependency property, exposed as Text, through a change
 * callback that calls the virtual SetLabelText. The Add methods grow the same grid: AddButtonRow
 * adds rows below the content, and AddButtonColumn and AddImageButton append Auto columns to its
 * right. AddIconButton uses that mechanism for a button whose click copies Text to the clipboard.
 * Grid and border are protected so derived panels can extend the layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts.Util;
using Morph.Util;

namespace App.Dialogs
{
    /// <summary>
    /// Display Text with image (left side, for example information icon)
    /// </summary>
    internal class ImageTextPanel : UserControl
    {
        readonly Image iconImage;
        readonly TextBlock titleTextBlock;
        /// <summary>
        /// Column 0 holds the icon and column 1 the text; the button methods append further columns
        /// and rows to this same grid.
        /// </summary>
        protected Grid grid;
        protected Border border;

        public ImageTextPanel()
        {
            border = new Border();

            grid = new Grid();
            // The icon column sizes to the image, and the star column gives the text all remaining
            // width.
            WpfUtil.AddGridColumns( grid, GridLength.Auto, new GridLength( 1, GridUnitType.Star ) );

            // The left margin of 5 separates the text from the icon, and MaxHeight caps long text
            // at 200.
            titleTextBlock = ControlFactory.CreateTextBlock( string.Empty, new Thickness( 5, 0, 0, 0 ), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null );
            titleTextBlock.MaxHeight = 200;

            // Starts empty at 16×16; Image, IconWidth and IconHeight change it later.
            iconImage = ControlFactory.CreateImage( null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null );

            WpfUtil.AddToGrid(iconImage, grid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(titleTextBlock, grid, 1, 0, 1, 1);

            border.Child = grid;

            Content = border;
        }

        /// <summary>
        /// Title reaches the text block only through this callback; calling SetLabelText directly
        /// changes the shown text without changing Title, so Text and HasText can disagree.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register( "Title",
            typeof( string ), typeof( ImageTextPanel ),
            new UIPropertyMetadata( null, (s, e) =>
            {
                ( (ImageTextPanel)s ).SetLabelText( e.NewValue as string );
            } ) );
        public virtual void SetLabelText( string value )
        {
            titleTextBlock.Text = value;
        }
        /// <summary>
        /// Editing these inlines changes the displayed text but not Title, so Text and the copy
        /// button do not see it.
        /// </summary>
        public InlineCollection GetInlines()
        {
            return titleTextBlock.Inlines;
        }

        public ImageSource Image
        {
            get { return iconImage.Source; }
            set { iconImage.Source = value; }
        }

        public double IconWidth
        {
            get { return iconImage.Width; }
            set { iconImage.Width = value; }
        }
        public double IconHeight
        {
            get { return iconImage.Height; }
            set { iconImage.Height = value; }
        }
        public HorizontalAlignment ContentHorizontalAlignment
        {
            get { return grid.HorizontalAlignment; }
            set { grid.HorizontalAlignment = value; }
        }
        public VerticalAlignment GetContentVerticalAlignment()
        {
            return grid.VerticalAlignment;
        }
        public void SetContentVerticalAlignment( VerticalAlignment value )
        {
            grid.VerticalAlignment = value;
        }

        #region other controls

        /// <summary>
        /// The first call adds two Auto rows and places the button in row 1 spanning both the icon
        /// and text columns; a later call adds one row and places its button there.
        /// </summary>
        public Button AddButtonRow( string buttonText, double? maxButtonWidth, double buttonMarginTop, HorizontalAlignment alignment, RoutedEventHandler clickHandler )
        {
            // Icon and text sit in row 0, which only becomes a separate row once rows are defined;
            // hence two rows on the first call. For example, the first call gives 2 rows with the
            // button in row 1, and the second gives 3 rows with the button in row 2.
            if ( grid.RowDefinitions.Count == 0 )
                WpfUtil.AddGridRows( grid, GridLength.Auto, GridLength.Auto );
            else
                WpfUtil.AddGridRows( grid, GridLength.Auto );

            Button btn = ControlFactory.CreateButton(
                buttonText, maxButtonWidth, 24,
                new Thickness( 5, buttonMarginTop, 5, 5 ),
                new Thickness( 5, 0, 5, 0 ),
                alignment, VerticalAlignment.Center,
                clickHandler
            );

            // Column 0, last row, column span 2, row span 1.
            WpfUtil.AddToGrid( btn, grid, 0, grid.RowDefinitions.Count - 1, 2, 1 );

            return btn;
        }
        public Button AddButtonColumn( string text, double? maxButtonWidth, RoutedEventHandler handler )
        {
            // Each call appends an Auto column and puts the button in row 0 of it; after the
            // constructor's two columns, the first added button lands in column 2. A button row
            // added earlier spans only columns 0–1, not these new columns.
            grid.ColumnDefinitions.Add( new ColumnDefinition() { Width = GridLength.Auto } );

            var button = ControlFactory.CreateButton( text, maxButtonWidth,
                24,
                new Thickness( 10, 5, 5, 5 ), new Thickness( 5, 0, 5, 0 ),
                HorizontalAlignment.Right, VerticalAlignment.Center,
                handler );

            WpfUtil.AddToGrid( button, grid, grid.ColumnDefinitions.Count - 1, 0, 1, 1 );

            return button;
        }
        public ImageButton AddImageButton(
            ImageSource imageSource, string toolTipText, double? desiredWidth, double? desiredHeight,
            Thickness? buttonMargin, Thickness? buttonPadding,
            RoutedEventHandler handler, bool isFocusable )
        {
            grid.ColumnDefinitions.Add( new ColumnDefinition() { Width = GridLength.Auto } );

            // When no margin is given, the button gets a uniform margin of 5.
            if ( !buttonMargin.HasValue ) buttonMargin = new Thickness( 5 );
            var button = ControlFactory.CreateImageButton(
                imageSource, toolTipText, desiredWidth, desiredHeight,
                16, 16,
                buttonMargin, buttonPadding,
                null,
                true,
                HorizontalAlignment.Right, VerticalAlignment.Center,
                isFocusable ? "0,0,5,0" : null,
                null,
                handler );
            WpfUtil.AddToGrid( button, grid, grid.ColumnDefinitions.Count - 1, 0, 1, 1 );

            return button;
        }
        public void AddIconButton( Thickness? buttonMargin, bool isFocusable )
        {
            // The click handler copies Text, the Title value, not the text block's current
            // contents.
            AddImageButton(
                ResourceLoader.GetImage( "MenuButtonSmall.png" ),
                "Copy text to clipboard",
                24, 24,
                buttonMargin, new Thickness( 0 ),
                OnMenuButtonClick, isFocusable );
        }

        #endregion

        #region events

        /// <summary>
        /// Reads the text block itself, not Title.
        /// </summary>
        public bool HasText()
        {
            return !string.IsNullOrEmpty(titleTextBlock.Text);
        }
        public virtual string Text
        {
            get { return (string)GetValue( TitleProperty ); }
            set { SetValue( TitleProperty, value ); }
        }

        private void OnMenuButtonClick( object sender, RoutedEventArgs e )
        {
            string value = Text;

            ClipboardHelper.Copy( value, this );
        }

        #endregion
    }
}
