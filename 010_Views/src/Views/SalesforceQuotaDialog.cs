/*
 * Modal, resizable dialog that shows a Salesforce quota descriptor as daily usage, remaining over
 * maximum, for API requests and Bulk API batches. ShowForQuota sets the descriptor before showing
 * the window, and the text update on load relies on that.
 */
using System;
using System.Windows;

namespace Views
{
    internal sealed partial class SalesforceQuotaDialog : DialogWindowBase
    {
        private Morph.DataDrivers.Salesforce.SalesforceQuotaDescriptor quotaDescriptor;

        public SalesforceQuotaDialog()
        {
            InitializeComponent();
        }

        public Morph.DataDrivers.Salesforce.SalesforceQuotaDescriptor GetQuotaDescriptor()
        {
            return quotaDescriptor;
        }

        public void SetQuotaDescriptor(Morph.DataDrivers.Salesforce.SalesforceQuotaDescriptor quotaDescriptor)
        {
            this.quotaDescriptor = quotaDescriptor;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Overrides whatever sizing the base applied: sizing becomes manual and a resize grip
            // is shown.
            base.SizeToContent = SizeToContent.Manual;
            base.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateUsageText();
        }

        public static void ShowForQuota(Morph.DataDrivers.Salesforce.SalesforceQuotaDescriptor description, Window owner)
        {
            SalesforceQuotaDialog w = new SalesforceQuotaDialog();
            w.SetQuotaDescriptor(description);
            w.Owner = owner;
            // Blocks until the dialog closes.
            w.ShowDialog();
        }

        private void UpdateUsageText()
        {
            // For example, 900 remaining of 1000 gives the line "900 / 1000 (remaining / max)"
            // under the "Daily API Requests: " heading.
            usageText.Text = string.Concat(new string[]
            {
                "Daily API Requests: ",
                Environment.NewLine,
                $"{GetQuotaDescriptor().DailyApiRequestsRemaining} / {GetQuotaDescriptor().DailyApiRequestsMax} (remaining / max)",
                Environment.NewLine,
                "Daily Bulk API Calls: ",
                Environment.NewLine,
                $"{GetQuotaDescriptor().DailyBulkApiBatchesRemaining} / {GetQuotaDescriptor().DailyBulkApiBatchesMax} (remaining / max)"
            });
        }
    }
}
