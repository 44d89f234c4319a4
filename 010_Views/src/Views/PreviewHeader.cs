namespace Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.Wpf.Common.Utils;


    /// <summary>
    /// The header of the file task windows: an image strip on the left, a text and a detail text
    /// (a path or a name) on the right. The windows fill it at load, show their status messages in
    /// it, and reset its images when the task starts and the progress panel takes over.
    /// </summary>
    internal sealed class PreviewHeader : System.Windows.Controls.Grid {

        private readonly StackPanel imagePanel;

        private readonly TextBlock textBlock;

        private readonly TextBlock detailBlock;

        public PreviewHeader() {
            WpfUtil.AddGridColumns(this, System.Windows.GridLength.Auto, new System.Windows.GridLength(1, System.Windows.GridUnitType.Star));
            WpfUtil.AddGridRows(this, System.Windows.GridLength.Auto, System.Windows.GridLength.Auto);
            this.imagePanel = new StackPanel() {
                    Orientation = Orientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center};
            WpfUtil.AddToGrid(this.imagePanel, this, 0, 0, 1, 2);
            this.textBlock = new TextBlock() {
                    Margin = new Thickness(5, 0, 0, 0),
                    TextWrapping = TextWrapping.Wrap};
            WpfUtil.AddToGrid(this.textBlock, this, 1, 0, 1, 1);
            this.detailBlock = new TextBlock() {
                    Margin = new Thickness(5, 0, 0, 0),
                    TextTrimming = TextTrimming.CharacterEllipsis};
            WpfUtil.AddToGrid(this.detailBlock, this, 1, 1, 1, 1);
        }

        /// <summary>
        /// Sets both texts; an empty detail hides its line. Callable from the task's threads: the
        /// update runs on the UI thread.
        /// </summary>
        public void SetTexts(string text, string detail) {
            Dispatcher.Invoke((Action)(() => {
                this.textBlock.Text = text;
                this.detailBlock.Text = detail;
                this.detailBlock.Visibility = string.IsNullOrEmpty(detail) ? Visibility.Collapsed : Visibility.Visible;
            }));
        }

        /// <summary>
        /// Shows the named image <paramref name="count"/> times side by side, in place of what the
        /// strip showed before.
        /// </summary>
        public void ShowImages(string imageName, int count) {
            ImageSource image = ResourceLoader.GetImage(imageName);
            this.imagePanel.Children.Clear();
            for (int i = 0; i < count; i++) {
                this.imagePanel.Children.Add(new Image() {
                        Source = image,
                        Stretch = Stretch.None});
            }
        }

        /// <summary>
        /// Shows the one named image.
        /// </summary>
        public void SetPreviewImage(string imageName) {
            this.ShowImages(imageName, 1);
        }

        /// <summary>
        /// Clears the image strip; the texts stay.
        /// </summary>
        public void ResetPreview() {
            Dispatcher.Invoke(() => this.imagePanel.Children.Clear());
        }
    }
}
