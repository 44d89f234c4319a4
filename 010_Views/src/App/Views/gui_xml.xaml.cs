using System.Windows;

namespace App.Views {

    internal sealed class BorderedImageView : ImageViewBase {
        
        public BorderedImageView() {
									
			Image = ImageResources.inb(ResourceStrings.bcp(1620414110));
			// FindResource throws when the key is missing, so the shared styles must already be
			// loaded before this view is constructed.
			vir.Background = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.bcp(1620416795));
			vir.BorderBrush = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.bcp(1620416769));
			vir.BorderThickness = new System.Windows.Thickness(1);
			vir.Padding = new System.Windows.Thickness(5);
		}

    }
}
