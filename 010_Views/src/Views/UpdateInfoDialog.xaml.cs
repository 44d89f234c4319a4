/*
 * Shows the result of an update check and lets the user set how often checks run. The constructor
 * loads the check option from the application settings, and closing the window stores it back.
 * ShowUpdate fills the message for three cases: no update info, no newer version, or a newer
 * version with its changelog. The ignore button records the version shown so that it can be
 * skipped.
 */
using System.ComponentModel;
using System.Windows;
using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Interaction logic for UpdateInfoDialog.xaml
  /// </summary>
  internal sealed partial class UpdateInfoDialog : Window
  {
    string _latestVersion;


    public UpdateInfoDialog()
    {
      InitializeComponent();

      // The check option's selector index and the UpdateCheckOption values must stay in the same
      // order.
      Owner = AppServices.GetMainWindow();
      
      checkOptionSelector.SelectedIndex = (int)AppServices.GetSettings().CheckUpdatesOption;
    }


    #region Overridden methods

    protected override void OnClosing(CancelEventArgs e)
    {
      // This runs on every close, including the close button and the ignore button, so the chosen
      // option is always saved.
      AppServices.GetSettings().CheckUpdatesOption = (UpdateCheckOption)checkOptionSelector.SelectedIndex;

      base.OnClosing(e);
    }

    #endregion


    #region Public methods

    public void ShowUpdate(UpdateInfo latestVersion)
    {
      // The window is shown first and then filled, so the text updates while it is open.
      Show();

      if (latestVersion == null)
      {
        messageBox.Text = ResourceStrings.Lookup(1419770791);
        ignoreButton.Visibility = Visibility.Collapsed;
        downloadButton.Visibility = Visibility.Collapsed;

        return;
      }

      // In both early returns the ignore and download buttons are hidden, so those handlers only
      // run for a newer version.
      if (!latestVersion.IsNewerThanCurrentVersion())
      {
        messageBox.Text = ResourceStrings.Lookup(1419770958);
        ignoreButton.Visibility = Visibility.Collapsed;
        downloadButton.Visibility = Visibility.Collapsed;

        return;
      }
        
      messageBox.AppendText(string.Format(ResourceStrings.Lookup(1419771006), latestVersion.GetVersion()));
        
      if (!CollectionUtil.IsListNullOrEmpty(latestVersion.GetChangelog()))
      {
        messageBox.AppendText(ResourceStrings.Lookup(1419770918));  

        foreach (string item in latestVersion.GetChangelog())
        {
          messageBox.AppendText(ResourceStrings.Lookup(1419770941) + item + ResourceStrings.Lookup(1419672697));
        }
      }

      // This is set only for a newer version, which is the only case where the ignore button stays
      // visible.
      _latestVersion = latestVersion.GetVersion();
    }

    #endregion


    #region Dialog event handlers

    void btnNotThisVersion_Click(object sender, RoutedEventArgs e)
    {
      AppServices.GetSettings().IgnoreVersion = _latestVersion;

      Close();
    }

    void btnDownload_Click(object sender, RoutedEventArgs e)
    {
      AppServices.ShowNewVersionAvailable();
    }

    void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    #endregion
  }
}
