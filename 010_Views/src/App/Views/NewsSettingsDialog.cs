/*
 * Shows the news opt-in setting in a dialog. On OK, the checkbox value is stored in AppShell
 * settings, and the news feed is subscribed or unsubscribed only when the value actually changes.
 */
namespace App.Views {
using System;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for NewsSettingsDialog.xaml
/// </summary>
internal sealed partial class NewsSettingsDialog : DialogWindowBase 
{
	public NewsSettingsDialog() 
	{
		this.InitializeComponent();

        this.LoadSettings();
	}

    private void LoadSettings() 
    {
        this.MessageBox.Text = "dje_zMS43AX7DRVX797ZVRUDKQ96DAELB6DMDA_ejd " + Morph.CSContracts.Util.WpfUtil.GetApplicationDisplayName() + " 5.0?";
        this.EnableNewsCheckBox.IsChecked = AppShell.GetSettings().EnableNews;
    }

    public void ApplyNewsSetting() 
	{
        // Both flags compare the stored value with the checkbox before the setting is overwritten
        // below. For example, stored true with the box cleared gives disable, and an unchanged
        // value gives neither.
        var enable = !AppShell.GetSettings().EnableNews && this.EnableNewsCheckBox.IsChecked.Value;
        var disable = AppShell.GetSettings().EnableNews && !this.EnableNewsCheckBox.IsChecked.Value;
        AppShell.GetSettings().EnableNews = this.EnableNewsCheckBox.IsChecked.Value;
        if (enable) 
        {
            AppShell.GetNewsFeed().Subscribe();
        }
        else if (disable) 
        {
            AppShell.GetNewsFeed().Unsubscribe();
        }
        this.DialogResult = true;
    }

    private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) 
    {
        this.ApplyNewsSetting();
    }

    public static bool ShowNewsSettings() 
    {
        bool expected = true;
        NewsSettingsDialog dialog = new NewsSettingsDialog();
        // ShowDialog returns a nullable bool, so a dialog closed without OK yields false here.
        return dialog.ShowDialog() == expected;
    }
}
}
