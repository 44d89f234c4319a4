/*
 * Shows an icon, title and subtitle on a DragButton, passing its properties straight to the named
 * child elements and restyling them when the enabled state changes.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Logika interakcji dla klasy StatusBadge.xaml
    /// </summary>
    internal sealed partial class StatusBadge : DragButton
    {
        /// <summary>
        /// Registered with handledEventsToo set to true, so it runs even after another handler has
        /// marked the left-button press handled, and clears that flag so the press keeps routing.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) =>
            ((StatusBadge) sender)
            .AddHandler(Control.MouseLeftButtonDownEvent, new RoutedEventHandler((source, args) => args.Handled = false), true);
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IconImage.Opacity = IsEnabled ? 1.0 : 0.3;
            // FindResource throws if the looked-up key has no resource.
            TitleText.Foreground = IsEnabled ? (Brush) FindResource(ResourceStrings.Lookup(1419671708)) : (Brush) FindResource(ResourceStrings.Lookup(1419664196));
            // The subtitle reuses the title's brush so the two match.
            SubtitleText.Foreground = TitleText.Foreground;
        }

        public StatusBadge() => InitializeComponent();

        /// <summary>
        /// These properties hold no state of their own; reads and writes go to the child elements.
        /// </summary>
        public ImageSource Image { get => IconImage.Source; set { IconImage.Source = value; } }

        public string? Title { get => TitleText.Text; set { TitleText.Text = value; } }
        public string? Subtitle { get => SubtitleText.Text; set { SubtitleText.Text = value; } }
    }
}
