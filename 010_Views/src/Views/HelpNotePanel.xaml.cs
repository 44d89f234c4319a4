/*
 * User control with a hyperlink whose click opens a fixed help page through
 * ProcessLauncher.OpenWithPrefix.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views;

internal sealed partial class HelpNotePanel : UserControl
{
    public HelpNotePanel()
    {
        InitializeComponent();
    }

    private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
    {
        ProcessLauncher.OpenWithPrefix("https://docs.example/help_job_setup.htm", null);
    }
}
