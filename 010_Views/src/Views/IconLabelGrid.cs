/*
 * Builds a two-column row with a 16 by 16 rectangle on the left and a text label filling the
 * remaining width. Both are created once in the constructor, and afterwards only the rectangle's
 * brush and the label's text are changed through the public members.
 */
namespace Views{
    
    
    /// <summary>
    /// Represents a &lt;Rectangle&gt; and a &lt;TextBlock&gt; side by side.
    /// </summary>
    internal sealed class IconLabelGrid : System.Windows.Controls.Grid {
        
        private readonly System.Windows.Shapes.Rectangle icon;
        
        private readonly EllipsisTextBlock label;
        
        public IconLabelGrid() {
            // The first column is Auto, so it shrinks to the 16-pixel rectangle, and the one-star
            // second column gives all leftover width to the label.
            Morph.Wpf.Common.Utils.WpfUtil.AddGridColumns(this, new System.Windows.GridLength[] {
                        System.Windows.GridLength.Auto,
                        new System.Windows.GridLength(1, System.Windows.GridUnitType.Star)});
            System.Windows.Shapes.Rectangle rec = new System.Windows.Shapes.Rectangle();
            rec.Width = 16;
            rec.Height = 16;
            this.icon = rec;
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.icon, this, 0, 0, 1, 1);
            // The 5-unit left margin keeps the text from touching the icon.
            this.label = ControlFactory.CreateTextLabel(string.Empty, new System.Windows.Thickness(5, 0, 0, 0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, false, true, false, default(System.Nullable<double>));
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.label, this, 1, 0, 1, 1);
        }
        
        public string Text {
            get {
                return this.label.Text;
            }
            set {
                this.label.Text = value;
            }
        }
        
        public System.Windows.Media.Brush GetIconFill() {
            return this.icon.Fill;
        }
        
        public void SetIconFill(System.Windows.Media.Brush value) {
            this.icon.Fill = value;
        }
    }
}
