/*
 * Shows Morph.Global.Icon inside a bordered box whose background and border brushes are looked up
 * as resources.
 */
using Morph.Controls;

namespace Editors {
    internal sealed class IconHeaderControl : IconLabel {
        public IconHeaderControl() {
            this.Image = Morph.Global.Icon;
            this.ContentBorder.Background          = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.ade(-272431823));
            this.ContentBorder.BorderBrush         = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.ade(-272431829));
            this.ContentBorder.BorderThickness = new System.Windows.Thickness(1);
            this.ContentBorder.Padding         = new System.Windows.Thickness(5);
        }
    }
}
