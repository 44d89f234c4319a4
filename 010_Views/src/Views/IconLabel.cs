/*
 * Shows a 16-by-16 rectangle as an icon beside a text box in a two-column grid: the first column
 * sizes to the icon and the second takes the remaining width. Text and the icon fill are passed
 * straight through to those two children, so the label keeps no state of its own.
 */
namespace Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Morph.Wpf.Common.Utils;
    
    
    internal sealed class IconLabel : System.Windows.Controls.Grid {
        
        private readonly System.Windows.Shapes.Rectangle iconRectangle;
        
        private readonly PathTextBox textBox;
        
        public IconLabel() {
            WpfUtil.AddGridColumns(this, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, System.Windows.GridUnitType.Star));
            this.iconRectangle = new System.Windows.Shapes.Rectangle() {
                    Width = 16d, 
                    Height = 16d};
            WpfUtil.AddToGrid(this.iconRectangle, this, 0, 0, 1, 1);
            // The text box starts empty with a left margin of 5 so the text sits clear of the
            // icon, and fills column 1 of row 0.
            this.textBox = ControlFactory.CreateTextBox(string.Empty, new System.Windows.Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
            WpfUtil.AddToGrid(this.textBox, this, 1, 0, 1, 1);
        }
        
        public string Text {
            get {
                return this.textBox.Text;
            }
            set {
                this.textBox.Text = value;
            }
        }
        
        public System.Windows.Media.Brush GetIconFill() {
            return this.iconRectangle.Fill;
        }
        
        public void SetIconFill(System.Windows.Media.Brush brush) {
            this.iconRectangle.Fill = brush;
        }
    }
}
