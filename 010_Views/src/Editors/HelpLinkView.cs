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
            // Opens a fixed help page through ProcessLauncher when the link is clicked.
            ProcessLauncher.OpenTarget("https://docs.example/pu-learning", this);
        }
    }
}
