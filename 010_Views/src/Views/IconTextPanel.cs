/*
 * Lays out a small icon beside a text block inside a border, and lets callers add buttons below or
 * to the right of them. The grid starts with an auto-width icon column and a star-width text
 * column, both in its implicit single row. AddRowButton adds rows beneath them and AddColumnButton
 * adds a column to their right. The grid and border are protected so subclasses can reach the
 * layout, and the properties read and write straight through to the inner controls.
 */
namespace Views
{

    internal class IconTextPanel : global::System.Windows.Controls.UserControl
    {

        private global::System.Windows.Controls.Image iconImage;

        private global::System.Windows.Controls.TextBlock textBlock;

        /// <summary>
        /// Shared with subclasses; the row and column definitions the button methods add here
        /// decide where later buttons land.
        /// </summary>
        protected global::System.Windows.Controls.Grid contentGrid;

        protected global::System.Windows.Controls.Border contentBorder;

        public IconTextPanel()
        {
            this.contentBorder = new global::System.Windows.Controls.Border();
            this.contentGrid = new global::System.Windows.Controls.Grid();

            // Column 0 takes the icon's width and column 1 takes the rest, so the text fills the
            // space to the right of a fixed-size icon.
            global::Morph.CSContracts.Util.WpfUtil.AddGridColumns(this.contentGrid, new global::System.Windows.GridLength[]
                    {
                                    global::System.Windows.GridLength.Auto,
                                    new global::System.Windows.GridLength(1, global::System.Windows.GridUnitType.Star)
                    });
            this.textBlock = ControlFactory.CreateTextBlock(string.Empty, new global::System.Windows.Thickness(5, 0, 0, 0), global::System.Windows.HorizontalAlignment.Stretch, global::System.Windows.VerticalAlignment.Center, true, true);
            // Caps the text block at 200 device-independent pixels so long text cannot make the
            // panel grow without limit.
            this.textBlock.MaxHeight = 200;
            this.iconImage = new global::System.Windows.Controls.Image
            {
                Width = 16,
                Height = 16
            };
            // Icon and text both go into row 0, the grid's one implicit row while no row
            // definitions exist.
            global::Morph.CSContracts.Util.WpfUtil.AddToGrid(this.iconImage, this.contentGrid, 0, 0, 1, 1);
            global::Morph.CSContracts.Util.WpfUtil.AddToGrid(this.textBlock, this.contentGrid, 1, 0, 1, 1);
            this.contentBorder.Child = this.contentGrid;
            this.Content = this.contentBorder;
        }

        public virtual string Text
        {
            get
            {
                return this.textBlock.Text;
            }
            set
            {
                this.textBlock.Text = value;
            }
        }

        public global::System.Windows.Media.ImageSource Image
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

        public global::System.Windows.HorizontalAlignment GridHorizontalAlignment
        {
            get
            {
                return this.contentGrid.HorizontalAlignment;
            }
            set
            {
                this.contentGrid.HorizontalAlignment = value;
            }
        }

        /// <summary>
        /// The first call adds two auto rows, so the text sits in row 0 and the button in row 1
        /// spanning both columns, centred under icon and text; later calls add one row each and
        /// place their button in it.
        /// </summary>
        public global::System.Windows.Controls.Button AddRowButton(string text, double width, global::System.Windows.RoutedEventHandler click)
        {
            // The count is checked before adding: on the first call the implicit row has no
            // definition, so two are added, making the icon and text row explicit as row 0.
            global::Morph.CSContracts.Util.WpfUtil.AddGridRows(this.contentGrid, this.contentGrid.RowDefinitions.Count == 0 ? new global::System.Windows.GridLength[]
                    {
                                    global::System.Windows.GridLength.Auto,
                                    global::System.Windows.GridLength.Auto
                    } : new global::System.Windows.GridLength[] { global::System.Windows.GridLength.Auto });
            global::System.Windows.Controls.Button button = ControlFactory.CreateButton(text, width, 24, new global::System.Windows.Thickness(5), global::System.Windows.HorizontalAlignment.Center, global::System.Windows.VerticalAlignment.Center, click);
            // A span of 2 covers the icon and text columns but not a column added by
            // AddColumnButton.
            global::Morph.CSContracts.Util.WpfUtil.AddToGrid(button, this.contentGrid, 0, this.contentGrid.RowDefinitions.Count - 1, 2, 1);
            return button;
        }

        public global::System.Windows.Controls.Button AddColumnButton(string text, double width, global::System.Windows.RoutedEventHandler click)
        {
            // Adds an auto-width column and puts the button in column 2, right of the text, on row
            // 0 beside the icon and text.
            this.contentGrid.ColumnDefinitions.Add(new global::System.Windows.Controls.ColumnDefinition
            {
                Width = global::System.Windows.GridLength.Auto
            });
            global::System.Windows.Controls.Button button = ControlFactory.CreateButton(text, width, 24, new global::System.Windows.Thickness(5), global::System.Windows.HorizontalAlignment.Right, global::System.Windows.VerticalAlignment.Center, click);
            global::Morph.CSContracts.Util.WpfUtil.AddToGrid(button, this.contentGrid, 2, 0, 1, 1);
            return button;
        }
    }
}
