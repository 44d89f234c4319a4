/*
 * Shows help text in a panel whose tutorials and community links call global open actions.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
        internal sealed partial class HelpPanel : UserControl
        {
            public HelpPanel()
            {
                InitializeComponent();
            }

            public string Text
            {
                // Text is stored in the TextField control, not in a separate field, so reading
                // returns whatever the control currently shows.
                get { return TextField.Text; }
                set { TextField.Text = value; }
            }

            private void TutorialsLink_RequestNavigate(object sender, RoutedEventArgs e)
            {
                // Only the global call runs here; the event is not marked handled.
                Morph.Global.OpenTutorials();
            }

            private void CommunityLink_RequestNavigate(object sender, RoutedEventArgs e)
            {
                Morph.Global.OpenCommunity();
            }
        }
}
