/*
 * Lets the user turn the news feature on or off. The checkbox starts from the global setting.
 * Saving writes it back, then shows or hides the news manager only when the value actually
 * changed.
 */
using System;
using System.Windows;

namespace App.Views {
    internal sealed partial class NewsSettingsDialog : DialogWindowBase {
        public NewsSettingsDialog() {
            InitializeComponent();
            this.InitializeData();
        }
        private void InitializeData() {
            NewsText.Text = StringResources.Get(1620404316);
            EnableNewsCheckBox.IsChecked = AppContext2.GlobalSettings().EnableNews;
        }
        public void SaveSettings() {
            // Computed before the setting is overwritten; afterwards both would be false. Example:
            // setting false, box checked gives toEnable true, so Show runs.
            Boolean toEnable = !AppContext2.GlobalSettings().EnableNews && EnableNewsCheckBox.IsChecked.Value;
            Boolean toDisable = AppContext2.GlobalSettings().EnableNews && !EnableNewsCheckBox.IsChecked.Value;
            AppContext2.GlobalSettings().EnableNews = EnableNewsCheckBox.IsChecked.Value;
            if (toEnable) {
                AppContext2.NewsManager().Show();
            }
            else if (toDisable) {
                AppContext2.NewsManager().Hide();
            }
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }
        private void ApplyButton_Click(Object sender, RoutedEventArgs e) {
            this.SaveSettings();
        }
        public static Boolean ShowNewsSettings() {
            NewsSettingsDialog window = new NewsSettingsDialog();
            Boolean? answer = window.ShowDialog();
            // Closing without saving yields false or null, both reported as false.
            return answer == true;
        }
    }
}
