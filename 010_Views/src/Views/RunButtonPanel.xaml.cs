using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A panel with a button that opens a fixed target.
    /// </summary>
    internal sealed partial class RunButtonPanel : UserControl
    {
        public RunButtonPanel()
        {
            InitializeComponent();
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            // No further argument is given, so the same target opens on every click.
            ProcessLauncher.OpenTarget(ResourceStrings.ResolveString(548420715), null);
        }
    }
}
