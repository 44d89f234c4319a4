/*
 * Edits whether the news feed is enabled and shows a fixed feed address next to the checkbox. The
 * static ShowNewsSettingsDialog assigns the loader and the persisted options before showing the
 * window, because ShowProperties reads Configuration on load. Apply compares the stored flag with
 * the checkbox before saving it. That comparison makes the loader refresh only on an off-to-on
 * change and clear its items only on an on-to-off change.
 */
using System.Windows;

namespace Morph.NewsFeed
{
    internal partial class NewsSettingsDialog
    {
        public NewsSettingsDialog()
        {
            InitializeComponent();
        }

        public NewsFeedLoader NewsFeed { get; private set; }

        public XmlPersistedOptions Configuration { get; private set; }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowProperties();
        }

        private void ShowProperties()
        {
            txtUrl.Text = "https://news.vendor.example/feed/news.xml";

            chkEnableNews.IsChecked = Configuration.GetEnabled();
        }

        public void Apply()
        {
            // Both transitions are computed before SetEnabled overwrites the stored flag. If the
            // checkbox is left as it was, neither action runs.
            bool isNewsFeedBeingEnabled = !Configuration.GetEnabled() && chkEnableNews.IsChecked.Value;
            bool isNewsFeedBeingDisabled = Configuration.GetEnabled() && !chkEnableNews.IsChecked.Value;

            Configuration.SetEnabled(chkEnableNews.IsChecked.Value);

            if (isNewsFeedBeingEnabled)
            {
                NewsFeed.StartRefresh();
            }
            else if (isNewsFeedBeingDisabled)
            {
                NewsFeed.ClearItems();
            }

            DialogResult = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        public static bool ShowNewsSettingsDialog(NewsFeedLoader newsFeed, XmlPersistedOptions configuration, Window owner = null)
        {
            NewsSettingsDialog dlg = new();

            dlg.NewsFeed = newsFeed;
            dlg.Configuration = configuration;
            dlg.Owner = owner;

            return dlg.ShowDialog().GetValueOrDefault();
        }
    }
}
