/*
 * Shows a list of text messages in a modal window and lets the user copy them all to the clipboard
 * as one block. ShowConversionReportWindow assigns the list and the owner, then opens the dialog.
 * The Loaded handler binds the list for display.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;

using Morph.Util;
using Morph.CSContracts.Util;


namespace Morph
{
    /// <summary>
    /// Interaction logic for ConversionReportWindow.xaml
    /// </summary>
    internal partial class ConversionReportWindow : Window
    {
        public ConversionReportWindow()
        {
            InitializeComponent();
            this.Icon = Global.Icon;
        }

        #region PublicProperties

        public List<string> Messages { get; private set; }

        #endregion

        #region EventHandlers

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Bound at load rather than in the constructor because Messages is assigned by the
            // object initializer, which runs after the constructor.
            this.ctlItems.ItemsSource = this.Messages;
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            if (!CollectionUtil.IsListNullOrEmpty(this.Messages))
            {
                StringBuilder bldr = new StringBuilder();
                // Each message gets its own line terminator, so messages "a" and "b" become "a",
                // newline, "b", newline.
                this.Messages.ForEach(message =>
                {
                    bldr.AppendLine(message);
                });

                ClipboardHelper.Copy(bldr.ToString(), this);
            }
        }

        #endregion

        #region PublicMethods

        public static void ShowConversionReportWindow(List<string> messages, Window? owner = null)
        {
            var window = new ConversionReportWindow() { Messages = messages, Owner = owner };
            window.ShowDialog();
        }

        #endregion
    }
}
