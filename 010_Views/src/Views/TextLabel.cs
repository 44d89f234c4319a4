namespace Views {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Label without padding that exposes its content as text.
    /// </summary>
    internal sealed class TextLabel : Label {

        public TextLabel() {
            Padding = new Thickness(0d);
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Reading throws when Content is null.
        /// </summary>
        public string Text {
            get {
                return Content.ToString();
            }
            set {
                Content = value;
            }
        }
    }
}
