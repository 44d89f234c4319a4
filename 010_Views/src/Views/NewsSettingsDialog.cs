/*
 * Shows a message and a checkbox that toggles the news setting. On OK, it saves the setting and
 * starts or stops the news service only when the value actually changes.
 */
namespace Views;

using Morph.CSContracts;
using System.Windows;
using System.Windows.Controls;

internal sealed partial class NewsSettingsDialog : DialogWindow
{
    public NewsSettingsDialog()
    {
        this.InitializeComponent();
        LoadSettings();
    }

    private void LoadSettings()
    {
        this.MessageTextBox.Text = ResourceStrings.Lookup(1419721441);
        this.NewsCheckBox.IsChecked = new bool?(AppServices.GetSettings().EnableNews);
    }

    public void SaveSettings()
    {
        // The two flags capture the transition before the setting is overwritten: off to on starts
        // the service, on to off stops it, and no change leaves it alone.
        bool flag = !AppServices.GetSettings().EnableNews && this.NewsCheckBox.IsChecked.Value;
        bool flag2 = AppServices.GetSettings().EnableNews && !this.NewsCheckBox.IsChecked.Value;
        AppServices.GetSettings().EnableNews = this.NewsCheckBox.IsChecked.Value;
        if (flag)
        {
            AppServices.GetNewsService().Start();
        }
        else if (flag2)
        {
            AppServices.GetNewsService().Stop();
        }
        // Setting DialogResult to true closes the modal dialog.
        base.DialogResult = new bool?(value: true);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        this.SaveSettings();
    }

    public static bool ShowNewsSettings()
    {
        bool value = true;
        // ShowDialog returns a nullable bool, so a cancel or close (false or null) yields false.
        return new NewsSettingsDialog().ShowDialog() == value;
    }
}
