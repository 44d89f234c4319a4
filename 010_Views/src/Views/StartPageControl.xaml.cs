/*
 * Shows the license status on the start page by making one of three panels visible: connecting,
 * trial expired or licensed user. RefreshCustomerInformation picks the panel and runs on Loaded,
 * after the refresh image is clicked and after the connecting details are shown. The license
 * buttons open the license window, and the forum button opens the support forum window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Interaction logic for StartPageControl.xaml
  /// </summary>
  internal sealed partial class StartPageControl : UserControl
  {
    public StartPageControl()
    {
      InitializeComponent();
      Loaded += StartPageControl_Loaded;
    }

    private void SupportForumButton_Click(object sender, RoutedEventArgs e)
    {
      SupportForumWindow.ShowWindow(null);
    }

    private void RefreshRemovedItemsImage_Click(object sender, RoutedEventArgs e)
    {
      // Updates the license state before redrawing, so the panels show the refreshed result.
      LicenseState.Refresh();
      RefreshCustomerInformation();
    }

    private void EnterLicenseButton_Click(object sender, RoutedEventArgs e)
    {
      AppContext.ShowLicenseWindow(true);
    }

    private void RenewLicenseButton_Click(object sender, RoutedEventArgs e)
    {
      AppContext.ShowLicenseWindow(true);
    }

    private void ConnectingDetailsButton_Click(object sender, RoutedEventArgs e)
    {
      // Does nothing unless a connection is in progress; otherwise it shows the connection error
      // and then redraws, which may switch to another panel.
      if (!LicenseState.DisplayConnecting())
      {
        return;
      }

      ErrorReportService.ShowError(LicenseState.GetConnectionError());
      RefreshCustomerInformation();
    }

    public void RefreshCustomerInformation()
    {
      // The checks run in order of priority: connecting first, then trial expired, then the
      // licensed user's details. Each branch shows one panel and hides the other two.
      if (LicenseState.DisplayConnecting())
      {
        WpfUtil.SetVisibility(false, TrialInformation, LicenseUserInformation);
        WpfUtil.SetVisibility(true, ConnectingInformation);
        ConnectingTextBlock.Text = LicenseState.GetConnectingMessage();
        return;
      }

      if (LicenseState.ShowingTrialExpired())
      {
        WpfUtil.SetVisibility(true, TrialInformation);
        WpfUtil.SetVisibility(false, ConnectingInformation, LicenseUserInformation);
        return;
      }

      WpfUtil.SetVisibility(true, LicenseUserInformation);
      WpfUtil.SetVisibility(false, ConnectingInformation, TrialInformation);

      // The license-type text is written only in the licensed branch, so the other panels leave
      // the earlier values in place.
      ExpirationTextBlock.Text = LicenseState.GetLicenseType();

      var customerInfo = LicenseState.GetCustomerInfo();

      NameTextbox.Text = customerInfo.Name;
      // The tooltip repeats the text so the full name can be read on hover; the email below works
      // the same way.
      NameTextbox.ToolTip = NameTextbox.Text;

      EmailTextbox.Text = customerInfo.Email;
      EmailTextbox.ToolTip = EmailTextbox.Text;
    }

    private void StartPageControl_Loaded(object sender, RoutedEventArgs e)
    {
      RefreshCustomerInformation();
    }
  }
}
