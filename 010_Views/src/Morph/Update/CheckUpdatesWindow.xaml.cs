/*
 * Shows the result of an update check and lets the user choose how updates are checked. The
 * constructor fills the option box from UpdateMode and selects the stored mode, and OnClosing
 * writes the chosen index back, so the mode is saved however the window closes. ShowUpdateInfo
 * displays the window and its text; Ignore stores the shown version and Download hands off to a
 * callback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Morph.Update
{
    /// <summary>
    /// Interaction logic for CheckUpdatesWindow.xaml
    /// </summary>
    internal partial class CheckUpdatesWindow : Window
    {
        #region Construction
        
        public CheckUpdatesWindow(UpdateSettings checkUpdatesConfiguration, Action openDownloadPageCallback)
        {
            InitializeComponent();
            // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
            rsCheckUpdatesOption.SetEnumOptionsExcept<UpdateMode>(null);
            _checkUpdatesConfiguration = checkUpdatesConfiguration;
            _openDownloadPageCallback = openDownloadPageCallback;
            
            // The enum value is used as the list index, so UpdateMode values must match their
            // positions from zero upward.
            rsCheckUpdatesOption.SelectedIndex = (int)_checkUpdatesConfiguration.GetMode();
        }
        
        #endregion
        #region Override from Window
        
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Saving here covers closing through Ignore, Close or the title bar alike.
            _checkUpdatesConfiguration.SetMode((UpdateMode)rsCheckUpdatesOption.SelectedIndex);
            base.OnClosing(e);
        }
        
        #endregion
        #region Public Methods
        
        public void ShowUpdateInfo(ReleaseInfo updateVersionInfo)
        {
            // Show the window now, because we want it to be visible even in case of errors thrown by the functions below.
            Show();
            
            // With no release info, a fixed message is shown and only the Close button remains.
            if (updateVersionInfo == null)
            {
                txtText.Text = "Nu s-au putut obtine informatii despre versiunea noua.";
                btnIgnore.Visibility = Visibility.Collapsed;
                btnDownload.Visibility = Visibility.Collapsed;
                return;
            }

            // When IsOlderThanApp returns false, a different fixed message is shown and the same
            // two buttons are hidden.
            if (updateVersionInfo.IsOlderThanApp() == false)
            {
                txtText.Text = "Exista versiue noua insa aceasta versiune a Morph Client nu poate fi actualizata folosind acest utilitar.";
                btnIgnore.Visibility = Visibility.Collapsed;
                btnDownload.Visibility = Visibility.Collapsed;
                return;
            }

            // AppendText adds to any text the box already holds rather than replacing it.
            txtText.AppendText("Versiunea noua disponibila pe server este " + updateVersionInfo.ToVersionString() + ".");
            if (CollectionUtil.IsListNullOrEmpty(updateVersionInfo.GetEntries()) == false)
            {
                // Each entry goes on its own line, prefixed with "- " and ended with a period.
                txtText.AppendText("\r\n\r\nFacilitati informate:\r\n");
                foreach (string newFeature in updateVersionInfo.GetEntries())
                {
                    txtText.AppendText("- " + newFeature + ".\r\n");
                }
            }
            // Set only on this path; the early returns leave it null, but they also hide Ignore.
            _version = updateVersionInfo.ToVersionString();
        }

        #endregion
        #region UI Event Handlers
        
        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            // Stores the displayed version through SetValue before closing.
            _checkUpdatesConfiguration.SetValue(_version);
            Close();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open; a null callback does nothing.
            _openDownloadPageCallback?.Invoke();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        #region Property declarations

        private string _version;
        private UpdateSettings _checkUpdatesConfiguration;
        private Action _openDownloadPageCallback;

        #endregion
    }
}
