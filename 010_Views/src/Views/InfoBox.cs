/*
 * A content control preset as an info panel: it shows the application's info image and a bordered
 * content area. The background and border brushes come from named resources, with a border
 * thickness of 1 and padding of 5.
 */
namespace Views {
    using System;
    
    internal sealed class InfoBox : ImageContentControl {
        public InfoBox() {
            this.Image = AppContext.GetInfoImage();
            this.ContentBorder.Background = ((System.Windows.Media.Brush)(this.FindResource("dje_qHBM2SCQV39B932QP9PQLRVKJZW7ZFQ3KG68XVW3BF55EH9W8Q7DK_ejd")));
            this.ContentBorder.BorderBrush = ((System.Windows.Media.Brush)(this.FindResource("dje_qJD35FGEC5ZUNC975N3CG7FJCRDQJTH2P69CE7EPL9NTKFW8LA6Z6Q_ejd")));
            this.ContentBorder.BorderThickness = new System.Windows.Thickness(1);
            this.ContentBorder.Padding = new System.Windows.Thickness(5);
        }
    }
}
