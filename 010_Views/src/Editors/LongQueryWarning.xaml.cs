/*
 * Modal dialog with a warning icon that offers two ways forward to a parent editor. One button
 * closes it and returns the result of the parent's UpdateSql. The other closes it, runs the
 * parent's query and grid refresh with the stored flag, and returns true. Prompt shows the dialog
 * and reports that result, which stays false if the window is closed without either button.
 */
namespace Editors
{
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Morph.CSContracts.Util;

    internal sealed partial class ErrorPromptDialog : DialogWindow
    {
        /// <summary>
        /// The editor whose SQL update or query run the buttons trigger.
        /// </summary>
        private DialogBase _parent;
        /// <summary>
        /// Passed unchanged to the parent's ExecuteQueryAndRefreshGrid when the modify button is
        /// used.
        /// </summary>
        private bool _cancel;

        public ErrorPromptDialog(DialogBase parent, bool cancel)
        {
            InitializeComponent();
            _parent = parent;
            _cancel = cancel;
            Title = Morph.CSContracts.Util.WpfUtil.GetApplicationProductName();
            this.WarningIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
              System.Drawing.SystemIcons.Warning.Handle,
              System.Windows.Int32Rect.Empty,
              BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// Result read by Prompt. It defaults to false, which is what closing the window any other
        /// way returns.
        /// </summary>
        private bool _action;
        public bool GetResult()
        {
            return _action;
        }

        private void SetResult(bool value)
        {
            _action = value;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // Allow UI to update, make screen look nice.
            Morph.CSContracts.Util.WpfUtil.DoEvents();
            // The result depends on the parent's UpdateSql, so this button can still report false.
            this.SetResult(_parent.UpdateSql());
        }       

        private void ModifyButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The dialog closes first, then the query runs, and the result is set to true
            // afterwards whatever the query does.
            _parent.ExecuteQueryAndRefreshGrid(_cancel);
            this.SetResult(true);
        }

        public static bool Prompt(DialogBase parent, bool cancel)
        {
            ErrorPromptDialog twarn = new ErrorPromptDialog(parent, cancel);
            twarn.ShowDialog();
            return twarn.GetResult();
        }
    }
}
