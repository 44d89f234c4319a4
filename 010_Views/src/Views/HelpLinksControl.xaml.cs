/*
 * Shows a message with two links: clicking them calls Global.OpenTutorials or
 * Global.OpenCommunity.
 */
using System.Windows;
using System.Windows.Controls;
using Morph;


namespace Views
{
    /// <summary>
    /// Interaction logic for HelpLinksControl.xaml
    /// </summary>
    internal sealed partial class HelpLinksControl : UserControl
    {
        #region CONSTRUCTORS

        public HelpLinksControl()
        {
            InitializeComponent();
        }

        #endregion

        #region EVENT HANDLERS

        private void TutorialsLink_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenTutorials();
        }

        private void CommunityLink_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenCommunity();
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Reads and writes the MessageText block directly, so the control keeps no separate copy
        /// of the message and setting it updates the display at once.
        /// </summary>
        public string Text
        {
            get { return this.MessageText.Text; }
            set { this.MessageText.Text = value; }
        }

        #endregion
    }
}
