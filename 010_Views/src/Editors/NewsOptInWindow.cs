/*
 * Dialog that shows a fixed message and a checkbox loaded from the news setting. On OK it stores
 * the checkbox state in the settings and calls the news service only when that state has changed.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Commands;
using Morph.Engine;

namespace Editors
{
    internal sealed partial class NewsOptInWindow : DialogWindowBase
    {
        public NewsOptInWindow()
        {
            InitializeComponent();
            LoadSettings();
        }

        private void LoadSettings()
        {
            messageBox.Text = ".email credentials validated";
            newsCheckBox.IsChecked = AppHost.GetSettings().EnableNews;
        }

        public void SaveSettings()
        {
            // Both flags are computed from the old setting before the next line overwrites it. An
            // old false with a checked box gives subscribe, an old true with an unchecked box
            // gives unsubscribe, and an unchanged state calls neither.
            bool subscribe = !AppHost.GetSettings().EnableNews && newsCheckBox.IsChecked.Value;
            bool unsubscribe = AppHost.GetSettings().EnableNews && !newsCheckBox.IsChecked.Value;
            AppHost.GetSettings().EnableNews = newsCheckBox.IsChecked.Value;
            if (subscribe)
            {
                AppHost.GetNewsService().Subscribe();
            }
            else if (unsubscribe)
            {
                AppHost.GetNewsService().Unsubscribe();
            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        public static bool ShowOptInDialog()
        {
            bool expected = true;
            NewsOptInWindow window = new NewsOptInWindow();
            bool? result = window.ShowDialog();
            // True only when the dialog ended with a result of true. Closing it any other way
            // yields false or null, and both map to false here.
            return result.GetValueOrDefault() == expected && result.HasValue;
        }
    }
}
