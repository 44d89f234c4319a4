using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for Parts_ErrorBox.xaml
    /// </summary>
    internal sealed partial class Parts_ErrorBox : Window
    {
        private List<string> _lines;

        /// <summary>
        /// Creates a new Parts_ErrorBox.
        /// </summary>
        public Parts_ErrorBox()
        {
            InitializeComponent();

            // Owner is the main window, so the box stays in front of it and centres on it if the
            // startup location is set to the owner.
            Owner = global::AppServices.GetMainWindow();
            Icon = global::AppServices.GetLogoIcon();
            Loaded += new RoutedEventHandler(Window_Loaded);
            // The wrap widths are recalculated on every resize so text follows the window width.
            SizeChanged += (sender, e) => { UpdateLabelMeasures(); };
        }

        /// <summary>
        /// Gets the lines that this window is to show.
        /// </summary>
        /// <returns>The lines that this window is to show.</returns>
        public List<string> GetLines()
        {
            return _lines;
        }

        /// <summary>
        /// Sets the lines that this window is to show.
        /// </summary>
        /// <param name="value">The lines that this window is to show.</param>
        public void SetLines(List<string> value)
        {
            _lines = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Disable the minimize button in the window's title bar.
            WpfUtil.RemoveWindowMinimizeButton(this);

            // Initialize UI
            this.InitializeUi();
        }

        /// <summary>
        /// Initializes the user interface for this error window.
        /// </summary>
        private void InitializeUi()
        {
            // Clear existing controls
            this.lineGrid.RowDefinitions.Clear();        
            // Clearing first lets the grid be rebuilt without leftover rows from an earlier load.
            this.lineGrid.Children.Clear();        

            // Assemble message
            for (int i = 0; i <= this.GetLines().Count - 1; i++)
            {
                // Add row definition
                this.lineGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        
                // Create image
                Image image = new Image() { Source = global::AppServices.GetErrorImage(), Width = 16, Height = 16, Margin = new Thickness(5), VerticalAlignment = VerticalAlignment.Top };

                // Create text.
                TextBlock textBlock = new TextBlock(){ TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5), Text = this.GetLines()[i], VerticalAlignment = VerticalAlignment.Top };
        
                // Add the image and text to the grid.
                WpfUtil.AddToGrid(image, this.lineGrid, 0, i, 1, 1);
                // Column 0 holds the 16-pixel icon and column 1 the text, with one row per line;
                // an empty list gives an empty grid.
                WpfUtil.AddToGrid(textBlock, this.lineGrid, 1, i, 1, 1);
            }

            // Called after the rows are built so the new text blocks get a width; ActualWidth may
            // still be 0 before layout.
            UpdateLabelMeasures();
        }

        /// <summary>
        /// Updates the label measures in this window.
        /// </summary>
        private void UpdateLabelMeasures()
        {
            foreach (TextBlock Label in this.lineGrid.Children.OfType<TextBlock>())
            {
                // The 40 pixels leave room for the icon column: 16 wide plus 5 margin on each side
                // is 26. For a grid width of 500, the text wraps at 460.
                Label.MaxWidth = this.lineGrid.ActualWidth - 40;
            }
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Build the message
            foreach (string line in GetLines())
            {
                // AppendLine adds a line break after every line, including the last one.
                stringBuilder.AppendLine(line);
            }

            // Copy it to the clipboard
            ClipboardHelper.SetText(stringBuilder.ToString());
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Shows the error window for the provided set of lines.
        /// </summary>
        /// <param name="lines">The set of lines to show.</param>
        public static void ShowLines(List<string> lines)
        {
            // Declare Parts_ErrorBox.
            Parts_ErrorBox window = new Parts_ErrorBox();

            // Initialize window.
            window.SetLines(lines);

            // Show window.
            window.ShowDialog();
        }
    }
}
