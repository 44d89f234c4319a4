/*
 * Shows a dialog with a single news on/off check box. On OK, the dialog saves the setting and
 * starts or stops the news service when the value changes.
 */
using System.Windows;

namespace Editors
{
    /// <summary>
    /// Interaction logic for NewsSettingsDialog.xaml
    /// </summary>
    internal sealed partial class NewsSettingsDialog : DialogWindowBase
    {
        public NewsSettingsDialog()
        {
            InitializeComponent();

            LoadSettings();
        }

        private void LoadSettings()
        {
            messageText.Text = Res.NewsSettingsDialogMessage;
            enableNewsCheck.IsChecked = AppContext.GetSettings().EnableNews;
        }

        public void SaveSettings()
        {
            // Both transitions are worked out before the setting is overwritten. For example,
            // stored off and checked on gives isEnabling, while an unchanged value leaves the
            // service alone.
            bool isEnabling = !AppContext.GetSettings().EnableNews && enableNewsCheck.IsChecked.Value;
            bool isDisabling = AppContext.GetSettings().EnableNews && !enableNewsCheck.IsChecked.Value;

            AppContext.GetSettings().EnableNews = enableNewsCheck.IsChecked.Value;

            if (isEnabling)
            {
                AppContext.GetNewsService().Start();
            }
            else if (isDisabling)
            {
                AppContext.GetNewsService().Stop();
            }

            // Setting DialogResult to true closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }

        public static bool ShowNewsSettings()
        {
            bool resultYes = true;

            NewsSettingsDialog dialog = new NewsSettingsDialog();

            bool? result = dialog.ShowDialog();

            // Returns true only when OK was pressed. Closing the dialog any other way gives false
            // or null, and both count as false.
            return result.GetValueOrDefault() == resultYes && result.HasValue;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }
    }
}
