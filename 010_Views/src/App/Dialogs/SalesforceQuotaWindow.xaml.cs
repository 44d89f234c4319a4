/*
 * Modal window that shows a Salesforce quota descriptor's daily API request and Bulk API batch
 * counts as text. OpenForQuota creates the window, stores the descriptor, sets the owner and
 * blocks in ShowDialog. OnLoaded then removes the maximize and minimize buttons and fills the text
 * block. The descriptor has to be set before the window loads, because UpdateQuotasTextBlock reads
 * its fields.
 */
namespace App.Dialogs
{
  using Morph.CSContracts.Util;
  using Morph.DataDrivers.Salesforce;
  using System;
  using System.Windows;
  using Views;

  internal sealed partial class
    SalesforceQuotaWindow
    : DialogWindowBase
  {
    private SalesforceQuotaDescriptor
      quotaDescriptor;

    public
      SalesforceQuotaWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Get dialog's property value.
    /// </summary>
    public SalesforceQuotaDescriptor
      GetQuotaDescriptor()
    {
      return quotaDescriptor;
    }

    /// <summary>
    /// Set dialog's property value.
    /// </summary>
    public void
      SetQuotaDescriptor(
      SalesforceQuotaDescriptor value)
    {
      quotaDescriptor = value;
    }

    /// <summary>
    /// Populate the form with the specified parameters and
    /// show the modal dialog until the user closes it.
    /// </summary>
    public static void
      OpenForQuota(
      SalesforceQuotaDescriptor
        quotaDescriptor,
      System.Windows.Window ownerWindow)
    {
      var dlg = new SalesforceQuotaWindow();

      dlg.SetQuotaDescriptor(
        quotaDescriptor);

      dlg.Owner = ownerWindow;

      dlg.ShowDialog();
    }

    private void
      UpdateQuotasTextBlock()
    {
      // Builds four lines. For example, with 14000 of 15000 requests left, the first two lines are
      // "Daily Api Requests" and "  Remaining : 14000 (Max : 15000)", and the same pair follows
      // for bulk batches.
      QuotaText.Text =
        "Daily Api Requests " + Environment.NewLine +
        string.Format(
        "  Remaining : {0} (Max : {1})",
        GetQuotaDescriptor().DailyApiRequestsRemaining,
        GetQuotaDescriptor().DailyApiRequestsMax) +
        Environment.NewLine +
        "Daily Bulk Api Batches " + Environment.NewLine +
        string.Format(
        "  Remaining : {0} (Max : {1})",
        GetQuotaDescriptor().DailyBulkApiBatchesRemaining,
        GetQuotaDescriptor().DailyBulkApiBatchesMax);
    }

    protected override void
      OnInitialized(
      EventArgs e)
    {
      base.OnInitialized(
        e);

      // Manual sizing lets the grip set the window size instead of the content driving it.
      SizeToContent =
        SizeToContent.Manual;

      ResizeMode =
        ResizeMode.CanResizeWithGrip;
    }

    #region Event consumers

    private void
      OnLoaded(
      object sender,
      RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton(
        this);

      WpfUtil.RemoveWindowMinimizeButton(
        this);

      UpdateQuotasTextBlock();
    }

    #endregion Event consumers
  }
}
