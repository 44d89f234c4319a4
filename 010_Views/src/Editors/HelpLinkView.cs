using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for HelpLinkView.xaml
    /// </summary>
    internal sealed partial class HelpLinkView : UserControl
    {
        public HelpLinkView()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed help page through Launcher when the link is clicked.
            Launcher.OpenUrl("https://docs.example/pu-learning");
        }
    }
}
